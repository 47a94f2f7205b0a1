// Stands in for the iOS toolkit: the application, its start and main-thread loop, key window and status bar.
using System;
using System.Drawing;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UIApplication : UIResponder
	{
		static readonly UIApplication shared = new UIApplication ();

		UIApplication ()
		{
		}

		public static UIApplication SharedApplication {
			get { return shared; }
		}

		internal UIApplicationDelegate Delegate { get; private set; }

		// Creates the class registered under the delegate's name, lets it finish launching and runs the main loop for good.
		public static void Main (string[] args, string principalClassName, string delegateClassName)
		{
			var type = Class.FindType (delegateClassName);
			if (type == null)
				throw new ArgumentException ("No class is registered as " + delegateClassName);
			shared.Delegate = (UIApplicationDelegate)Activator.CreateInstance (type);
			MainLoop.Run (() => shared.Delegate.FinishedLaunching (shared, new NSDictionary ()));
		}

		public UIWindow KeyWindow { get; internal set; }

		public bool StatusBarHidden { get; set; }

		public UIStatusBarStyle StatusBarStyle { get; set; }

		public RectangleF StatusBarFrame {
			get { return StatusBarHidden ? RectangleF.Empty : new RectangleF (0, 0, UIScreen.MainScreen.Bounds.Width, 20); }
		}
	}
}
