// Stands in for the iOS toolkit: an object with a native handle.
using System;

namespace MonoTouch.ObjCRuntime
{
	public interface INativeObject
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage (AttributeTargets.All, AllowMultiple = false)]
	public class SinceAttribute : Attribute
	{
		public SinceAttribute (byte major, byte minor)
		{
			Major = major;
			Minor = minor;
		}

		public byte Major { get; private set; }
		public byte Minor { get; private set; }
	}
}
