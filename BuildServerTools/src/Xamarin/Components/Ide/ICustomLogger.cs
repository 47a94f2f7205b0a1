/*
 * Declares file-tagged logging at error, warning, info and debug levels; both error methods also
 * take an exception.
 */
using System;

namespace Xamarin.Components.Ide
{
	public interface ICustomLogger
	{
		void LogError (string file, string message, Exception ex);
		void LogAndShowException (string file, string message, Exception ex);
		void LogWarning (string file, string messageFormat);
		void LogInfo (string file, string messageFormat);
		void LogDebug (string file, string messageFormat);
	}
}
