/*
 * Draws the look of a bar space item. The view has a clear background and a dark gray dashed line,
 * 4 wide, with 5-long dashes and gaps, drawn across its vertical middle and inset from each side.
 */
using MonoTouch.UIKit;
using MonoTouch.CoreGraphics;
using System.Drawing;

namespace MonoTouch.Design
{
	/// <summary>
	/// Proxied Space/Flexible View implementation which renders a fat dashed line in the middle to look exactly like Cocoa.
	/// </summary>
	public class ProxiedBarSpaceView : UIView
	{
		/// <summary>
		/// The stroke color is read on every access, so nothing caches it between draws.
		/// </summary>
		protected CGColor LineColor {
			get {
				return UIColor.DarkGray.CGColor;
			}
		}
		
		protected readonly int Border = 2;
		public int LeftBorder {
			get {
				return (int)(Bounds.Left + Border);
			}
		}
		public int RightBorder {
			get {
				return (int)(Bounds.Right - Border);
			}
		}
		protected int MiddleVertical {
			get {
				return (int)(Bounds.Height / 2.0f);
			}
		}
		/// <summary>
		/// Each dash and each gap is 5 long, as passed to SetLineDash in Draw.
		/// </summary>
		protected readonly int DashLength = 5;
		protected readonly int LineWidth = 4;
		
		public ProxiedBarSpaceView ()
		{
			BackgroundColor = UIColor.Clear;
		}
		
		public override void Draw (RectangleF rect)
		{
			base.Draw (rect);
			
			using (var ctx = UIGraphics.GetCurrentContext ()) {
				ctx.SaveState ();
				ctx.SetStrokeColor (LineColor);
				ctx.SetLineDash (0, new float[]{DashLength, DashLength});
				ctx.SetLineWidth (LineWidth);
				
				ctx.BeginPath ();
				// The line starts inset by Border plus LineWidth from each edge. For a 100-wide
				// view at Left 0 and 44 high, it runs from x 6 (0 + 2 + 4) to x 94 (100 - 2 - 4)
				// at y 22.
				ctx.MoveTo (LeftBorder + LineWidth, MiddleVertical);
				ctx.AddLineToPoint (RightBorder - LineWidth, MiddleVertical);
				ctx.StrokePath ();
				
				// RestoreState undoes the dash, width and color set above, so they do not leak
				// into other drawing on this context.
				ctx.RestoreState ();
			}
		}
	}
}
