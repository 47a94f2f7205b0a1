using System;
using System.ComponentModel;
using System.Globalization;

namespace MonoTouch.Design.Server
{
	// Generic converter for any enum that is not flags and does not need special treatment
	public class UIKitEnumConverter : BaseUIKitTypeConverter
	{
		/// <summary>
		/// Writes the numeric value, e.g. "2". Reading accepts that number or a member name in any
		/// case, so both round-trip.
		/// </summary>
		Type enumType;
		
		public UIKitEnumConverter(Type enumType)
		{
			this.enumType = enumType;
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Throws on text that names no member.
			return Enum.Parse(enumType, value.ToString(), true);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return Convert.ToInt32(value).ToString();
		}
	}
}
