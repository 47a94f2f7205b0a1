using System;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// A table cell; its one subview is its content view, a keyed child of its element.
	/// </summary>
	[Serializable]
	public class ProxiedTableViewCell : ProxiedView
	{
		/// <summary>
		/// -1 when the document sets no row height.
		/// </summary>
		public float RowHeight {
			get { return Element.AttributeOrDefault<float> ("rowHeight", -1); }
		}

		public override XElement SubviewsElement {
			get { return Element; }
		}
	}

	/// <summary>
	/// A section of a static table, holding cells under "cells". The native header and footer views
	/// are kept on the server only.
	/// </summary>
	[Serializable]
	public class ProxiedTableViewSection : ProxiedView, IContainer
	{
		[NonSerialized]
		object proxiedHeaderView, proxiedFooterView;

		public string HeaderTitle {
			get { return Element.AttributeOrDefault ("headerTitle"); }
		}

		public string FooterTitle {
			get { return Element.AttributeOrDefault ("footerTitle"); }
		}

		public object ProxiedHeaderView { get { return proxiedHeaderView; } set { proxiedHeaderView = value; } }
		public object ProxiedFooterView { get { return proxiedFooterView; } set { proxiedFooterView = value; } }

		public override XElement SubviewsElement {
			get { return Element.Element ("cells"); }
		}

		protected override void CreateSubviewsElement (XName elementName, XObject content)
		{
			base.CreateSubviewsElement ("cells", content);
		}

		public override bool CanAddChild (ModelObject child)
		{
			return child is ProxiedTableViewCell;
		}
	}

	[Serializable]
	public class ProxiedCollectionViewFlowLayout : ProxiedUiKitObject
	{
	}
}
