// Stands in for the iOS toolkit: selectors, interned by name.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MonoTouch.ObjCRuntime
{
	public class Selector
	{
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public IntPtr Handle { get; private set; }
		public string Name { get; private set; }

		public static IntPtr GetHandle (string name)
		{
			lock (handles) {
				IntPtr h;
				if (!handles.TryGetValue (name, out h)) {
					// Handles are unmanaged copies of names and are never freed; any other handle
					// has no name.
					h = Marshal.StringToHGlobalAnsi (name);
					handles [name] = h;
					names [h] = name;
				}
				return h;
			}
		}

		internal static string GetName (IntPtr handle)
		{
			lock (handles) {
				string name;
				names.TryGetValue (handle, out name);
				return name;
			}
		}
	}
}
