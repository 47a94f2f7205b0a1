// Stands in for the iOS toolkit: the UIStatusBarStyle values the design server uses.
using System;

namespace MonoTouch.UIKit
{
	public enum UIStatusBarStyle
	{
		Default,
		LightContent,
		BlackTranslucent,
		BlackOpaque,
	}
}
