/*
 * Base proxy for bars, whose child items live in an "items" XML element instead of the default
 * subviews container. A bar whose parent is a navigation controller or tab bar controller proxy
 * counts as owned by that controller, and then it refuses constraints.
 */
using System;
using System.Xml.Linq;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedBar : ProxiedView, IContainer
	{
        public bool IsOwnedByController
        {
            get
            {
                return Parent is ProxiedNavigationController || Parent is ProxiedTabBarController;
            }
        }
        
        public override bool CanConstrain
        {
            get
            {
                return !IsOwnedByController;
            }
        }
        
        public override XElement SubviewsElement
        {
            get
            {
                return Element.Element("items");
            }
        }

		public ProxiedBar ()
		{
		}
        
        /// <summary>
        /// The requested name is ignored, so the container created is always "items" and matches
        /// what SubviewsElement looks up.
        /// </summary>
        protected override void CreateSubviewsElement(XName elementName, XObject content)
        {
            base.CreateSubviewsElement("items", content);
        }
	}
}
