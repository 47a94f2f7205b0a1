/*
 * Adapts ICustomLogger calls to the app-wide AppDelegate.LoggingHelper and prefixes every message
 * with "Activation error:", warnings, info and debug included. Every method ignores its file
 * argument. The error methods append the exception's formatted text on a new line, and info and
 * debug both become plain messages.
 */
using System;
using Xamarin.Components.Ide;
using System.Text;
using MonoTouch.Tools.Utilities;

namespace mtbserverGui
{
	public class ActivationCustomLogger : ICustomLogger
	{
		public ActivationCustomLogger ()
		{
		}

		StringBuilder CreateMessage (string message)
		{
			return new StringBuilder ("Activation error: ").Append (message);
		}

		/// <summary>
		/// When ex is null the result stays a single line holding only the prefixed message.
		/// </summary>
		StringBuilder CreateMessage (string message, Exception ex)
		{
			var sb = CreateMessage (message);

			if (ex != null) {
				sb.AppendLine ();
				sb.AppendLine (AppDelegate.LoggingHelper.FormatMessage (ex, true, true));
			}

			return sb;
		}

		public void LogError (string file, string message, Exception ex)
		{
			AppDelegate.LoggingHelper.LogError (CreateMessage (message, ex).ToString ());
		}

		/// <summary>
		/// This behaves the same as LogError: it only logs and shows nothing.
		/// </summary>
		public void LogAndShowException (string file, string message, Exception ex)
		{
			AppDelegate.LoggingHelper.LogError (CreateMessage (message, ex).ToString ());
		}

		public void LogWarning (string file, string messageFormat)
		{
			AppDelegate.LoggingHelper.LogWarning (CreateMessage (messageFormat).ToString ());
		}

		public void LogInfo (string file, string messageFormat)
		{
			AppDelegate.LoggingHelper.LogMessage (CreateMessage (messageFormat).ToString ());
		}

		public void LogDebug (string file, string messageFormat)
		{
			AppDelegate.LoggingHelper.LogMessage (CreateMessage (messageFormat).ToString ());
		}
	}
}
