// Stands in for the iOS toolkit: the main screen of the device, a phone's (320x568) or a pad's (768x1024).
using System;
using System.Drawing;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIScreen : NSObject
	{
		static readonly UIScreen main = new UIScreen ();

		public static UIScreen MainScreen {
			get { return main; }
		}

		public RectangleF Bounds {
			get { return UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad ? new RectangleF (0, 0, 768, 1024) : new RectangleF (0, 0, 320, 568); }
		}
	}
}
