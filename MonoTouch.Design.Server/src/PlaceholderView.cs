/*
 * A view that stands in for another object on the design surface. It draws a styled background and
 * lays out a bold centred caption, with an optional italic subtext below it. The PlaceholderStyle
 * flags choose between a filled inset box and the bordered box of DrawPlaceholderBackground, pick
 * the error colours, and decide how the caption is centred vertically. The labels are created once
 * in the constructor, while fonts, sizes and positions are set in each LayoutSubviews pass. The
 * static DrawPlaceholderBackground overloads are also used by DesignerScrollView.
 */
using System;
using System.Drawing;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.GLKit;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	public class PlaceholderView : UIView, IPlaceholder
	{
		PlaceholderStyle style;

		public PlaceholderStyle Style {
			get { return style; }
			set { style = value; }
		}

		Type actualType;
		public Type ActualType {
			get { return actualType; }
		}

		object actualObject;
		public object ActualObject {
			get { return actualObject; }
		}

		UILabel subtextLabel;
		UILabel SubtextLabel {
			get { return subtextLabel; }
			set { subtextLabel = value; }
		}

		UILabel textLabel;
		UILabel TextLabel {
			get { return textLabel; }
			set { textLabel = value; }
		}

		public PlaceholderView (string text, PlaceholderStyle style, Type actualType = null, object actualObject = null)
			: this (text, null, style, actualType, actualObject)
		{
		}

		/// <summary>
		/// The view starts at the main screen's bounds and resizes with its superview.
		/// AutosizesSubviews is off because LayoutSubviews places the labels itself. SubtextLabel
		/// stays null when subtext is null or empty.
		/// </summary>
		public PlaceholderView (string text, string subtext, PlaceholderStyle style, Type actualType = null, object actualObject = null)
			: base (UIScreen.MainScreen.Bounds)
		{
			Style = style;
			AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
			AutosizesSubviews = false;
			ClipsToBounds = true;

			TextLabel = new UILabel {
				Text = text
			};
			AddSubview (TextLabel);

			if (!string.IsNullOrEmpty (subtext)) {
				SubtextLabel = new UILabel {
					Text = subtext
				};
				AddSubview (SubtextLabel);
			}

			this.actualType = actualType;
			this.actualObject = actualObject;
		}

		public override void Draw (RectangleF rect)
		{
			var bounds = Bounds;
			var ctx = UIGraphics.GetCurrentContext ();
			if (Style.HasFlag (PlaceholderStyle.Inset)) {
				var bgColor = !Style.HasFlag (PlaceholderStyle.Error) ? SharedStyles.ViewControllerPlaceholderBackground.ToCGColor()
                                   : SharedStyles.ViewControllerErrorPlaceholderBackground.ToCGColor();
				ctx.SetFillColor (bgColor);
				ctx.FillRect (bounds);
				if (!ServerParser.AtLeastiOS7) {
					var borderColor = new CGColor (0, 0, 0);
					ctx.SetStrokeColor (borderColor);
					ctx.SetLineWidth (10);
					// Inflating by 10 on each side puts the 10-wide stroke between 5 and 15 points
					// outside the bounds, so only its two shadows, cast toward the bottom-right
					// and then the top-left, reach into the view.
					bounds.Inflate (10, 10);
					ctx.SetShadow (new SizeF (6, 6), 10);
					ctx.StrokeRect (bounds);
					ctx.SetShadow (new SizeF (-6, -6), 10);
					ctx.StrokeRect (bounds);
				}
			} else {
				if (Style.HasFlag (PlaceholderStyle.Error))
					DrawPlaceholderBackground (ctx, bounds, SharedStyles.ViewErrorPlaceholderBackground.ToCGColor());
				else
					DrawPlaceholderBackground (ctx, bounds);
			}

		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();

			var isInset = Style.HasFlag (PlaceholderStyle.Inset);
			var textSize = !isInset ? 14 : 28;
			var color = !isInset ? SharedStyles.ViewPlaceholderText.ToUIColor() : SharedStyles.ViewControllerPlaceholderText.ToUIColor();

			SetLabel (TextLabel, UIFont.BoldSystemFontOfSize (textSize), color);

			var textLabelFrame = TextLabel.Frame;
			// Both branches below replace this Y. If no centring flag is set, y stays 0 and the
			// label is centred on the top edge: a height of 17 gives (int)(-8.5) = -8.
			var labelRectangle = new RectangleF (0, (int)((Frame.Height - textLabelFrame.Height) / 2), Frame.Width, textLabelFrame.Height);

			if (Style.HasFlag (PlaceholderStyle.CenterViewController)) {
				// The sum of Frame.Y up the ancestor chain approximates this view's top in window
				// terms. Subtracting it from half the key window's height gives the window's
				// centre in local coordinates. For example, a 480-high window and an offset of 64
				// give 176.
				var offset = CalculateYOffset (this);

				// Get the window's vertical centre and offset it by the distance from the top of this placeholder's superview.
				var windowCenterY = UIApplication.SharedApplication.KeyWindow.Frame.Height / 2 - offset;
				labelRectangle = new RectangleF (labelRectangle.X, (int)(windowCenterY - labelRectangle.Height / 2), labelRectangle.Width, labelRectangle.Height);
			} else {
				var y = 0f;
				if (Style.HasFlag (PlaceholderStyle.CenterView)) {
					y = Frame.Height / 2;
				} else if (Style.HasFlag (PlaceholderStyle.CenterSuperview)) {
					// Converts the superview's vertical centre into this view's coordinates.
					y = Superview.Frame.Height / 2 - Frame.Y;
				}

				labelRectangle = new RectangleF (labelRectangle.X, (int)(y - labelRectangle.Height / 2), labelRectangle.Width, labelRectangle.Height);
			}

			TextLabel.Frame = labelRectangle;

			if (SubtextLabel != null) {
				textSize = 14;
				color = !isInset ? SharedStyles.ViewPlaceholderText.ToUIColor() : SharedStyles.ViewControllerPlaceholderText.ToUIColor();
				SetLabel (SubtextLabel, UIFont.ItalicSystemFontOfSize (textSize), color);
				// The subtext sits 5 points under the caption, at full width.
				SubtextLabel.Frame = new RectangleF (0, TextLabel.Frame.Bottom + 5, Frame.Width, SubtextLabel.Frame.Height);
			}
		}

		/// <summary>
		/// Only Frame.Y is summed, so bounds origins, scroll offsets and transforms are ignored.
		/// The topmost view's own Frame.Y is included.
		/// </summary>
		private static float CalculateYOffset (UIView view)
		{
			var offset = 0f;
			do {
				offset += view.Frame.Y;
				view = view.Superview;
			} while (view != null);
			return offset;
		}

		private static void SetLabel (UILabel label, UIFont font, UIColor color)
		{
			var size = new NSString (label.Text).StringSize (font);
			// The width stays 0 here because callers set the full frame afterwards. Only the
			// height comes from measuring the text in the given font.
			label.Frame = new RectangleF (0, 0, 0, size.Height);
			label.Font = font;
			label.TextAlignment = UITextAlignment.Center;
			label.AdjustsFontSizeToFitWidth = true;
			label.TextColor = color;
			label.Opaque = false;
			label.BackgroundColor = UIColor.Clear;
		}

		public override string ToString ()
		{
			return string.Format ("[PlaceholderView: Style={0}, ActualType={1}: \"{2}\", \"{3}\"]",
				Style, ActualType, TextLabel.Text, SubtextLabel == null ? "" : SubtextLabel.Text);
		}

		public static void DrawPlaceholderBackground (CGContext ctx, RectangleF bounds)
		{
			DrawPlaceholderBackground (ctx, bounds, SharedStyles.ViewPlaceholderBackground.ToCGColor());
		}

		/// <summary>
		/// Fills the rectangle, then strokes a 1-point outer border on its edge and a 1-point inner
		/// border inset by 1 point. Each stroke is centred on its rectangle's edge.
		/// </summary>
		public static void DrawPlaceholderBackground (CGContext ctx, RectangleF bounds, CGColor bgColor)
		{
			ctx.SetFillColor (bgColor);
			ctx.FillRect (bounds);

			ctx.SetStrokeColor (SharedStyles.ViewPlaceholderOuterBorder.ToCGColor());
			ctx.StrokeRectWithWidth (bounds, 1);

			ctx.SetStrokeColor (SharedStyles.ViewPlaceholderInnerBorder.ToCGColor());
			ctx.StrokeRectWithWidth (bounds.Inset (1, 1), 1);
		}
	}
}
