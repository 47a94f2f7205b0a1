/*
 * Defines a bit-flag set of placeholder options, namely an error bit, an inset bit and three
 * centering targets, plus named combinations for views, table views and view controllers.
 */
using System;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using MonoTouch.Design.Types;
using MonoTouch.Design.Layout;

namespace MonoTouch.Design
{
	[Flags]
	public enum PlaceholderStyle
	{
		Default = 0,
		Error = 1 << 0,
		Inset = 1 << 1,
		CenterView = 1 << 2,
		CenterSuperview = 1 << 3,
		CenterViewController = 1 << 4,

		View = CenterView,
		TableView = CenterSuperview | Inset,
		ViewController = CenterViewController | Inset,
	}
}
