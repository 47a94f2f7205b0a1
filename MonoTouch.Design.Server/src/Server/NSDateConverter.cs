/*
 * Converts NSDate to and from a string of seconds since the reference date, passing null through
 * as null in both directions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MonoTouch.Foundation;

namespace MonoTouch.Design.Server
{
	public class NSDateConverter : BaseUIKitTypeConverter
	{
		public NSDateConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value == null)
				return null;
			// The text is parsed with ToDesignerDouble, and ConvertTo writes the seconds back with
			// ToDesignerString.
			return NSDate.FromTimeIntervalSinceReferenceDate(value.ToString().ToDesignerDouble());
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return value != null ? ((NSDate)value).SecondsSinceReferenceDate.ToDesignerString() : null;
		}
	}
}
