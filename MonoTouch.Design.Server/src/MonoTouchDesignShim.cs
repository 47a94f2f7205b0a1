using System;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using MonoTouch.Design.Types;
using MonoTouch.Design.Layout;

namespace MonoTouch.Design
{
	public delegate nint IMP1 (nint id, nint sel, nint arg1);
	public delegate nint ReplacementMethod1 (IMP1 original, nint id, nint sel, nint arg1);

	public delegate void IMP3 (nint id, nint sel, nint arg1, nint arg2, nint arg3);
	public delegate void ReplacementMethod3 (IMP3 original, nint id, nint sel, nint arg1, nint arg2, nint arg3);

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
