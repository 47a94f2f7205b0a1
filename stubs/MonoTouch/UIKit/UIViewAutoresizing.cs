// Stands in for the iOS toolkit: the UIViewAutoresizing values the design server uses.
using System;

namespace MonoTouch.UIKit
{
	[Flags]
	public enum UIViewAutoresizing
	{
		None = 0,
		FlexibleLeftMargin = 1,
		FlexibleWidth = 2,
		FlexibleRightMargin = 4,
		FlexibleTopMargin = 8,
		FlexibleHeight = 16,
		FlexibleBottomMargin = 32,
		FlexibleMargins = FlexibleLeftMargin | FlexibleRightMargin | FlexibleTopMargin | FlexibleBottomMargin,
		FlexibleDimensions = FlexibleWidth | FlexibleHeight,
		All = FlexibleMargins | FlexibleDimensions,
	}
}
