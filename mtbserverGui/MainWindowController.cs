using System;
using System.Security.Cryptography;
using MonoMac.AppKit;
using MonoTouch.Tools.Utilities;

namespace mtbserverGui
{
	public partial class MainWindowController : NSWindowController
	{
		readonly NSView mainContent;
		PairViewController pairViewController;

		public MainWindowController () : base (new NSWindow ())
		{
			mainContent = Window.ContentView;
		}

		/// <summary>
		/// true shows the pairing view for a new PIN, whose shared secret is stored on this machine;
		/// false puts the main content back.
		/// </summary>
		public void SwapInterface (bool showPairing)
		{
			if (!showPairing) {
				Window.ContentView = mainContent;
				pairViewController = null;
				return;
			}

			var pin = NewPin ();
			int errorCode;
			var secret = Utils.GenerateSharedSecret (pin, out errorCode);
			try {
				if (!Utils.StoreSharedSecret (secret))
					AppDelegate.LoggingHelper.LogError ("Could not store the pairing data");
			} catch (Exception e) {
				AppDelegate.LoggingHelper.LogError ("Could not store the pairing data: {0}", e.Message);
			}

			pairViewController = new PairViewController (pin);
			Window.ContentView = pairViewController.View;
			pairViewController.MakePinEntryKey ();
		}

		static string NewPin ()
		{
			var bytes = new byte [4];
			using (var rng = RandomNumberGenerator.Create ())
				rng.GetBytes (bytes);
			return (BitConverter.ToUInt32 (bytes, 0) % 1000000).ToString ("D6");
		}
	}
}
