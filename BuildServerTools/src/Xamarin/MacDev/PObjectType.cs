/*
 * Value kinds: two containers, dictionary and array, and six scalar kinds.
 */
using System;

namespace Xamarin.MacDev
{
	public enum PObjectType
	{
		Dictionary,
		Array,
		Real,
		Number,
		Boolean,
		Data,
		String,
		Date
	}
}
