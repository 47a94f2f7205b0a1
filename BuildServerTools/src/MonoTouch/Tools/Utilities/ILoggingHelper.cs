/*
 * Declares a logging contract with error, warning and message overloads that take format
 * arguments. The longer error and warning overloads add a subcategory, code, help keyword, file
 * and a line and column span, and exception overloads can add stack traces or detail.
 */
using System;
using Microsoft.Build.Framework;

namespace MonoTouch.Tools.Utilities {
	public interface ILoggingHelper {
		void LogError (string message, params object [] messageArgs);
		void LogError (string subcategory, string errorCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, params object [] messageArgs);
		void LogErrorFromException (Exception e);
		void LogErrorFromException (Exception e, bool showStackTrace);
		void LogErrorFromException (Exception e, bool showStackTrace, bool showDetail, string file);
		void LogMessage (string message, params object [] messageArgs);
		/// <summary>
		/// Importance uses MSBuild's MessageImportance levels; the overload without it leaves the
		/// level to the implementation.
		/// </summary>
		void LogMessage (MessageImportance importance, string message, params object [] messageArgs);
		void LogWarning (string message, params object [] messageArgs);
		void LogWarning (string subcategory, string warningCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, params object [] messageArgs);
		void LogWarningFromException (Exception e);
		void LogWarningFromException (Exception e, bool showStackTrace);
	}
}
