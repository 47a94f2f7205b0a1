// WARNING
//
// This file has been generated automatically by MonoDevelop to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
using MonoMac.Foundation;
using System.CodeDom.Compiler;

namespace mtbserverGui
{
	partial class PairViewController
	{
		[Outlet]
		MonoMac.AppKit.NSButton CopyToClipboard { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton DismissButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField PIN { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (PIN != null)
			{
				PIN.Dispose ();
				PIN = null;
			}

			if (CopyToClipboard != null) {
				CopyToClipboard.Dispose ();
				CopyToClipboard = null;
			}

			if (DismissButton != null) {
				DismissButton.Dispose ();
				DismissButton = null;
			}
		}
	}
}
