/*
 * Converts UIColor to and from text. Colors with RGBA components are written as "#" plus eight hex
 * digits, alpha first, and other colors by a system color name. Null, empty or unparseable input
 * maps to black.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server
{
	public class UIColorConverter : BaseUIKitTypeConverter
	{
		static readonly UIColor DefaultColor = UIColor.Black;
		
		public UIColorConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return StringToColor(value as string);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return ColorToString(value as UIColor, false);
		}
		
		public static string ColorToString(UIColor color, bool forceAlpha = false)
		{
			if (color == null)
				return ColorToString(DefaultColor, false);
			else if (color.CanGetRGBA()) {
				float red, green, blue, alpha;
				color.GetRGBA(out red, out green, out blue, out alpha);
				
				// Each component is scaled to 0..255, truncated and packed as alpha, red, green,
				// blue. For example, opaque red becomes "#ffff0000".
				var ibyte_r = (byte) (255 * red);
				var ibyte_g = (byte) (255 * green);
				var ibyte_b = (byte) (255 * blue);
				var ibyte_a = (byte) (255 * alpha);
				int val = (ibyte_a << 24) + (ibyte_r << 16) + (ibyte_g << 8) + ibyte_b;
				if (ibyte_a > 0 || forceAlpha)
					return "#" + val.ToString("x8");
				else
					return "#" + val.ToString("x8");
			} else {
				return color.GetSystemColorName();
			}
		}
		
		public static UIColor StringToColor(string scolor)
		{
			if (String.IsNullOrEmpty(scolor))
				return DefaultColor;
			
			// System color names are tried before hex, so a matching name wins.
			UIColor c = scolor.GetSystemColor ();
			if (c != null)
				return c;

			if (scolor.StartsWith("#"))
				scolor = scolor.Substring(1);
			uint color;
			if (!uint.TryParse (scolor, System.Globalization.NumberStyles.HexNumber, null, out color))
				return DefaultColor;

			// A six-digit value has no alpha byte and is made opaque, so "#ff0000" and "#ffff0000"
			// give the same red.
			if (scolor.Length == 6)
				color |= 0xff000000;
			
			return UIColor.FromRGBA (
				  ((color >> 16) & 0xff) / 255.0f,
				  ((color >> 8) & 0xff) / 255.0f,
				  ((color >> 0) & 0xff) / 255.0f,
				  ((color >> 24) & 0xff) / 255.0f);
		}
	}
}
