/*
 * Exercises the Mac build-server app and its helpers against the real machine. The app's entry
 * point runs on a pool task while the test polls for its first window, and a window controller
 * swaps the pairing view in and out. Activation logs go through the static
 * AppDelegate.LoggingHelper, the launchd job plist is loaded and unloaded with launchctl, and the
 * mtouch version file is read. Each test that changes Config.IsMac,
 * Utils.TemporaryServerSpecificPath or AppDelegate.LoggingHelper restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MonoMac.AppKit;
using MonoTouch.Tools.Utilities;
using Mtb.Server;
using mtbserverGui;
using Xunit;

// The tests share static state (Config.IsMac, the pairing file, the application's windows) and fixed paths.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tools.Tests
{
	public class MacAppTests
	{
		[Fact]
		public async Task StartShowsPairingViewAndLogsTheStoreFailure ()
		{
			// Delete the old log so the Contains check below only sees output from this start.
			var log = Path.Combine (Settings.XamarinBaseLogDir, Settings.BuildServerLogFileNameBase + ".log");
			if (File.Exists (log))
				File.Delete (log);
			// With no pairing data the app starts unpaired, so it opens the pairing view checked
			// below.
			Utils.RemovePairingData ();

			// Invoke runs Main synchronously on the pool thread, so the task stays incomplete
			// while the app keeps running. Completion before the window appears means the app
			// exited early.
			var run = Task.Run (() => typeof (AppDelegate).Assembly.EntryPoint.Invoke (null, new object [] { new string [0] }));
			NSWindow window = null;
			// Polls at most 200 × 50 ms = 10 s, stopping at the first window or as soon as the
			// entry point returns.
			for (int i = 0; i < 200 && window == null && !run.IsCompleted; i++) {
				Thread.Sleep (50);
				window = NSApplication.SharedApplication.Windows.FirstOrDefault ();
			}

			// If the task faulted, the message carries its exception.
			Assert.False (run.IsCompleted, run.Exception?.ToString ());
			var view = Assert.IsType<PairView> (window.ContentView);
			Assert.True (view.Subviews.OfType<NSTextField> ().Single ().StringValue.Length >= 6);
			Assert.Contains ("Error: Could not store the pairing data", File.ReadAllText (log));
			window.Close ();
			// Closing the window must end the app: WhenAny returns run only if it completes within
			// 5 s.
			Assert.Same (run, await Task.WhenAny (run, Task.Delay (5000)));
		}

		[Fact]
		public void PairingViewShowsStoredPinCopiesAndDismisses ()
		{
			// PairingDataIsStoredReadAndRemoved shows that storing a secret throws
			// NotSupportedException unless IsMac is set.
			Config.IsMac = true;
			Utils.TemporaryServerSpecificPath = Path.GetTempFileName ();
			try {
				var controller = new MainWindowController ();
				var mainContent = controller.Window.ContentView;
				// mainContent was saved first so the Dismiss click can be checked to restore it.
				controller.SwapInterface (true);

				var view = Assert.IsType<PairView> (controller.Window.ContentView);
				var pin = view.Subviews.OfType<NSTextField> ().Single ();
				Assert.Same (pin, controller.Window.FirstResponder);
				int errorCode;
				// The secret derived from the displayed pin must equal the stored one, so the view
				// shows the pin that was stored.
				Assert.Equal (Utils.GenerateSharedSecret (pin.StringValue, out errorCode), Utils.GetSharedSecret ());

				var buttons = view.Subviews.OfType<NSButton> ();
				buttons.Single (b => b.Title == "Copy").PerformClick (null);
				Assert.Equal (pin.StringValue, NSPasteboard.GeneralPasteboard.GetStringForType ("NSStringPboardType"));
				buttons.Single (b => b.Title == "Dismiss").PerformClick (null);
				Assert.Same (mainContent, controller.Window.ContentView);
				// A null pin yields an empty text field.
				Assert.Equal (string.Empty, new PairViewController ((string) null).View.Subviews.OfType<NSTextField> ().Single ().StringValue);
			} finally {
				Config.IsMac = false;
				Utils.DeleteTemporaryPairingData ();
			}
		}

		[Fact]
		public void ActivationLoggerWritesThroughTheAppLog ()
		{
			var path = Path.GetTempFileName ();
			var saved = AppDelegate.LoggingHelper;
			// The logger under test writes through the static helper, so this redirects its output
			// to a temp file.
			AppDelegate.LoggingHelper = new FileLoggingHelper (path);
			try {
				var logger = new ActivationCustomLogger ();
				logger.LogError ("f", "bad key", new InvalidOperationException ("boom"));
				logger.LogWarning ("f", "late");
				var text = File.ReadAllText (path);
				Assert.Contains ("Error: Activation error: bad key", text);
				// The exception is written as a type line, followed by its message on the next
				// line.
				Assert.Contains ("Exception type: System.InvalidOperationException" + Environment.NewLine + "boom", text);
				Assert.Contains ("Warning: Activation error: late", text);
			} finally {
				AppDelegate.LoggingHelper = saved;
				File.Delete (path);
			}
		}

		/// <summary>
		/// A real fixed path, so the launchd tests create and delete the actual job file.
		/// </summary>
		const string Plist = LaunchdHelper.MtbserverJobPlist;

		/// <summary>
		/// The tests read this file under HOME as the record of job paths launchctl currently has
		/// loaded.
		/// </summary>
		static string LoadedJobs ()
		{
			return File.ReadAllText (Path.Combine (Environment.GetEnvironmentVariable ("HOME"), ".launchctl-loaded"));
		}

		[Fact]
		public void LaunchdLoadsTheJobThenUnloadsItAndKillsTheServer ()
		{
			Directory.CreateDirectory (Path.GetDirectoryName (Plist));
			File.WriteAllText (Plist, "<plist/>");
			var fake = Path.Combine (Path.GetTempPath (), "mtbserver");
			// A copy of sleep named mtbserver running for 60 s gives KillAndDeactivateMtbServer a
			// live process to end.
			File.Copy ("/bin/sleep", fake, true);
			var server = Process.Start (fake, "60");
			try {
				int exitCode;
				Assert.True (LaunchdHelper.EnableDisableBuildServer (true, out exitCode));
				Assert.Contains (Plist, LoadedJobs ());

				LaunchdHelper.KillAndDeactivateMtbServer ();
				Assert.DoesNotContain (Plist, LoadedJobs ());
				// The server process must exit within 5 s of the kill.
				Assert.True (server.WaitForExit (5000));

				// Unloaded with -w, the job is disabled: a plain load is refused, load -F still loads it.
				var plain = Process.Start (LaunchdHelper.LaunchctlPath, "load \"" + Plist + "\"");
				plain.WaitForExit ();
				Assert.NotEqual (0, plain.ExitCode);
				Assert.True (LaunchdHelper.EnableDisableBuildServer (true, out exitCode));
				Assert.Contains (Plist, LoadedJobs ());
			} finally {
				File.Delete (Plist);
				if (!server.HasExited)
					server.Kill ();
				// Wait either way so the copied binary is no longer running when it is deleted.
				server.WaitForExit ();
				File.Delete (fake);
			}
		}

		[Fact]
		public void LaunchdFailsWhenThePlistIsMissing ()
		{
			if (File.Exists (Plist))
				File.Delete (Plist);
			int exitCode;
			// With no plist the call reports failure and a nonzero exit code.
			Assert.False (LaunchdHelper.EnableDisableBuildServer (true, out exitCode));
			Assert.NotEqual (0, exitCode);
		}

		[Fact]
		public void MtouchVersionIsReadAndAnUnparsableFileGivesFalse ()
		{
			// Reads the real version file. The test overwrites it and restores the original text
			// in finally.
			const string path = "/Developer/MonoTouch/Version";
			var text = File.ReadAllText (path);
			Version version;
			Assert.True (MtouchHelper.TryGetMtouchVersion (out version));
			Assert.Equal (Version.Parse (text), version);
			try {
				File.WriteAllText (path, "not a version");
				Assert.False (MtouchHelper.TryGetMtouchVersion (out version));
			} finally {
				File.WriteAllText (path, text);
			}
		}
	}
}
