using System.Text;

namespace mtbserverGui
{
	/// <summary>
	/// Builds the argument string of a process, arguments separated by spaces.
	/// </summary>
	public class ProcessArgumentBuilder
	{
		readonly StringBuilder builder = new StringBuilder ();

		public void Add (string argument)
		{
			if (builder.Length > 0)
				builder.Append (' ');
			builder.Append (argument);
		}

		/// <summary>
		/// Adds the argument in double quotes, escaping backslashes and quotes within it.
		/// </summary>
		public void AddQuoted (string argument)
		{
			Add ("\"" + argument.Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"");
		}

		public override string ToString ()
		{
			return builder.ToString ();
		}
	}
}
