/*
 * Table view proxy that works in one of two data modes read from the dataMode attribute: prototype
 * cells stored under "prototypes", or static sections stored under "sections". AddChildCore puts
 * cells and sections in the container for the current mode and treats any other view as the table
 * header or footer. Header and footer are kept in properties, keyed in the XML, rematched after
 * the base Match and returned as support views. MatchSubviews pairs static section elements with
 * existing Subviews by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedTableView: ProxiedView, IContainer
	{
		const string PrototypesMode = "prototypes";
		const string StaticMode = "static";
		const string PrototypesElement = "prototypes";
		const string StaticElement = "sections";
		const string TableFooterViewKey = "tableFooterView";
		const string TableHeaderViewKey = "tableHeaderView";
		
		public bool IsPrototype
		{
			get
			{
				return DataMode == PrototypesMode;
			}
		}

		string DataMode
		{
			get
			{
				// A table with no dataMode attribute is treated as a prototype table.
				return Element.AttributeOrCreate("dataMode", PrototypesMode).Value;
			}
		}
		
		public override XElement SubviewsElement
		{
			get
			{
				// Prototypes are looked up first, so a table holding both containers reports only
				// the prototypes one.
				return Element.Element (PrototypesElement) ?? Element.Element (StaticElement);
			}
		}
		
		public ProxiedView TableHeaderView { get; set; }
		public ProxiedView TableFooterView { get; set; }
		
		public ProxiedTableView()
		{
		}
		
		protected override void AddChildCore (ModelObject child, int index)
		{
			// In prototype mode a cell goes straight into the prototypes container at the given
			// index.
			if (DataMode == PrototypesMode && child is ProxiedTableViewCell) {
				base.AddChildCore (child, index);
			} else if (DataMode == StaticMode && (child is ProxiedTableViewSection || child is ProxiedTableViewCell)) {
				if (child is ProxiedTableViewSection) {
					base.AddChildCore (child, index);
				} else {
					// In static mode a bare cell joins the last section, or a new
					// UITableViewSection from the utility catalog when there is none yet.
					ModelObject section = Subviews.LastOrDefault();
					if (section == null) {
						section = Catalog.UtilityCatalog.CreateInstanceForClass("UITableViewSection", IdProvider).First();
						section.AddChild(child);
						base.AddChildCore(section, index);
					} else {
						// The table index counts sections, so the cell is appended to that section.
						section.AddChild(child);
					}
				}
			} else {
				string key = child.Element.AttributeOrDefault ("key", null);
				// A view without a header or footer key becomes the header when there is no header
				// or a footer already exists, and the footer otherwise. Example: the first loose
				// view becomes the header, the second the footer, and a third replaces the header.
				if (key != TableFooterViewKey && key != TableHeaderViewKey) {
					if (TableHeaderView == null || TableFooterView != null)
						key = TableHeaderViewKey;
					else
						key = TableFooterViewKey;
				}

				child.Element.SetAttributeValue ("key", key);
				if (key == TableFooterViewKey) {
					// The old footer is removed first, so the table keeps one footer element.
					if (TableFooterView != null)
						TableFooterView.Remove ();
					var proxied = (ProxiedView)child;
					// The view spans the table width at the origin. Its height is the table's
					// rowHeight attribute, or the view's own current height when that attribute is
					// missing.
					proxied.Frame = new System.Drawing.RectangleF (0, 0, Frame.Width, Element.AttributeOrDefault<float> ("rowHeight", proxied.Frame.Height));
					TableFooterView = proxied;
					Element.Add (TableFooterView.Element);
				} else {
					// The old header is removed first, so the table keeps one header element.
					if (TableHeaderView != null)
						TableHeaderView.Remove ();
					var proxied = (ProxiedView)child;
					proxied.Frame = new System.Drawing.RectangleF (0, 0, Frame.Width, Element.AttributeOrDefault<float> ("rowHeight", proxied.Frame.Height));
					TableHeaderView = proxied;
					Element.Add (TableHeaderView.Element);
				}
			}
		}

		public override bool CanAddChild (ModelObject child)
		{
			// Bar, navigation, segment and tab bar items and container views are refused, and
			// sections are accepted only in static mode. Any other cell or view proxy is accepted.
			if (child is ProxiedBarItem || child is ProxiedNavigationItem || child is Segment || child is ProxiedTabBarItem)
				return false;
			else if (child is ProxiedContainerView)
				return false;
			else if (child is ProxiedTableViewSection)
				return DataMode == StaticMode;
			else
				return child is ProxiedTableViewCell || child is ProxiedView;
		}

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			if (TableHeaderView != null)
				TableHeaderView.Match (element.ElementByKey (TableHeaderViewKey), idProvider);
			if (TableFooterView != null)
				TableFooterView.Match (element.ElementByKey (TableFooterViewKey), idProvider);
		}

		protected override IEnumerable<ProxiedView> GatherSupportViews ()
		{
			return new ProxiedView[] { TableHeaderView, TableFooterView };
		}

		protected override void CreateSubviewsElement (XName elementName, XObject content)
		{
			// The container name follows the data mode, whatever name is requested.
			base.CreateSubviewsElement(IsPrototype ? PrototypesElement : StaticElement, content);
		}

		protected override void MatchSubviews (XElement element, XElement subviews, IIdProvider idProvider)
		{
			if (subviews != null) {
				if (subviews.Name == PrototypesElement) {
					base.MatchSubviews (element, subviews, idProvider);
				} else {
					// Static section elements are matched in document order to Subviews by index,
					// so there must be at least as many Subviews as elements.
					int index = 0;
					foreach (XElement e in subviews.Elements()) {
						Subviews[index++].Match (e, idProvider);
					}
				}
			}
		}
	}
}
