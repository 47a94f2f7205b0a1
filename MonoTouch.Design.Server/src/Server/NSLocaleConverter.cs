/*
 * Converts NSLocale to and from its locale identifier string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MonoTouch.Foundation;

namespace MonoTouch.Design.Server
{
	public class NSLocaleConverter : BaseUIKitTypeConverter
	{
		public NSLocaleConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value == null)
				return null;
			
			return new NSLocale(value.ToString());
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// A null value yields the current locale's identifier instead of null, while a null
			// string converts back to null.
			return (value != null ? (NSLocale)value : NSLocale.CurrentLocale).LocaleIdentifier;
		}
	}
}
