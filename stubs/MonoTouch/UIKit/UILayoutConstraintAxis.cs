// Stands in for the iOS toolkit: the UILayoutConstraintAxis values the design server uses.
using System;

namespace MonoTouch.UIKit
{
	public enum UILayoutConstraintAxis
	{
		Horizontal,
		Vertical,
	}
}
