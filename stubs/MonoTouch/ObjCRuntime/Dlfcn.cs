// Stands in for the iOS toolkit: symbol lookup in system libraries; the text-style constants are the toolkit's own names.
using System;
using MonoTouch.Foundation;

namespace MonoTouch.ObjCRuntime
{
	public static class Dlfcn
	{
		public static IntPtr dlopen (string path, int mode)
		{
			return Selector.GetHandle (path);
		}

		public static NSString GetStringConstant (IntPtr handle, string symbol)
		{
			return new NSString (symbol);
		}
	}
}
