// Stands in for the iOS toolkit: the UIUserInterfaceIdiom values the design server uses.
using System;

namespace MonoTouch.UIKit
{
	public enum UIUserInterfaceIdiom
	{
		Phone,
		Pad,
	}
}
