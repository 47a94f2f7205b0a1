/*
 * A settable value that can also be parsed from culture-aware text.
 */
using System;

namespace Xamarin.MacDev
{
	public interface IPValueObject 
	{
		object Value { get; set; }
		
		bool TrySetValueFromString (string text, IFormatProvider formatProvider);
	}
}
