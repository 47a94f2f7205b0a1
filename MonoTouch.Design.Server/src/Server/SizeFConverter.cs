/*
 * Converts SizeF to and from "width, height" text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;

namespace MonoTouch.Design.Server
{
	public class SizeFConverter : BaseUIKitTypeConverter
	{
		public SizeFConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Splitting on the bare comma and then trimming accepts both "320,44" and "320, 44".
			// Any other piece count returns an empty size.
			var split = value.ToString().Split(new char[] {','});
			if (split.Length == 2) {
				var w = split [0].Trim().ToDesignerFloat();
				var h = split [1].Trim().ToDesignerFloat();
				return new SizeF(w, h);
			}
			return new SizeF();
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var v = (SizeF)value;
			return v.Width.ToDesignerString() + ", " + v.Height.ToDesignerString();
		}
	}
}
