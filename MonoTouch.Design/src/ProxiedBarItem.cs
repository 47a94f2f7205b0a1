using System;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// A bar item. Its one possible subview, a custom view, is a direct child of its element.
	/// </summary>
	[Serializable]
	public class ProxiedBarItem : ProxiedView
	{
		/// <summary>
		/// The width of a fixed space, when the document gives one.
		/// </summary>
		public float? Width {
			get {
				float width;
				return Element.AttributeOrDefault ("width").ToDesignerFloatIfPossible (out width) ? width : (float?)null;
			}
		}

		public override XElement SubviewsElement {
			get { return Element; }
		}
	}

	[Serializable]
	public class ProxiedTabBarItem : ProxiedBarItem
	{
	}

	[Serializable]
	public class ProxiedNavigationItem : ProxiedView
	{
		public ProxiedBarButtonItem LeftBarButtonItem { get; internal set; }
		public ProxiedBarButtonItem RightBarButtonItem { get; internal set; }

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			if (LeftBarButtonItem != null)
				LeftBarButtonItem.Match (element.ElementByKey ("leftBarButtonItem"), idProvider);
			if (RightBarButtonItem != null)
				RightBarButtonItem.Match (element.ElementByKey ("rightBarButtonItem"), idProvider);
		}
	}

	/// <summary>
	/// One segment of a segmented control; Image names an image resource.
	/// </summary>
	[Serializable]
	public class Segment : ProxiedView
	{
		public string Title {
			get { return Element.AttributeOrDefault ("title"); }
		}

		public string Image {
			get { return Element.AttributeOrDefault ("image"); }
		}
	}

	[Serializable]
	public class ProxiedSegmentedControl : ToolbarHostedView
	{
		public override XElement SubviewsElement {
			get { return Element.Element ("segments"); }
		}
	}
}
