/*
 * Builds a UIFont from "Name Size pt" style text and writes fonts out as an XML fontDescription
 * element string. The three reference system fonts serve only to tag the output with a system font
 * type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MonoTouch.UIKit;
using System.Xml.Linq;

namespace MonoTouch.Design.Server
{
	public class UIFontConverter : BaseUIKitTypeConverter
	{
		UIFont systemFont = UIFont.SystemFontOfSize(UIFont.SystemFontSize);
		UIFont boldSystemFont = UIFont.BoldSystemFontOfSize(UIFont.SystemFontSize);
		UIFont italicSystemFont = UIFont.ItalicSystemFontOfSize(UIFont.SystemFontSize);
		
		public UIFontConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var str = value as string;
			if (str == null)
				return base.ConvertFrom(context, culture, value);
			
			str = str.Trim();
			if (String.IsNullOrEmpty(str))
				return UIFont.SystemFontOfSize(UIFont.SystemFontSize);
			
			var font = str;
			// Without a trailing "pt" or any space, the whole string is the name at the system
			// size.
			var sizeIdx = str.LastIndexOf(' ');
			if (!font.EndsWith("pt") || sizeIdx == -1)
				return UIFont.FromName(FormatFontName(font), UIFont.SystemFontSize);
			
			// The name ends at the last space. For example, "Georgia Italic 14pt" gives the name
			// "Georgia-Italic" and size 14. A size that parses to zero falls back to the system
			// size.
			font = FormatFontName(str.Substring(0, sizeIdx));
			var size = str.Substring(sizeIdx + 1);
			if (size.EndsWith("pt"))
				size = size.Substring(0, size.Length - "pt".Length);
			
			var pointSize = size.ToDesignerFloat();
			if (pointSize == 0)
				pointSize = UIFont.SystemFontSize;
			
			return UIFont.FromName(font, pointSize);
		}

		string FormatFontName(string name)
		{
			// A " Regular" suffix is dropped, " Italic" becomes "-Italic", and any other name is
			// kept as is.
			if (name.EndsWith(" Regular"))
				return name.Substring(0, name.Length - " Regular".Length);
			else if (name.EndsWith(" Italic"))
				return name.Substring(0, name.Length - " Italic".Length) + "-Italic";
			else
				return name;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var font = value as UIFont ?? systemFont;
			string type = null;
			
			// Matching compares family and face names only, not point size, so a 20 pt system font
			// is still tagged system.
			if (font.FamilyName == systemFont.FamilyName && font.Name == systemFont.Name)
				type = "system";
			else if (font.FamilyName == boldSystemFont.FamilyName && font.Name == boldSystemFont.Name)
				type = "boldSystem";
			else if  (font.FamilyName == italicSystemFont.FamilyName && font.Name == italicSystemFont.Name)
				type = "italicSystem";
			
			// Special value for the native lib
			var ret = new XElement ("fontDescription", 
			                 new XAttribute ("name", font.Name),
			                 new XAttribute ("pointSize", font.PointSize.ToDesignerString()),
			                 new XAttribute ("family", font.FamilyName)
			                );
			// When no system font matched, type is null and the attribute is left out of the
			// element.
			ret.SetAttributeValue ("type", type);
			return ret.ToString();
		}
	}
}
