// Stands in for the iOS toolkit: strings, with the toolkit's measuring and drawing additions.
using System;
using System.Drawing;
using MonoTouch.UIKit;

namespace MonoTouch.Foundation
{
	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str)
		{
			value = str;
		}

		public override string ToString ()
		{
			return value;
		}

		// Each character is taken as wide as half the point size, a line as 1.2 times it.
		public SizeF StringSize (UIFont font)
		{
			if (string.IsNullOrEmpty (value))
				return SizeF.Empty;
			var lines = value.Split ('\n');
			var longest = 0;
			foreach (var line in lines)
				longest = Math.Max (longest, line.Length);
			return new SizeF ((float)Math.Ceiling (longest * font.PointSize / 2), (float)Math.Ceiling (lines.Length * font.PointSize * 1.2f));
		}

		// Each visible character is drawn as a block of the fill colour, in the cell StringSize gives it.
		public SizeF DrawString (PointF point, UIFont font)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx != null && value != null) {
				float w = font.PointSize / 2, h = font.PointSize * 1.2f;
				var lines = value.Split ('\n');
				for (int l = 0; l < lines.Length; l++)
					for (int i = 0; i < lines [l].Length; i++)
						if (!char.IsWhiteSpace (lines [l] [i]))
							ctx.FillRect (new RectangleF (point.X + i * w + w * 0.1f, point.Y + l * h + h * 0.25f, w * 0.8f, h * 0.55f));
			}
			return StringSize (font);
		}
	}
}
