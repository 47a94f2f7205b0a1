// Stands in for the iOS toolkit: the application delegate.
using System;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIApplicationDelegate : NSObject
	{
		public UIApplicationDelegate ()
		{
		}

		public UIApplicationDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual bool FinishedLaunching (UIApplication application, NSDictionary launchOptions)
		{
			return true;
		}
	}
}
