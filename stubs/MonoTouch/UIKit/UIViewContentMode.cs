// Stands in for the iOS toolkit: how a view places its content, named as the storyboard values name it.
using System;

namespace MonoTouch.UIKit
{
	public enum UIViewContentMode
	{
		ScaleToFill,
		ScaleAspectFit,
		ScaleAspectFill,
		Redraw,
		Center,
		Top,
		Bottom,
		Left,
		Right,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	}
}
