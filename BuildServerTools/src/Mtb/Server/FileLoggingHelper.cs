/*
 * Appends timestamped lines to one log file as an ILoggingHelper. The path is either given
 * directly or built from the Settings log directory, an app name or default base name, and an
 * optional session GUID. The log methods shown add a prefix and pass their message to
 * WriteLogFile, which formats it, adds a timestamp and appends under a lock. Formatting and file
 * errors there are swallowed, so a failed write drops the line.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Text;
using Microsoft.Build.Framework;
using MonoTouch.Tools.Utilities;

namespace Mtb.Server
{
	public class FileLoggingHelper : ILoggingHelper
	{
		/// <summary>
		/// Serializes appends and use of the shared logSb buffer across threads.
		/// </summary>
		private readonly object writeLock = new object();
		/// <summary>
		/// False only when the log directory was missing and could not be created; WriteLogFile
		/// then drops every line.
		/// </summary>
		private readonly bool canWrite;
		private string logPath;
		public string OutputPath { get { return logPath; } }
		private StringBuilder logSb;

		public FileLoggingHelper (Guid sessionId) : this (null, sessionId) {}
		
		public FileLoggingHelper (string appName, Guid sessionId)
		{
			var logDir = Settings.XamarinBaseLogDir;
			if (!Directory.Exists (logDir)) {
				try {
					Directory.CreateDirectory (logDir);
					this.canWrite = true;
				} catch (System.Exception) {
					this.canWrite = false;
				}
			} else
				this.canWrite = true;

			var sb = new StringBuilder ();
			if (String.IsNullOrEmpty(appName))
				sb.Append (Settings.BuildServerLogFileNameBase);
			else
				sb.Append (appName);
			
			// Example: a null appName with a non-empty session gives "mtbservergui_<guid>.log",
			// and Guid.Empty gives "mtbservergui.log".
			if (sessionId != Guid.Empty) {
				sb.Append ('_');
				sb.Append (sessionId.ToString());
			}
			sb.Append (".log");
			this.logPath = Path.Combine (logDir, sb.ToString ());
		}
		
		public FileLoggingHelper (string logPath)
		{
			// No directory check is made for an explicit path; a failed append is swallowed for
			// each write.
			this.canWrite = true;
			this.logPath = logPath;
		}
		
		private void WriteLogFile (string format, params object[] args)
		{
			if (!this.canWrite || format == null)
				return;
			
			string logLine;
			// Without args the text is used verbatim, so braces in plain messages cannot break
			// String.Format; a malformed format with args drops the line.
			if (args == null || args.Length == 0)
				logLine = format;
			else {
				try {
					logLine = String.Format (format, args);
				} catch {
					return;
				}
			}
			
			lock (this.writeLock) {
				// The buffer is reused under the lock and cleared each call, so only the current
				// line is written.
				if (logSb == null)
					logSb = new StringBuilder ();
				else
					logSb.Clear ();
				
				try {
					// The prefix holds day, abbreviated month and year with 24-hour time in square
					// brackets.
					this.logSb.Append ("[" + DateTime.Now.ToString ("dd-MMM-yyyy HH:mm:ss") + "] ");
					this.logSb.Append (logLine);
					this.logSb.AppendLine ();
					File.AppendAllText (this.logPath, this.logSb.ToString ());
				} catch {
					// best effort
				}
			}
		}
		
		#region ILoggingHelper implementation

		public virtual void LogError (string message, params object[] messageArgs)
		{	
			WriteLogFile ("Error: " + message, messageArgs);
		}
		
		public virtual void LogError (string subcategory, string errorCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, params object[] messageArgs)
		{
			throw new NotImplementedException ();
		}
		
		public virtual void LogErrorFromException (Exception e)
		{
			LogErrorFromException (e, true);
		}
		
		public virtual void LogErrorFromException (Exception e, bool showStackTrace)
		{
			LogErrorFromException (e, showStackTrace, true, string.Empty);
		}
		
		public virtual void LogErrorFromException (Exception e, bool showStackTrace, bool showDetail, string file)
		{
			if (e == null)
				throw new ArgumentNullException ("e");
			var message = this.FormatMessage (e, showStackTrace, showDetail);
			WriteLogFile ("Exception: " + message);
		}
		
		public virtual void LogMessage (string message, params object[] messageArgs)
		{	
			WriteLogFile (message, messageArgs);
		}
		
		public virtual void LogMessage (MessageImportance importance, string message, params object[] messageArgs)
		{
			// The enum name becomes the prefix, e.g. "High: ".
			WriteLogFile (importance + ": " + message, messageArgs);
		}
		
		public virtual void LogWarning (string message, params object[] messageArgs)
		{	
			WriteLogFile ("Warning: " + message, messageArgs);
		}
		
		public virtual void LogWarning (string subcategory, string warningCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, params object[] messageArgs)
		{
			throw new NotImplementedException ();
		}
		
		public virtual void LogWarningFromException (Exception e)
		{
			LogWarningFromException (e, true);
		}
		
		public virtual void LogWarningFromException (Exception e, bool showStackTrace)
		{
			// Routed through LogWarning with no args, so the formatted text is written verbatim.
			LogWarning (this.FormatMessage (e, showStackTrace, true));
		}
		
		#endregion
	}
}
