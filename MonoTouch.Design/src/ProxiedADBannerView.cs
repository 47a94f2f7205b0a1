/*
 * Serializable view proxy that adds nothing to the ProxiedView it extends.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedADBannerView: ProxiedView
    {
        public ProxiedADBannerView()
        {
        }	
	}
}
