// Stands in for the iOS toolkit: the ad banner view (no ad is shown).
using System;
using System.Drawing;
using MonoTouch.UIKit;

namespace MonoTouch.iAd
{
	public class ADBannerView : UIView
	{
		public ADBannerView () : base (new RectangleF (0, 0, 320, 50)) { }
		public ADBannerView (IntPtr handle) : base (handle) { }
	}
}
