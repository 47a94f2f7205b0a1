/*
 * Matches a view controller model and its parts against a document element. After the base match,
 * the view, navigation item and tab bar item are matched by the key of a child element, and
 * toolbar items and layout guides are matched by id through ProxiedView.MatchById. Navigation and
 * tab bar controllers extend Match with their bars, and each calls the base first so the
 * controller's own parts are matched before its bars. Segues are rebuilt from the segue
 * connections each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedViewController : ProxiedUiKitObject
	{
		public ProxiedView View { get; internal set; }
		public ProxiedNavigationItem NavigationItem { get; set; }
		public ProxiedTabBarItem TabBarItem { get; internal set; }
		public ToolbarItems ToolbarItems { get; internal set; }
		public IEnumerable<LayoutGuide> LayoutGuides { get; internal set; }
		public RectangleF StatusBarFrame { get; set; }
		public RectangleF TopBarFrame { get; set; }
		public RectangleF BottomBarFrame { get; set; }

		/// <summary>
		/// Built lazily from the segue connections on every enumeration, so each pass gives new
		/// Segue objects for the connections present at that moment.
		/// </summary>
		public IEnumerable<Segue> Segues {
			get { return Connections ("segue").Select (e => new Segue (e)); }
		}

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			// MatchByKey looks its key up in this model's Element, while the toolbar items and
			// layout guides below are looked up in the element passed in.
			MatchByKey (View, "view", idProvider);
			MatchByKey (NavigationItem, "navigationItem", idProvider);
			MatchByKey (TabBarItem, "tabBarItem", idProvider);
			// ToolbarItems is a List, so MatchById walks it in order, and an item without an id
			// takes the child at its own position in toolbarItems.
			ProxiedView.MatchById (ToolbarItems, element.Element ("toolbarItems"), idProvider);
			ProxiedView.MatchById (LayoutGuides, element.Element ("layoutGuides"), idProvider);
		}

		/// <summary>
		/// Does nothing when either the model or the keyed element is absent, so a controller
		/// without a navigation item or tab bar item still matches.
		/// </summary>
		internal void MatchByKey (ModelObject model, string key, IIdProvider idProvider)
		{
			var element = Element.ElementByKey (key);
			if (model != null && element != null)
				model.Match (element, idProvider);
		}
	}

	[Serializable]
	public class ProxiedNavigationController : ProxiedViewController
	{
		public ProxiedNavigationBar NavigationBar { get; set; }
		public ProxiedToolbar Toolbar { get; set; }
		public bool NavigationBarHidden { get; set; }
		public bool ToolbarHidden { get; set; }

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			MatchByKey (NavigationBar, "navigationBar", idProvider);
			MatchByKey (Toolbar, "toolbar", idProvider);
		}
	}

	[Serializable]
	public class ProxiedTabBarController : ProxiedViewController
	{
		public ProxiedView TabBar { get; set; }

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			MatchByKey (TabBar, "tabBar", idProvider);
		}
	}

	[Serializable]
	public class ProxiedPageViewController : ProxiedViewController
	{
	}

	/// <summary>
	/// The bar button items a controller shows in its navigation controller's toolbar.
	/// </summary>
	[Serializable]
	public class ToolbarItems : List<ProxiedBarButtonItem>
	{
	}

	/// <summary>
	/// A controller's top or bottom layout guide; Length is the rendered guide's length.
	/// </summary>
	[Serializable]
	public class LayoutGuide : ProxiedUiKitObject
	{
		public float Length { get; set; }
	}
}
