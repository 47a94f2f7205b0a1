// Stands in for the iOS toolkit: controllers whose view loads lazily through the method table's "loadView", and their containment.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UIViewController : UIResponder
	{
		UIView view;
		bool loading;
		internal readonly List<UIViewController> Children = new List<UIViewController> ();

		public UIViewController ()
		{
		}

		public UIViewController (IntPtr handle) : base (handle)
		{
		}

		public UIView View {
			get {
				if (view == null && !loading) {
					loading = true;
					try {
						// Only loadView is sent here; UIKit follows a load with viewDidLoad, which
						// this stub never calls.
						Runtime.CallImp (new Class (GetType ()).Handle, "loadView", false, Handle);
					} finally {
						loading = false;
					}
				}
				return view;
			}
			set { view = value; }
		}

		public bool IsViewLoaded {
			get { return view != null; }
		}

		// The toolkit's loadView: a plain view the size of the screen; controllers with their own views override it.
		internal virtual void LoadView ()
		{
			View = new UIView (UIScreen.MainScreen.Bounds) { AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
		}

		internal static void LoadViewImp (IntPtr self, IntPtr sel)
		{
			((UIViewController)Runtime.GetNSObject (self)).LoadView ();
		}

		internal UIViewController ParentViewController { get; private set; }

		public void AddChildViewController (UIViewController childController)
		{
			// UIKit's addChildViewController: also sends willMoveToParentViewController: to the
			// child; this stub only moves the parent link.
			if (childController.ParentViewController != null)
				childController.ParentViewController.Children.Remove (childController);
			childController.ParentViewController = this;
			Children.Add (childController);
		}

		public UINavigationController NavigationController {
			get { return Ancestor<UINavigationController> (); }
		}

		public UITabBarController TabBarController {
			get { return Ancestor<UITabBarController> (); }
		}

		T Ancestor<T> () where T : UIViewController
		{
			for (var p = ParentViewController; p != null; p = p.ParentViewController)
				if (p is T)
					return (T)p;
			return null;
		}

		public void DidMoveToParentViewController (UIViewController parent)
		{
		}

		UIRectEdge edges = UIRectEdge.All;
		public UIRectEdge EdgesForExtendedLayout {
			get { return edges; }
			set { edges = value; }
		}

		public SizeF ContentSizeForViewInPopover { get; set; }

		UINavigationItem navigationItem;
		public UINavigationItem NavigationItem {
			get { return navigationItem ?? (navigationItem = new UINavigationItem ()); }
		}

		UITabBarItem tabBarItem;
		public UITabBarItem TabBarItem {
			get { return tabBarItem ?? (tabBarItem = new UITabBarItem ()); }
			set { tabBarItem = value; }
		}

		LayoutGuide topGuide, bottomGuide;
		public IUILayoutSupport TopLayoutGuide {
			get { return topGuide ?? (topGuide = new LayoutGuide (this, true)); }
		}

		public IUILayoutSupport BottomLayoutGuide {
			get { return bottomGuide ?? (bottomGuide = new LayoutGuide (this, false)); }
		}

		// The top guide lies below the status bar and a shown navigation bar; the bottom one above a shown toolbar or tab bar.
		class LayoutGuide : NSObject, IUILayoutSupport
		{
			readonly UIViewController controller;
			readonly bool top;

			public LayoutGuide (UIViewController controller, bool top)
			{
				this.controller = controller;
				this.top = top;
			}

			public float Length {
				get {
					var nav = controller.NavigationController;
					if (top)
						return nav != null && !nav.NavigationBarHidden ? nav.NavigationBar.Frame.Bottom : UIApplication.SharedApplication.StatusBarFrame.Height;
					if (nav != null && !nav.ToolbarHidden)
						return nav.Toolbar.Frame.Height;
					var tabs = controller.TabBarController;
					return tabs != null ? tabs.TabBar.Frame.Height : 0;
				}
			}
		}
	}
}
