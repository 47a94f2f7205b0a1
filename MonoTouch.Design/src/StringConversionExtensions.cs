using System;
using System.Globalization;
using System.Text;

namespace MonoTouch.Design
{
	/// <summary>
	/// Conversions between numbers and the text the documents hold: invariant culture, shortest round-trip form.
	/// </summary>
	public static class StringConversionExtensions
	{
		// An absent value (null) reads as 0; any other text that is not a number throws.
		public static float ToDesignerFloat (this string value)
		{
			return value == null ? 0 : float.Parse (value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static bool ToDesignerFloatIfPossible (this string value, out float result)
		{
			return float.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		public static double ToDesignerDouble (this string value)
		{
			return double.Parse (value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static T ToDesignerEnum<T> (this string value)
		{
			return (T) Enum.Parse (typeof (T), value, true);
		}

		// The fewest digits that read back as the same value: "320", "20.5".
		public static string ToDesignerString (this float value)
		{
			for (int digits = 7; ; digits++) {
				var text = value.ToString ("G" + digits, CultureInfo.InvariantCulture);
				if (digits == 9 || float.Parse (text, CultureInfo.InvariantCulture) == value)
					return text;
			}
		}

		public static string ToDesignerString (this double value)
		{
			for (int digits = 15; ; digits++) {
				var text = value.ToString ("G" + digits, CultureInfo.InvariantCulture);
				if (digits == 17 || double.Parse (text, CultureInfo.InvariantCulture) == value)
					return text;
			}
		}

		/// <summary>
		/// Splits an identifier into words: "MyCustomView" gives "My Custom View", "MyUIView" gives "My UI View".
		/// </summary>
		public static string ToHumanString (this string identifier)
		{
			var sb = new StringBuilder ();
			for (int i = 0; i < identifier.Length; i++) {
				char c = identifier [i];
				if (i > 0 && char.IsUpper (c) && (char.IsLower (identifier [i - 1])
					|| (char.IsUpper (identifier [i - 1]) && i + 1 < identifier.Length && char.IsLower (identifier [i + 1]))))
					sb.Append (' ');
				sb.Append (c);
			}
			return sb.ToString ();
		}
	}
}
