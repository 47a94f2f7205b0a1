/*
 * Starts the app: Main may send console output to a log file, then hands control to UIKit, which
 * creates the delegate registered as "AppDelegate". FinishedLaunching then picks a command
 * listener from environment variables and starts it before showing the window.
 */
using System;

using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server
{
	public static class Application
	{
		static void Main (string[] args)
		{
			if (!UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				string logDir = Environment.GetEnvironmentVariable ("IPHONE_SIMULATOR_LOG_ROOT");
				if (!String.IsNullOrEmpty (logDir) && System.IO.Directory.Exists (logDir)) {
					// The file is named after the bundle identifier and opened for appending, so
					// output from earlier runs is kept; AutoFlush makes each write reach the file
					// at once.
					var writer = new System.IO.StreamWriter (System.IO.Path.Combine (logDir, NSBundle.MainBundle.BundleIdentifier + ".log"), append: true);
					writer.AutoFlush = true;
					Console.SetOut (writer);
					Console.SetError (writer);
				}
			}
			
			// The delegate name must equal the Register name below, or UIKit cannot create the
			// delegate.
			UIApplication.Main (args, null, "AppDelegate");
		}
	}
	
	[Register ("AppDelegate")]
    public class AppDelegate : UIApplicationDelegate
    {
    	const string DEFAULT_PORT = "8085";
    	
		CommandListener listener;
		
		public override bool FinishedLaunching (UIApplication app, NSDictionary options)
		{
			var window = new UIWindow (UIScreen.MainScreen.Bounds);

			// UNIX_PORT takes precedence: any non-null value, even an empty one, selects the Unix
			// listener, and HTTP_PORT is read only when UNIX_PORT is unset.
			var port = Environment.GetEnvironmentVariable ("UNIX_PORT");
			if (port != null) {
				listener = new UnixCommandListener (port);
			} else {
				port = Environment.GetEnvironmentVariable ("HTTP_PORT") ?? DEFAULT_PORT;
				listener = new HttpCommandListener (port);
			}
			
			NativeExtensions.TryHideStatusClockView (UIApplication.SharedApplication);
			Catalog.SelectVersion (Version.Parse (UIDevice.CurrentDevice.SystemVersion));
			
			listener.Listen ();
			LoggingService.LogInfo ("Now listening on port " + port);
			
			window.MakeKeyAndVisible ();
			
			return true;
		}
	}
}
