/*
 * Navigation bar proxy that keeps one navigation item at a time. Adding an item clears the current
 * items, sets the bar's height to the default for a bar with or without a prompt, and then stores
 * the item through the base bar. The bar's tint color, title text attributes and style are read
 * straight from its XML.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedNavigationBar: ProxiedBar
	{
	    public bool HasPrompt
        {
            get
            {
                // True when any item has a prompt attribute, even an empty one, so this can differ
                // from the non-empty check used while adding.
                return SubviewsElement != null &&
                    SubviewsElement.Elements().Any(e => e.Attribute("prompt") != null);
            }
		}
		
		public XElement BarTintColor { get { return Element.ElementByKey ("barTintColor"); } }
		public XElement BarTitleTextAttributes { get { return Element.ElementByKey ("titleTextAttributes"); } }

		/// <summary>
		/// A missing barStyle attribute reads as "default".
		/// </summary>
		public string BarStyle	{ get { return Element.AttributeOrDefault("barStyle", "default"); } }
	    
	    public ProxiedNavigationBar()
	    {
	    }

		protected override void AddChildCore(ModelObject child, int index)
		{
			var subviews = SubviewsElement;
			if (subviews != null)
				subviews.RemoveNodes();

			bool hasPrompt = !String.IsNullOrEmpty (child.Element.AttributeOrDefault ("prompt", null));
			// Origin and width are kept; only the height comes from the id provider's default size
			// for the chosen name.
			SizeF size = IdProvider.GetDefaultSize (hasPrompt ? "NavigationBarWithPrompt" : "NavigationBar");
			Frame = new RectangleF (Frame.Location, new SizeF (Frame.Size.Width, size.Height));
			base.AddChildCore (child, index);
		}
		
		public override bool CanAddChild (ModelObject child)
		{
			// No items are accepted while the bar belongs to a navigation controller proxy.
			return child is ProxiedNavigationItem && !(Parent is ProxiedNavigationController);
		}
	}
}
