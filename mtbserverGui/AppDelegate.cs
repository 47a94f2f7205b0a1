using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoTouch.Tools.Utilities;
using Mtb.Server;

namespace mtbserverGui
{
	[Register ("AppDelegate")]
	public partial class AppDelegate : NSApplicationDelegate
	{
		public static ILoggingHelper LoggingHelper = new FileLoggingHelper (Guid.Empty);

		MainWindowController mainWindowController;

		public override void FinishedLaunching (NSObject notification)
		{
			LoggingHelper.LogMessage ("mtbserverGui started");
			mainWindowController = new MainWindowController ();
			if (!Utils.ServerHasPairingData ())
				mainWindowController.SwapInterface (true);
			mainWindowController.Window.MakeKeyAndOrderFront (this);
		}
	}
}
