// Stands in for the iOS toolkit: the UIRectEdge values the design server uses.
using System;

namespace MonoTouch.UIKit
{
	[Flags]
	public enum UIRectEdge
	{
		None = 0,
		Top = 1,
		Left = 2,
		Bottom = 4,
		Right = 8,
		All = Top | Left | Bottom | Right,
	}
}
