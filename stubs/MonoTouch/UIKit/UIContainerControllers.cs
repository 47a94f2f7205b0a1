// Stands in for the iOS toolkit: the container controllers, whose views hold their bars and their children's views.
using System;
using System.Drawing;
using System.Linq;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	// A controller's own view, laid out by the controller.
	class ContainerView : UIView
	{
		readonly Action layout;

		public ContainerView (Action layout) : base (UIScreen.MainScreen.Bounds)
		{
			this.layout = layout;
			AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			layout ();
		}

		// Shows the view in the container, below the given bars.
		internal void Show (UIView view, params UIView[] bars)
		{
			if (view.Superview == this)
				return;
			var below = Subviews.FirstOrDefault (bars.Contains);
			if (below != null)
				InsertSubviewBelow (view, below);
			else
				AddSubview (view);
		}

		internal static bool ExtendsUnder (UIViewController controller, UIBar bar, UIRectEdge edge)
		{
			return UIDevice.CurrentDevice.CheckSystemVersion (7, 0) && bar.Translucent && (controller.EdgesForExtendedLayout & edge) != 0;
		}
	}

	public class UINavigationController : UIViewController
	{
		ContainerView container;
		bool barHidden, toolbarHidden = true;
		readonly UINavigationBar bar = new UINavigationBar ();
		readonly UIToolbar toolbar = new UIToolbar ();

		public UINavigationController ()
		{
		}

		public UINavigationController (UIViewController rootViewController)
		{
			PushViewController (rootViewController, false);
		}

		public UINavigationController (IntPtr handle) : base (handle)
		{
		}

		// The bars are laid out for the view's present size when asked for.
		public UINavigationBar NavigationBar {
			get { Layout (); return bar; }
		}

		public UIToolbar Toolbar {
			get { Layout (); return toolbar; }
		}

		public UIViewController[] ViewControllers {
			get { return Children.ToArray (); }
		}

		public UIViewController TopViewController {
			get { return Children.LastOrDefault (); }
		}

		public bool NavigationBarHidden {
			get { return barHidden; }
			set { barHidden = value; Layout (); }
		}

		public bool ToolbarHidden {
			get { return toolbarHidden; }
			set { toolbarHidden = value; Layout (); }
		}

		public void SetToolbarHidden (bool hidden, bool animated)
		{
			ToolbarHidden = hidden;
		}

		/// <summary>
		/// The animated argument is ignored and the new top view appears at once; UIKit animates
		/// the push when it is true.
		/// </summary>
		public void PushViewController (UIViewController viewController, bool animated)
		{
			AddChildViewController (viewController);
			Layout ();
		}

		internal override void LoadView ()
		{
			container = new ContainerView (Layout);
			container.AddSubviews (bar, toolbar);
			View = container;
			Layout ();
		}

		// The top controller's view fills the container but for the opaque bars; the navigation bar sits below the status bar from iOS 7 on.
		void Layout ()
		{
			bar.SetItems (Children.Select (c => c.NavigationItem).ToArray (), false);
			if (container == null || View != container)
				return;
			var b = container.Bounds;
			var top = TopViewController;
			var statusBar = UIApplication.SharedApplication.StatusBarFrame.Height;
			bar.Hidden = barHidden;
			bar.Frame = new RectangleF (0, UIDevice.CurrentDevice.CheckSystemVersion (7, 0) ? statusBar : 0, b.Width, bar.Needed);
			toolbar.Hidden = toolbarHidden;
			toolbar.Frame = new RectangleF (0, b.Height - 44, b.Width, 44);
			if (top == null)
				return;
			foreach (var child in Children)
				if (child != top && child.IsViewLoaded && child.View.Superview == container)
					child.View.RemoveFromSuperview ();
			var view = top.View;
			if (view == null)
				return;
			container.Show (view, bar, toolbar);
			var y = barHidden || ContainerView.ExtendsUnder (top, bar, UIRectEdge.Top) ? 0 : bar.Frame.Bottom;
			var bottom = toolbarHidden || ContainerView.ExtendsUnder (top, toolbar, UIRectEdge.Bottom) ? b.Height : toolbar.Frame.Y;
			view.Frame = new RectangleF (0, y, b.Width, Math.Max (0, bottom - y));
			// From iOS 7 a scroll view under the bar is inset by it and scrolled to show its top below it.
			var scroll = view as UIScrollView;
			var inset = y == 0 && !barHidden ? bar.Frame.Bottom : 0;
			if (scroll != null && UIDevice.CurrentDevice.CheckSystemVersion (7, 0) && scroll.ContentInset.Top != inset) {
				scroll.ContentInset = new UIEdgeInsets (inset, 0, 0, 0);
				scroll.ContentOffset = new PointF (0, -inset);
			}
		}
	}

	public class UITabBarController : UIViewController
	{
		ContainerView container;
		readonly UITabBar tabBar = new UITabBar ();

		public UITabBarController ()
		{
		}

		public UITabBarController (IntPtr handle) : base (handle)
		{
		}

		public UITabBar TabBar {
			get { Layout (); return tabBar; }
		}

		/// <summary>
		/// A plain property in this stub: setting it changes the shown child only at the next
		/// Layout, for example when TabBar is read or the view lays out, whereas UIKit switches to
		/// the selected child's view when it is set.
		/// </summary>
		public int SelectedIndex { get; set; }

		public UIViewController SelectedViewController {
			get { return SelectedIndex >= 0 && SelectedIndex < Children.Count ? Children [SelectedIndex] : null; }
		}

		internal override void LoadView ()
		{
			container = new ContainerView (Layout);
			container.AddSubview (tabBar);
			View = container;
			Layout ();
		}

		// The children's items in the tab bar at the bottom; the selected child's view above it.
		void Layout ()
		{
			if (Children.Count > 0) {
				var items = Children.Select (c => c.TabBarItem).ToArray ();
				if (!items.SequenceEqual (tabBar.Items))
					tabBar.SetItems (items, false);
			}
			var selected = SelectedViewController;
			tabBar.SelectedItem = selected == null ? null : selected.TabBarItem;
			if (container == null || View != container)
				return;
			var b = container.Bounds;
			tabBar.Frame = new RectangleF (0, b.Height - 49, b.Width, 49);
			if (selected == null)
				return;
			foreach (var child in Children)
				if (child != selected && child.IsViewLoaded && child.View.Superview == container)
					child.View.RemoveFromSuperview ();
			var view = selected.View;
			if (view == null)
				return;
			container.Show (view, tabBar);
			view.Frame = new RectangleF (0, 0, b.Width, ContainerView.ExtendsUnder (selected, tabBar, UIRectEdge.Bottom) ? b.Height : tabBar.Frame.Y);
		}
	}

	public delegate void UICompletionHandler (bool finished);

	public class UIPageViewControllerDelegate : NSObject
	{
		public UIPageViewControllerDelegate ()
		{
		}

		public UIPageViewControllerDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual UIPageViewControllerSpineLocation GetSpineLocation (UIPageViewController pageViewController, UIInterfaceOrientation orientation)
		{
			return pageViewController.SpineLocation;
		}
	}

	public class UIPageViewController : UIViewController
	{
		ContainerView container;

		public UIPageViewController (UIPageViewControllerTransitionStyle style, UIPageViewControllerNavigationOrientation navigationOrientation, UIPageViewControllerSpineLocation spineLocation)
		{
			TransitionStyle = style;
			NavigationOrientation = navigationOrientation;
			SpineLocation = style == UIPageViewControllerTransitionStyle.PageCurl ? spineLocation : UIPageViewControllerSpineLocation.None;
		}

		public UIPageViewController (IntPtr handle) : base (handle)
		{
		}

		public UIPageViewControllerTransitionStyle TransitionStyle { get; private set; }
		public UIPageViewControllerNavigationOrientation NavigationOrientation { get; private set; }
		public UIPageViewControllerSpineLocation SpineLocation { get; private set; }
		public UIPageViewControllerDelegate Delegate { get; set; }

		// A mid spine shows two pages side by side, any other one page.
		public void SetViewControllers (UIViewController[] viewControllers, UIPageViewControllerNavigationDirection direction, bool animated, UICompletionHandler completionHandler)
		{
			if (viewControllers == null || viewControllers.Length != (SpineLocation == UIPageViewControllerSpineLocation.Mid ? 2 : 1))
				throw new ArgumentException ("The number of view controllers does not match the spine location");
			foreach (var child in Children.ToArray ())
				if (child.IsViewLoaded && container != null && child.View.Superview == container)
					child.View.RemoveFromSuperview ();
			Children.Clear ();
			foreach (var child in viewControllers)
				AddChildViewController (child);
			Layout ();
			// The handler runs at once with true, before this method returns; UIKit calls it when
			// the transition ends.
			if (completionHandler != null)
				completionHandler (true);
		}

		internal override void LoadView ()
		{
			container = new ContainerView (Layout);
			View = container;
			Layout ();
		}

		void Layout ()
		{
			if (container == null || View != container || Children.Count == 0)
				return;
			var b = container.Bounds;
			var w = b.Width / Children.Count;
			for (int i = 0; i < Children.Count; i++) {
				var view = Children [i].View;
				container.Show (view);
				view.Frame = new RectangleF (i * w, 0, w, b.Height);
			}
		}
	}

	public class UISplitViewController : UIViewController
	{
		ContainerView container;

		public UISplitViewController ()
		{
		}

		public UISplitViewController (IntPtr handle) : base (handle)
		{
		}

		public UIViewController[] ViewControllers {
			get { return Children.ToArray (); }
			set {
				Children.Clear ();
				foreach (var child in value ?? new UIViewController [0])
					AddChildViewController (child);
				Layout ();
			}
		}

		internal override void LoadView ()
		{
			container = new ContainerView (Layout);
			View = container;
			Layout ();
		}

		// Side by side when wider than tall (the master 320 points wide), otherwise the detail alone.
		void Layout ()
		{
			if (container == null || View != container || Children.Count == 0)
				return;
			var b = container.Bounds;
			var detail = Children.Last ().View;
			var master = Children.Count > 1 ? Children [0].View : null;
			var split = master != null && b.Width > b.Height;
			if (master != null && !split)
				master.RemoveFromSuperview ();
			else if (master != null) {
				container.Show (master);
				master.Frame = new RectangleF (0, 0, 320, b.Height);
			}
			container.Show (detail);
			detail.Frame = split ? new RectangleF (321, 0, b.Width - 321, b.Height) : b;
		}
	}

	public class UITableViewController : UIViewController
	{
		readonly UITableViewStyle style;

		public UITableViewController ()
		{
		}

		public UITableViewController (UITableViewStyle withStyle)
		{
			style = withStyle;
		}

		public UITableViewController (IntPtr handle) : base (handle)
		{
		}

		public UITableView TableView {
			get { return View as UITableView; }
			set { View = value; }
		}

		internal override void LoadView ()
		{
			// UIKit's table view controller also makes itself the table view's data source and
			// delegate when it creates the table; this stub only creates it, with the style given
			// to the constructor.
			View = new UITableView (UIScreen.MainScreen.Bounds, style) { AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
		}
	}

	public class UICollectionViewController : UIViewController
	{
		readonly UICollectionViewLayout layout;

		public UICollectionViewController ()
		{
		}

		public UICollectionViewController (UICollectionViewLayout layout)
		{
			this.layout = layout;
		}

		public UICollectionViewController (IntPtr handle) : base (handle)
		{
		}

		public UICollectionView CollectionView {
			get { return View as UICollectionView; }
			set { View = value; }
		}

		internal override void LoadView ()
		{
			// UIKit likewise sets this controller as the collection view's data source and
			// delegate; the stub sets neither.
			View = new UICollectionView (UIScreen.MainScreen.Bounds, layout ?? new UICollectionViewFlowLayout ()) { AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
		}
	}
}
