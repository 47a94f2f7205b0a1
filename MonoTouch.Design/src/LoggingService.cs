using System;

namespace MonoTouch.Design
{
	/// <summary>
	/// Writes log lines to standard error. Text is formatted only when arguments are given, so
	/// preformatted text may hold braces.
	/// </summary>
	public static class LoggingService
	{
		public static void LogError (string format, params object[] args)
		{
			Log ("ERROR", format, args);
		}

		public static void LogError (string message, Exception exception)
		{
			Log ("ERROR", message + " " + exception);
		}

		public static void LogWarning (string format, params object[] args)
		{
			Log ("WARNING", format, args);
		}

		public static void LogInfo (string format, params object[] args)
		{
			Log ("INFO", format, args);
		}

		static void Log (string level, string format, params object[] args)
		{
			var text = args == null || args.Length == 0 ? format : string.Format (format, args);
			Console.Error.WriteLine ("[{0:u}] {1}: {2}", DateTime.UtcNow, level, text);
		}
	}
}
