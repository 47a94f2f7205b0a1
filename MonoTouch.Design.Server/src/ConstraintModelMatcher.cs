using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	/// <summary>
	/// Finds the model constraints that auto layout reported in conflict while a document was
	/// rendered. The toolkit writes its conflict reports to the standard error stream, naming each
	/// constraint as "&lt;NSLayoutConstraint:0x...&gt;"; the lines written from construction until
	/// ParseLogsIfNecessary are read, and the model constraints whose native constraint has one of
	/// those handles are marked.
	/// </summary>
	public class ConstraintModelMatcher
	{
		static readonly Regex ConstraintHandle = new Regex (@"NSLayoutConstraint:0x([0-9a-fA-F]+)");
		static readonly LogCapture Log = new LogCapture (Console.Error);

		readonly int start;
		HashSet<long> conflicts;

		static ConstraintModelMatcher ()
		{
			Console.SetError (Log);
		}

		public ConstraintModelMatcher ()
		{
			start = Log.LineCount;
		}

		public void ParseLogsIfNecessary ()
		{
			if (conflicts != null)
				return;
			conflicts = new HashSet<long> ();
			foreach (var line in Log.LinesFrom (start))
				foreach (Match m in ConstraintHandle.Matches (line))
					conflicts.Add (Convert.ToInt64 (m.Groups [1].Value, 16));
		}

		public void MatchConflictsWithModel (ProxiedView view)
		{
			if (view == null || conflicts == null || conflicts.Count == 0)
				return;
			foreach (var constraint in view.Constraints) {
				var native = constraint.ProxiedObject as NSLayoutConstraint;
				if (native != null && conflicts.Contains (native.Handle.ToInt64 ()))
					constraint.IsInConflict = true;
			}
			foreach (var subview in view.Subviews)
				MatchConflictsWithModel (subview);
		}

		/// <summary>
		/// Passes everything through to the original error stream and keeps the lines that name a
		/// layout constraint.
		/// </summary>
		class LogCapture : TextWriter
		{
			readonly TextWriter inner;
			readonly StringBuilder line = new StringBuilder ();
			readonly List<string> lines = new List<string> ();

			public LogCapture (TextWriter inner)
			{
				this.inner = inner;
			}

			public override Encoding Encoding {
				get { return inner.Encoding; }
			}

			public int LineCount {
				get { lock (lines) return lines.Count; }
			}

			public string[] LinesFrom (int index)
			{
				lock (lines)
					return lines.Skip (index).ToArray ();
			}

			public override void Write (char value)
			{
				Write (value.ToString ());
			}

			public override void Write (char[] buffer, int index, int count)
			{
				Write (new string (buffer, index, count));
			}

			public override void Write (string value)
			{
				inner.Write (value);
				lock (lines) {
					foreach (var c in value ?? "") {
						if (c != '\n') {
							line.Append (c);
						} else {
							var text = line.ToString ();
							if (text.Contains ("NSLayoutConstraint:"))
								lines.Add (text);
							line.Clear ();
						}
					}
				}
			}

			public override void Flush ()
			{
				inner.Flush ();
			}
		}
	}
}
