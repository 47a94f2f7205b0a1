// Stands in for the iOS toolkit: colours, colour spaces and gradients.
using System;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.CoreGraphics
{
	public enum CGColorSpaceModel
	{
		Unknown = -1,
		Monochrome,
		RGB,
		CMYK,
	}

	[Flags]
	public enum CGGradientDrawingOptions
	{
		DrawsBeforeStartLocation = 1,
		DrawsAfterEndLocation = 2,
	}

	public class CGColorSpace : INativeObject, IDisposable
	{
		CGColorSpace (CGColorSpaceModel model)
		{
			Model = model;
		}

		internal static readonly CGColorSpace DeviceGray = new CGColorSpace (CGColorSpaceModel.Monochrome);
		static readonly CGColorSpace rgb = new CGColorSpace (CGColorSpaceModel.RGB);
		static readonly CGColorSpace cmyk = new CGColorSpace (CGColorSpaceModel.CMYK);

		public static CGColorSpace CreateDeviceRGB ()
		{
			return rgb;
		}

		public static CGColorSpace CreateDeviceCMYK ()
		{
			return cmyk;
		}

		public CGColorSpaceModel Model { get; private set; }

		public IntPtr Handle {
			get { return IntPtr.Zero; }
		}

		public void Dispose ()
		{
		}
	}

	public class CGColor : INativeObject, IDisposable
	{
		internal readonly float[] Components;

		public CGColor (float red, float green, float blue) : this (red, green, blue, 1)
		{
		}

		public CGColor (float red, float green, float blue, float alpha)
		{
			ColorSpace = CGColorSpace.CreateDeviceRGB ();
			Components = new [] { red, green, blue, alpha };
		}

		public CGColor (CGColorSpace colorspace, float[] components)
		{
			ColorSpace = colorspace;
			Components = (float[])components.Clone ();
		}

		public CGColorSpace ColorSpace { get; private set; }

		// Red, green, blue and alpha, whatever the colour space.
		internal float[] ToRGBA ()
		{
			var c = Components;
			switch (ColorSpace.Model) {
			case CGColorSpaceModel.Monochrome:
				return new [] { c [0], c [0], c [0], c [1] };
			case CGColorSpaceModel.CMYK:
				return new [] { (1 - c [0]) * (1 - c [3]), (1 - c [1]) * (1 - c [3]), (1 - c [2]) * (1 - c [3]), c [4] };
			default:
				return new [] { c [0], c [1], c [2], c [3] };
			}
		}

		public IntPtr Handle {
			get { return IntPtr.Zero; }
		}

		public void Dispose ()
		{
		}
	}

	public class CGGradient : INativeObject, IDisposable
	{
		internal readonly CGColor[] Colors;

		public CGGradient (CGColorSpace colorspace, CGColor[] colors)
		{
			Colors = (CGColor[])colors.Clone ();
		}

		public IntPtr Handle {
			get { return IntPtr.Zero; }
		}

		public void Dispose ()
		{
		}
	}
}
