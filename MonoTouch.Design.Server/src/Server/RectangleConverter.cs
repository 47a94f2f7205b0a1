/*
 * Converts RectangleF to and from "x, y, width, height". For example, a 320 by 44 rectangle at the
 * origin becomes "0, 0, 320, 44".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace MonoTouch.Design.Server
{
	public class RectangleConverter : BaseUIKitTypeConverter
	{
		public RectangleConverter()
		{
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var rect = (RectangleF)value;
			return string.Format("{0}, {1}, {2}, {3}", 
				rect.X.ToDesignerString(),
				rect.Y.ToDesignerString(),
				rect.Width.ToDesignerString(),
				rect.Height.ToDesignerString());
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Parts are split on comma plus space exactly, so "0,0,320,44" is a single part. Any
			// count other than four returns an empty rectangle.
			var parts = value.ToString().Split(new string[] {", "}, StringSplitOptions.RemoveEmptyEntries);
			if (parts == null || parts.Length != 4)
				return new RectangleF();
			
			return new RectangleF(
					parts[0].ToDesignerFloat(),
					parts[1].ToDesignerFloat(),
					parts[2].ToDesignerFloat(),
					parts[3].ToDesignerFloat());
		}
	}
}
