using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace MonoTouch.Design.Types
{
	/// <summary>
	/// A kind of interface document. TryConvert has the document tool upgrade a document of this kind to the
	/// tool's current format: the tool is run as "tool --upgrade INPUT --write OUTPUT", with both files named
	/// with the kind's extension, and what it writes is the result.
	/// </summary>
	public abstract class FileFormat
	{
		protected abstract string Extension { get; }

		public static FileFormat GetFormat (XElement root)
		{
			if (root.AttributeOrDefault ("type") == "com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB")
				return new StoryboardFormat ();
			return new XibFormat ();
		}

		/// <summary>
		/// Returns the converted document, or null when the tool fails or writes nothing.
		/// </summary>
		public string TryConvert (string toolPath, string xml)
		{
			var dir = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			Directory.CreateDirectory (dir);
			try {
				var input = Path.Combine (dir, "input" + Extension);
				var output = Path.Combine (dir, "output" + Extension);
				File.WriteAllText (input, xml);
				var info = new ProcessStartInfo (toolPath, string.Format ("--upgrade \"{0}\" --write \"{1}\"", input, output)) {
					UseShellExecute = false,
					RedirectStandardError = true,
				};
				using (var process = Process.Start (info)) {
					var errors = process.StandardError.ReadToEnd ();
					process.WaitForExit ();
					if (process.ExitCode != 0 || !File.Exists (output)) {
						LoggingService.LogError ("{0} failed with exit code {1}: {2}", toolPath, process.ExitCode, errors);
						return null;
					}
				}
				return File.ReadAllText (output);
			} finally {
				Directory.Delete (dir, true);
			}
		}
	}

	public class StoryboardFormat : FileFormat
	{
		protected override string Extension {
			get { return ".storyboard"; }
		}
	}

	public class XibFormat : FileFormat
	{
		protected override string Extension {
			get { return ".xib"; }
		}
	}
}
