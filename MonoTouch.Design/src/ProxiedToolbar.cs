/*
 * Toolbar proxy whose items are stored as bar button items. Any other supported view is first
 * wrapped in a new bar button item and then stored by the base bar.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedToolbar: ProxiedBar
    {
        public string BarStyle { get { return Element.AttributeOrDefault("barStyle", "default"); } }
        /// <summary>
        /// Missing attributes read as the "default" bar style and "YES" for translucent.
        /// </summary>
        public string Translucent { get { return Element.AttributeOrDefault("translucent", "YES"); } }
        
        public ProxiedToolbar()
        {
        }

        protected override void AddChildCore(ModelObject child, int index)
        {   
            if (!(child is ProxiedBarButtonItem))
                child = ProxiedBarButtonItem.Wrap(child, IdProvider);
            base.AddChildCore(child, index);
        }

        public override bool CanAddChild(ModelObject child)
        {
            // A toolbar under a navigation controller proxy accepts nothing.
            return !(Parent is ProxiedNavigationController) && (child is ProxiedBarButtonItem || ProxiedBarButtonItem.CanWrapChild(child));
        }
    }
}
