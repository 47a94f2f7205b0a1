using System;
using System.IO;

namespace MonoTouch.Design.Types
{
	/// <summary>
	/// Wraps a stream whose reads may return fewer bytes than asked for, such as a socket, so that a read
	/// returns the full count unless the stream ends first.
	/// </summary>
	public class RobustifiedStream : Stream
	{
		readonly Stream stream;

		public RobustifiedStream (Stream stream)
		{
			this.stream = stream;
		}

		public override int Read (byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count) {
				int read = stream.Read (buffer, offset + total, count - total);
				if (read <= 0)
					break;
				total += read;
			}
			return total;
		}

		public override bool CanRead {
			get { return stream.CanRead; }
		}

		public override bool CanSeek {
			get { return stream.CanSeek; }
		}

		public override bool CanWrite {
			get { return stream.CanWrite; }
		}

		public override long Length {
			get { return stream.Length; }
		}

		public override long Position {
			get { return stream.Position; }
			set { stream.Position = value; }
		}

		public override void Flush ()
		{
			stream.Flush ();
		}

		public override long Seek (long offset, SeekOrigin origin)
		{
			return stream.Seek (offset, origin);
		}

		public override void SetLength (long value)
		{
			stream.SetLength (value);
		}

		public override void Write (byte[] buffer, int offset, int count)
		{
			stream.Write (buffer, offset, count);
		}
	}
}
