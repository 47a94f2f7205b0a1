/*
 * Formats an exception as a line with its type name, then its message, optionally followed on a
 * new line by its stack trace; a null logger or exception yields an empty string.
 */
using System;
using System.Text;
using Microsoft.Build.Framework;

namespace MonoTouch.Tools.Utilities
{
	public static class MiscExtensions
	{
		public static string FormatMessage (this ILoggingHelper logger, Exception e, bool showStackTrace, bool showDetail)
		{
			if (logger == null || e == null)
				return String.Empty;

			var sb = new StringBuilder ();

			sb.Append ("Exception type: ");
			sb.AppendLine (e.GetType ().ToString());

			sb.Append (e.Message); 
			if (showStackTrace) {
				sb.AppendLine ();
				sb.Append (e.StackTrace);
			}
			return sb.ToString ();
		}
	}
}
