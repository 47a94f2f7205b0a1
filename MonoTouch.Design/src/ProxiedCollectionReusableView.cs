/*
 * Container view proxy whose type the collection view uses for its header and footer; it adds no
 * behavior.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedCollectionReusableView: ProxiedView, IContainer
	{
	    public ProxiedCollectionReusableView()
	    {
	    }
	}
}
