/*
 * Converts bool to and from "YES" and "NO".
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MonoTouch.Design.Server
{
	public class YesNoBooleanConverter : BaseUIKitTypeConverter
	{
		public YesNoBooleanConverter()
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Only "YES" in any letter case reads as true. "true", "1" or any other text reads as
			// false.
			return value.ToString().Equals("YES", StringComparison.OrdinalIgnoreCase);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return (bool)value ? "YES" : "NO";
		}
	}
}
