using System;
using System.Drawing;

namespace MonoTouch.Design
{
	/// <summary>
	/// What the editing side hands to Match: fresh ids for new or copied objects, and the default
	/// sizes of the views whose height follows their content (bars with a prompt or scope bar).
	/// </summary>
	public interface IIdProvider
	{
		string CreateId ();

		SizeF GetDefaultSize (string name);
	}
}
