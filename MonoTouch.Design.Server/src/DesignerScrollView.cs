/*
 * A UIScrollView that draws itself as a placeholder box with a centred white "Scroll View"
 * caption. The box fades to 25% alpha once the view holds content subviews. Opaque is redirected
 * to a private field, so reads and writes never reach the base view, which the constructor sets to
 * false.
 */
using System;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	public class DesignerScrollView : UIScrollView, IPlaceholder
	{
		public Type ActualType {
			get { return typeof (UIScrollView); }
		}

		public object ActualObject {
			get { return this; }
		}

		bool opaque;
		public override bool Opaque {
			get { return opaque; }
			set { opaque = value; }
		}
		
		public DesignerScrollView ()
		{
			// Force transparency, the iPad XIB uses opaque backgrounds.
			base.Opaque = false;
		}

		public override void Draw (System.Drawing.RectangleF rect)
		{
			var color = SharedStyles.ViewPlaceholderBackground;

			// On iOS 7 and later, the code treats each enabled scroll indicator as one subview.
			// For example, with both indicators on and 3 subviews, one child remains and the box
			// fades.
			int scrollBarCount = !ServerParser.AtLeastiOS7 ? 0
			    : (ShowsHorizontalScrollIndicator ? 1 : 0) + (ShowsVerticalScrollIndicator ? 1 : 0);
			if (Subviews.Length > scrollBarCount)
				color = color.WithAlpha (0.25f);

			var bounds = Bounds;
			var ctx = UIGraphics.GetCurrentContext ();
			// Saving and restoring keeps the fill and stroke settings from
			// DrawPlaceholderBackground away from the text drawing.
			ctx.SaveState ();
			PlaceholderView.DrawPlaceholderBackground (ctx, bounds, color.ToCGColor ());
			ctx.RestoreState ();

			var s = new NSString ("Scroll View");
			var font = UIFont.BoldSystemFontOfSize (14);
			var size = s.StringSize (font);

			UIColor.White.SetColor ();
			// Centres the text on the bounds. For example, 80-wide text in 320-wide bounds starts
			// at x = 160 - 40 = 120.
			s.DrawString (new System.Drawing.PointF (bounds.Center ().X - size.Width / 2, bounds.Center ().Y - size.Height / 2), font);
		}
	}
}
