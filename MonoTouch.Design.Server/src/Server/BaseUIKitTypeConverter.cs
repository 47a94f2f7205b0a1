/*
 * Maps value types to converters that turn UIKit and drawing values into invariant strings and
 * back. A static table holds one shared converter per registered type. Enums with no entry get a
 * UIKitEnumConverter, and every other type gets the standard TypeDescriptor converter. Each
 * registered converter derives from this class, which accepts string as both source and target.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using MonoTouch.UIKit;
using MonoTouch.Foundation;
using System.Drawing;

namespace MonoTouch.Design.Server
{
	public abstract class BaseUIKitTypeConverter : TypeConverter
	{
		static readonly Dictionary<Type, TypeConverter> converters;
		static BaseUIKitTypeConverter()
		{
			converters = new Dictionary<Type, TypeConverter>
			{
				{ typeof(UIColor), new UIColorConverter() },
				{ typeof(bool), new YesNoBooleanConverter() },
				{ typeof(UIFont), new UIFontConverter() },
				{ typeof(SizeF), new SizeFConverter() },
				{ typeof(RectangleF), new RectangleConverter() },
				{ typeof(NSDate), new NSDateConverter() },
				{ typeof(NSLocale), new NSLocaleConverter() },
				{ typeof(UIEdgeInsets), new UIEdgeInsetsConverter() },
			};
		}
		
		protected BaseUIKitTypeConverter()
		{
		}
		
		public static TypeConverter GetConverter(object obj)
		{
			return GetConverter(obj.GetType());
		}
		
		public static TypeConverter GetConverter(Type type)
		{
			TypeConverter converter;
			// Lookup is by exact type, so a subclass of a registered type is not matched. A new
			// enum converter is built on every call.
			if (!converters.TryGetValue(type, out converter)) {
				if (type.IsEnum)
					converter = new UIKitEnumConverter(type);
				else
					// Fall back the default .NET converters
					converter = TypeDescriptor.GetConverter(type);
			}
			return converter;
		}

		public static string ToString<TInput>(TInput obj)
		{
			// Uses the static type argument, not the runtime type. For example, a bool argument
			// reaches YesNoBooleanConverter and yields "YES" or "NO".
			return ToString(typeof(TInput), obj);
		}

		public static string ToString(Type type, object obj)
		{
			return GetConverter(type).ConvertToInvariantString(obj);
		}
		
		public static TOutput FromString<TOutput>(string val)
		{
			return (TOutput)GetConverter(typeof(TOutput)).ConvertFromInvariantString(val);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof (string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}
		
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return base.CanConvertTo(context, destinationType);
		}
	}
}
