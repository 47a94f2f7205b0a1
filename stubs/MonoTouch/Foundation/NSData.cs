// Stands in for the iOS toolkit: byte buffers, with an unmanaged copy for Bytes.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MonoTouch.Foundation
{
	public class NSData : NSObject
	{
		readonly byte[] data;
		IntPtr bytes;

		NSData (byte[] data)
		{
			this.data = data;
		}

		internal byte[] ToArray ()
		{
			return data;
		}

		public static NSData FromArray (byte[] buffer)
		{
			return new NSData ((byte[])buffer.Clone ());
		}

		public static NSData FromStream (Stream stream)
		{
			var ms = new MemoryStream ();
			stream.CopyTo (ms);
			return new NSData (ms.ToArray ());
		}

		public static NSData FromString (string s)
		{
			return new NSData (Encoding.UTF8.GetBytes (s));
		}

		public uint Length {
			get { return (uint)data.Length; }
		}

		public IntPtr Bytes {
			get {
				lock (data) {
					if (bytes == IntPtr.Zero) {
						bytes = Marshal.AllocHGlobal (Math.Max (1, data.Length));
						Marshal.Copy (data, 0, bytes, data.Length);
					}
					return bytes;
				}
			}
		}

		protected override void Dispose (bool disposing)
		{
			lock (data) {
				if (bytes != IntPtr.Zero)
					Marshal.FreeHGlobal (bytes);
				bytes = IntPtr.Zero;
			}
		}

		~NSData ()
		{
			Dispose (false);
		}
	}
}
