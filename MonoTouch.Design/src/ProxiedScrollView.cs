/*
 * Scroll view proxy that takes the child rules of ProxiedViewWithChildren unchanged.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedScrollView: ProxiedViewWithChildren
	{
	    public ProxiedScrollView()
	    {
	    }
	}
}
