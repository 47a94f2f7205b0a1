/*
 * Collection view cell proxy whose subviews live in a subviews element inside a keyed contentView
 * element, and whose content view keeps the same frame as the cell.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedCollectionViewCell: ProxiedView, IContainer
	{	
		public override bool CanConstrain
		{
			get
			{
				return false;
			}
		}			
		
	    public override RectangleF Frame
        {
            get
            {
                return base.Frame;
            }
            set
            {
                base.Frame = value;
                // Before an element is attached only the base frame is set; once one exists the
                // same rectangle is written to the content view's frame.
                if (Element != null)
                    Element.ElementByKey ("contentView").SetRect ("frame", value, true);
            }
        }

        public override XElement SubviewsElement
       	{
       		get
       		{
       			// Both reading and creating the subviews container go through the contentView
       			// child, not the cell element itself.
       			return Element.ElementByKey("contentView").Element("subviews");
       		}
       	}
       	       	
	    public ProxiedCollectionViewCell()
	    {
	    }
	    
	    protected override void CreateSubviewsElement(XName elementName, XObject content)
        {
            Element.ElementByKey("contentView").Add(new XElement("subviews", content));
	    }	

		public override bool CanAddChild (ModelObject child)
		{
			// Bar, navigation, segment and tab bar items, table view cells and any non-view object
			// are refused.
			if (child is ProxiedBarItem || child is ProxiedNavigationItem || child is Segment || child is ProxiedTabBarItem)
				return false;
			else if (child is ProxiedTableViewCell)
				return false;
			else
				return child is ProxiedView;
		}
	}
}
