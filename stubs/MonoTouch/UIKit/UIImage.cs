// Stands in for the iOS toolkit: RGBA images, PNG encoding and decoding, and loading through the swizzlable method table.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UIImage : NSObject
	{
		internal int Width, Height;
		internal byte[] Pixels = new byte [0];

		internal UIImage (int width, int height, byte[] pixels)
		{
			Width = width;
			Height = height;
			Pixels = pixels;
		}

		public UIImage (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithContentsOfFile:")]
		public UIImage (string filename)
		{
			using (var name = new NSString (filename)) {
				var result = Runtime.CallImp (new Class (GetType ()).Handle, "initWithContentsOfFile:", false, Handle, name.Handle);
				var other = Runtime.GetNSObject (result) as UIImage;
				if (other != null && other != this)
					CopyFrom (other);
			}
		}

		void CopyFrom (UIImage other)
		{
			Width = other.Width;
			Height = other.Height;
			Pixels = other.Pixels;
		}

		/// <summary>
		/// Width and height are pixel counts and no scale is kept, whereas UIKit's size is in
		/// points, the pixel size divided by the image's scale.
		/// </summary>
		internal SizeF Size {
			get { return new SizeF (Width, Height); }
		}

		[Export ("imageNamed:")]
		public static UIImage FromBundle (string name)
		{
			return Load ("imageNamed:", name);
		}

		[Export ("imageWithContentsOfFile:")]
		public static UIImage FromFile (string filename)
		{
			return Load ("imageWithContentsOfFile:", filename);
		}

		static UIImage Load (string selector, string arg)
		{
			var cls = new Class (typeof (UIImage)).Handle;
			using (var name = new NSString (arg))
				return Runtime.GetNSObject (Runtime.CallImp (cls, selector, true, cls, name.Handle)) as UIImage;
		}

		// The toolkit's own loaders: a name is looked up beside the program, with ".png" added when missing.
		internal static IntPtr ImageNamedImp (IntPtr self, IntPtr sel, IntPtr name)
		{
			// Unlike UIKit's imageNamed:, nothing is cached and no @2x or other scale variant is
			// tried, so each call reads and decodes the file again.
			var file = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, Runtime.GetNSObject (name).ToString ());
			return Runtime.ToHandle (LoadFile (file) ?? LoadFile (file + ".png"));
		}

		internal static IntPtr ImageWithContentsOfFileImp (IntPtr self, IntPtr sel, IntPtr path)
		{
			return Runtime.ToHandle (LoadFile (Runtime.GetNSObject (path).ToString ()));
		}

		internal static IntPtr InitWithContentsOfFileImp (IntPtr self, IntPtr sel, IntPtr path)
		{
			var loaded = LoadFile (Runtime.GetNSObject (path).ToString ());
			if (loaded == null)
				return IntPtr.Zero;
			var image = (UIImage)Runtime.GetNSObject (self);
			image.CopyFrom (loaded);
			return self;
		}

		static UIImage LoadFile (string path)
		{
			// Only PNG files are read here, where UIKit also reads formats such as JPEG, GIF and
			// TIFF, and a file in any other format gives null.
			return File.Exists (path) ? Png.Decode (File.ReadAllBytes (path)) : null;
		}

		public static UIImage LoadFromData (NSData data)
		{
			// Data in any format but PNG gives null here, unlike UIKit, which also decodes JPEG
			// and other formats.
			return data == null ? null : Png.Decode (data.ToArray ());
		}

		public NSData AsPNG ()
		{
			return NSData.FromArray (Png.Encode (Width, Height, Pixels));
		}
	}

	// PNG files: 8-bit RGBA written; any non-interlaced colour type and depth read.
	static class Png
	{
		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static readonly uint[] crcTable = new uint [256];

		static Png ()
		{
			for (uint n = 0; n < 256; n++) {
				var c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
				crcTable [n] = c;
			}
		}

		static uint Crc (byte[] data, int start, int length)
		{
			uint c = 0xffffffff;
			for (int i = start; i < start + length; i++)
				c = crcTable [(c ^ data [i]) & 0xff] ^ (c >> 8);
			return c ^ 0xffffffff;
		}

		static void WriteUInt (Stream s, uint v)
		{
			s.WriteByte ((byte)(v >> 24));
			s.WriteByte ((byte)(v >> 16));
			s.WriteByte ((byte)(v >> 8));
			s.WriteByte ((byte)v);
		}

		static uint ReadUInt (byte[] d, int i)
		{
			return (uint)(d [i] << 24 | d [i + 1] << 16 | d [i + 2] << 8 | d [i + 3]);
		}

		static void WriteChunk (Stream s, string type, byte[] data)
		{
			var chunk = new byte [4 + data.Length];
			for (int i = 0; i < 4; i++)
				chunk [i] = (byte)type [i];
			data.CopyTo (chunk, 4);
			WriteUInt (s, (uint)data.Length);
			s.Write (chunk, 0, chunk.Length);
			WriteUInt (s, Crc (chunk, 0, chunk.Length));
		}

		internal static byte[] Encode (int width, int height, byte[] rgba)
		{
			var raw = new byte [height * (width * 4 + 1)];
			for (int y = 0; y < height; y++)
				Buffer.BlockCopy (rgba, y * width * 4, raw, y * (width * 4 + 1) + 1, width * 4);
			var z = new MemoryStream ();
			z.WriteByte (0x78);
			z.WriteByte (0x9c);
			using (var deflate = new DeflateStream (z, CompressionMode.Compress, true))
				deflate.Write (raw, 0, raw.Length);
			uint a = 1, b = 0;
			foreach (var v in raw) {
				a = (a + v) % 65521;
				b = (b + a) % 65521;
			}
			WriteUInt (z, b << 16 | a);
			var header = new MemoryStream ();
			WriteUInt (header, (uint)width);
			WriteUInt (header, (uint)height);
			header.Write (new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			var png = new MemoryStream ();
			png.Write (signature, 0, signature.Length);
			WriteChunk (png, "IHDR", header.ToArray ());
			WriteChunk (png, "IDAT", z.ToArray ());
			WriteChunk (png, "IEND", new byte [0]);
			return png.ToArray ();
		}

		// Null for anything that is not a PNG this reader understands.
		internal static UIImage Decode (byte[] data)
		{
			try {
				return DecodeCore (data);
			} catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is InvalidDataException || e is IOException || e is OverflowException) {
				return null;
			}
		}

		static UIImage DecodeCore (byte[] data)
		{
			for (int i = 0; i < signature.Length; i++)
				if (data.Length < 8 || data [i] != signature [i])
					return null;
			int width = 0, height = 0, depth = 0, colorType = 0;
			byte[] palette = null, alpha = null;
			var idat = new MemoryStream ();
			for (int pos = 8; pos + 8 <= data.Length;) {
				var length = (int)ReadUInt (data, pos);
				var type = System.Text.Encoding.ASCII.GetString (data, pos + 4, 4);
				if (length < 0 || pos + 12 + length > data.Length || Crc (data, pos + 4, length + 4) != ReadUInt (data, pos + 8 + length))
					return null;
				var at = pos + 8;
				if (type == "IHDR") {
					width = (int)ReadUInt (data, at);
					height = (int)ReadUInt (data, at + 4);
					depth = data [at + 8];
					colorType = data [at + 9];
					if (data [at + 12] != 0)
						return null;
				} else if (type == "PLTE") {
					palette = new byte [length];
					Buffer.BlockCopy (data, at, palette, 0, length);
				} else if (type == "tRNS") {
					alpha = new byte [length];
					Buffer.BlockCopy (data, at, alpha, 0, length);
				} else if (type == "IDAT")
					idat.Write (data, at, length);
				else if (type == "IEND")
					break;
				pos += 12 + length;
			}
			int channels;
			switch (colorType) {
			case 0: channels = 1; break;
			case 2: channels = 3; break;
			case 3: channels = 1; break;
			case 4: channels = 2; break;
			case 6: channels = 4; break;
			default: return null;
			}
			if (width <= 0 || height <= 0 || (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16) || (colorType == 3 && palette == null) || idat.Length < 2)
				return null;
			var bitsPerPixel = channels * depth;
			var stride = (width * bitsPerPixel + 7) / 8;
			var bpp = Math.Max (1, bitsPerPixel / 8);
			var raw = new byte [height * stride];
			idat.Position = 2;
			using (var inflate = new DeflateStream (idat, CompressionMode.Decompress)) {
				var prev = new byte [stride];
				var row = new byte [stride];
				for (int y = 0; y < height; y++) {
					var filter = inflate.ReadByte ();
					for (int read = 0; read < stride;) {
						var n = inflate.Read (row, read, stride - read);
						if (n <= 0)
							return null;
						read += n;
					}
					for (int x = 0; x < stride; x++) {
						int left = x >= bpp ? row [x - bpp] : 0, up = prev [x], upLeft = x >= bpp ? prev [x - bpp] : 0;
						switch (filter) {
						case 0: break;
						case 1: row [x] += (byte)left; break;
						case 2: row [x] += (byte)up; break;
						case 3: row [x] += (byte)((left + up) / 2); break;
						case 4: row [x] += (byte)Paeth (left, up, upLeft); break;
						default: return null;
						}
					}
					Buffer.BlockCopy (row, 0, raw, y * stride, stride);
					var t = prev;
					prev = row;
					row = t;
				}
			}
			var pixels = new byte [width * height * 4];
			var max = (1 << Math.Min (depth, 8)) - 1;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					var s = new int [channels];
					for (int c = 0; c < channels; c++) {
						var bit = (x * channels + c) * depth;
						var v = depth == 16 ? raw [y * stride + bit / 8] : depth == 8 ? raw [y * stride + bit / 8] : (raw [y * stride + bit / 8] >> (8 - depth - bit % 8)) & max;
						s [c] = colorType == 3 ? v : v * 255 / max;
					}
					var o = (y * width + x) * 4;
					if (colorType == 3) {
						pixels [o] = palette [s [0] * 3];
						pixels [o + 1] = palette [s [0] * 3 + 1];
						pixels [o + 2] = palette [s [0] * 3 + 2];
						pixels [o + 3] = alpha != null && s [0] < alpha.Length ? alpha [s [0]] : (byte)255;
					} else {
						var gray = channels < 3;
						pixels [o] = (byte)s [0];
						pixels [o + 1] = (byte)s [gray ? 0 : 1];
						pixels [o + 2] = (byte)s [gray ? 0 : 2];
						pixels [o + 3] = channels == 2 || channels == 4 ? (byte)s [channels - 1] : (byte)255;
					}
				}
			return new UIImage (width, height, pixels);
		}

		static int Paeth (int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs (p - a), pb = Math.Abs (p - b), pc = Math.Abs (p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
	}
}
