// Stands in for the iOS toolkit: the main screen of a phone.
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
			get { return new RectangleF (0, 0, 320, 568); }
		}
	}
}
