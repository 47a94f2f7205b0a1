/*
 * Each colour is one shared tuple, and tuples cannot be changed after they are made. WithAlpha
 * therefore returns a new tuple, so callers can get translucent variants without touching the
 * shared values.
 */
using System;

namespace MonoTouch.Design
{
	/// <summary>
	/// The colours the designer draws its placeholders with, as red, green, blue and alpha from 0 to 1.
	/// </summary>
	public static class SharedStyles
	{
		public static readonly Tuple<float, float, float, float> ViewPlaceholderBackground = Tuple.Create (0.9f, 0.9f, 0.9f, 1f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderOuterBorder = Tuple.Create (0.6f, 0.6f, 0.6f, 1f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderInnerBorder = Tuple.Create (1f, 1f, 1f, 1f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderText = Tuple.Create (0.4f, 0.4f, 0.4f, 1f);
		/// <summary>
		/// The error variants keep red high and lower green and blue, which tints them pink against
		/// the grey placeholders.
		/// </summary>
		public static readonly Tuple<float, float, float, float> ViewErrorPlaceholderBackground = Tuple.Create (1f, 0.85f, 0.85f, 1f);
		public static readonly Tuple<float, float, float, float> ViewControllerPlaceholderBackground = Tuple.Create (0.8f, 0.8f, 0.8f, 1f);
		public static readonly Tuple<float, float, float, float> ViewControllerErrorPlaceholderBackground = Tuple.Create (0.9f, 0.6f, 0.6f, 1f);
		public static readonly Tuple<float, float, float, float> ViewControllerPlaceholderText = Tuple.Create (0.3f, 0.3f, 0.3f, 1f);
		/// <summary>
		/// These are all greens, with the gradient end darker than its start and the stroke darker
		/// still.
		/// </summary>
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainGradientStart = Tuple.Create (0.55f, 0.7f, 0.5f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainGradientEnd = Tuple.Create (0.3f, 0.45f, 0.3f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainStroke = Tuple.Create (0.2f, 0.3f, 0.2f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderSunColor = Tuple.Create (1f, 0.85f, 0.3f, 1f);

		/// <summary>
		/// Example: ViewPlaceholderText.WithAlpha (0.5f) gives (0.4, 0.4, 0.4, 0.5), and
		/// ViewPlaceholderText itself keeps alpha 1.
		/// </summary>
		public static Tuple<float, float, float, float> WithAlpha (this Tuple<float, float, float, float> color, float alpha)
		{
			return Tuple.Create (color.Item1, color.Item2, color.Item3, alpha);
		}
	}
}
