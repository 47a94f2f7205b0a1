/*
 * Controls the build server's launchd job by running launchctl load or unload on its plist, and
 * kills a running mtbserver process. KillAndDeactivateMtbServer unloads the job before killing the
 * process. Commands go through RunCommand, which strips Mono-related environment variables,
 * captures stdout and stderr together and waits for the process to exit before reporting its exit
 * code.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace mtbserverGui
{
	public static class LaunchdHelper
	{
		const string mtbserverJobId = "com.xamarin.mtvs.buildserver";

		public static void KillAndDeactivateMtbServer()
		{
			// Every exception is swallowed, and the unload result is ignored. If the unload
			// throws, the kill step is skipped.
			try {
				int exitCode;

				EnableDisableBuildServer(false, out exitCode);
				KillMtbServer();
			}
			catch {
			}
		}

		public static void KillMtbServer()
		{
			KillProcessByName ("mtbserver");
		}

		public static bool EnableDisableBuildServer (bool enable, out int exitCode)
		{
			var args = new ProcessArgumentBuilder ();
			// With unload, -w also marks the job disabled. With load, -F loads the job even when
			// it is marked disabled.
			if (!enable) {
				args.Add ("unload");
				args.Add ("-w");
			}
			else {
				args.Add ("load");
				args.Add ("-F");
			}
			args.AddQuoted (MtbserverJobPlist);

			// The captured output is discarded, and success is judged only by an exit code of 0.
			RunCommand (LaunchctlPath, args, out exitCode);

			return (exitCode == 0);
		}

		private static string RunCommand (string command, ProcessArgumentBuilder args, out int exitCode)
		{
			// A null or empty command is rejected before any process starts.
			if (string.IsNullOrEmpty (command))
				throw new ArgumentNullException ("command");

			var psi = new ProcessStartInfo (command) { UseShellExecute = false,
				CreateNoWindow = true 
			};
			
			if (args != null)
				psi.Arguments = args.ToString ();

			return RunCommand (psi, out exitCode);
		}

		/// <summary>
		/// Runs the process to completion and returns stdout and stderr interleaved in arrival
		/// order, or null when captureOutput is false. Mono-specific variables are stripped by default
		/// so a child tool does not inherit this app's runtime paths.
		/// </summary>
		private static string RunCommand (ProcessStartInfo psi, out int exitCode, bool cleanEnvironmentFirst = true, bool captureOutput = true)
		{
			StringBuilder output = null;
			ManualResetEvent stdout_completed = null;
			ManualResetEvent stderr_completed = null;

			if (captureOutput) {
				psi.RedirectStandardOutput = true;
				psi.RedirectStandardError = true;
				// Encoding.Default is applied only where the caller set no encoding.
				if (psi.StandardOutputEncoding == null)
					psi.StandardOutputEncoding = Encoding.Default;
				if (psi.StandardErrorEncoding == null)
					psi.StandardErrorEncoding = Encoding.Default;
				psi.UseShellExecute = false;
				output = new StringBuilder ();
				stdout_completed = new ManualResetEvent (false);
				stderr_completed = new ManualResetEvent (false);
			}

			if (cleanEnvironmentFirst) {
				CleanEnvironment (psi.EnvironmentVariables);
				// Edits to the environment take effect only when the process starts without shell
				// execute.
				psi.UseShellExecute = false;
			}

			var process = new Process { StartInfo = psi };
			process.Start ();

			try {
				if (captureOutput) {
					// Handlers are attached after Start but before the Begin...ReadLine calls, so
					// asynchronous reading begins with them in place.
					process.OutputDataReceived += (sender, e) => {
						// A null Data marks the end of the stream and signals completion instead
						// of appending.
						if (e.Data != null) {
							// The two handlers can run at the same time on different threads, so
							// appends to the shared builder are locked.
							lock (output) {
								output.AppendLine (e.Data);
							}
						} else {
							stdout_completed.Set ();
						}
					};

					process.ErrorDataReceived += (sender, e) => {
						if (e.Data != null) {
							lock (output) {
								output.AppendLine (e.Data);
							}
						} else {
							stderr_completed.Set ();
						}
					};
					process.BeginErrorReadLine ();
					process.BeginOutputReadLine ();
				}

				process.WaitForExit ();

				if (captureOutput) {
					// Wait for the output events to finish their work before returning to the caller,
					// so that they don't race with the caller once the process has exited.
					// Only appending to the stringbuilder is serialized, not all invocations of this method.
					stderr_completed.WaitOne (TimeSpan.FromSeconds (1));
					// Each wait is capped at one second, so a stream that never signals delays the
					// return by about two seconds at most.
					stdout_completed.WaitOne (TimeSpan.FromSeconds (1));
				}

				exitCode = process.ExitCode;
				if (output != null)
					return output.ToString ();
			} finally {
				// The events and the process are disposed even when waiting or reading throws.
				if (stderr_completed != null)
					stderr_completed.Dispose ();
				if (stdout_completed != null)
					stdout_completed.Dispose ();
				process.Dispose ();
			}

			// This is reached only when captureOutput is false.
			return null;
		}

		private static void CleanEnvironment (StringDictionary envvars)
		{
			// StringDictionary keys are case-insensitive, and removing a key that is absent does
			// nothing.
			envvars.Remove("MONO_PATH");
			envvars.Remove("MONO_GAC_PREFIX");
			envvars.Remove("MONOMAC_LOGDIR");
			envvars.Remove("PKG_CONFIG_PATH");
		}

		static bool KillProcessByName(string processName)
		{
			// Only the first matching process is killed before the loop breaks. The method returns
			// false if that kill throws, and true when nothing matches or the kill succeeds.
			var processes = Process.GetProcessesByName(processName);

			foreach (var process in processes)
			{
				try {
					process.Kill ();
				} catch (Exception) {
					return false;
				}
				break;
			}
			return true;
		}

		public const string LaunchctlPath = "/bin/launchctl";
		/// <summary>
		/// The job id followed by .plist under /Library/LaunchAgents.
		/// </summary>
		public const string MtbserverJobPlist = "/Library/LaunchAgents/" + mtbserverJobId + ".plist";
	}
}
