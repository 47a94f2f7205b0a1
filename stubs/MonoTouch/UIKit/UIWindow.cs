// Stands in for the iOS toolkit: windows, the key window and the root controller's view.
using System;
using System.Drawing;

namespace MonoTouch.UIKit
{
	public class UIWindow : UIView
	{
		UIViewController root;

		public UIWindow ()
		{
		}

		public UIWindow (RectangleF frame) : base (frame)
		{
		}

		public UIWindow (IntPtr handle) : base (handle)
		{
		}

		public void MakeKeyAndVisible ()
		{
			UIApplication.SharedApplication.KeyWindow = this;
			Hidden = false;
		}

		// The key window stays key until another window becomes key.
		public void ResignKeyWindow ()
		{
		}

		public UIViewController RootViewController {
			get { return root; }
			set {
				if (root != null && root.IsViewLoaded && root.View.Superview == this)
					root.View.RemoveFromSuperview ();
				root = value;
				if (value == null)
					return;
				var view = value.View;
				view.Frame = Bounds;
				view.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
				AddSubview (view);
			}
		}
	}
}
