using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

using MonoTouch.Foundation;
using MonoTouch.CoreGraphics;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server
{
	// NOTES:
	//
	// because the client and the server live in the same process, when registering images
	// for use with custom controls we need to ensure that the client cannot interfere with
	// server images through private API calls.
	//
	// this is currently accomplished by swizzling UIImage so that it points to our versions
	// (SwizzledImageLoader) which always check the design server images first (such as when
	// the custom widget calls something like UIImage.LoadFromFile(..)
	//
	public class ImageResourceManager
	{
		/// <summary>
		/// Manifest resources whose names start with this prefix are treated as images; the
		/// remainder of the name is an escaped resource path.
		/// </summary>
		const string ASM_RESOURCE_PREFIX = "__monotouch_content_";
		internal static readonly UIImage defaultPlaceholder = DrawPlaceholder (new SizeF (150, 150));

		private static ImageResourceManager current;
		
		/// <summary>
		/// Runs once, before the first use of the class, so the UIImage loaders are redirected
		/// before any custom control can load an image.
		/// </summary>
		static ImageResourceManager ()
		{
			// swizzle UIImage method implementations to use the server's images
			var img_class = new Class ("UIImage");
			
			img_class.SwizzleClassMethod (
					Selector.GetHandle ("imageNamed:"),
					SwizzledImageLoader);
			
			img_class.SwizzleClassMethod (
					Selector.GetHandle ("imageWithContentsOfFile:"),
					SwizzledImageLoader);

			img_class.SwizzleInstanceMethod (
					Selector.GetHandle ("initWithContentsOfFile:"),
					SwizzledImageLoader);
		}

		/// <summary>
		/// Stands in for imageNamed:, imageWithContentsOfFile: and initWithContentsOfFile:, so
		/// every one of them checks the registered images first.
		/// </summary>
		static IntPtr SwizzledImageLoader (IMP1 original,
										   IntPtr id,
										   IntPtr sel,
										   IntPtr name)
		{
			// The name argument arrives as a raw native handle and is turned back into a managed
			// object only to read its string value.
			var name_nsobj = Runtime.GetNSObject (name);
			// Uses whichever manager called SetCurrent most recently; if none has, current is null
			// and this throws.
			var img = current.GetImage (name_nsobj.ToString ());

			// if we do not have one preloaded, call the original method
			if (null == img)
				return original (id, sel, name);

			// otherwise return the handle of our synthetic UIImage; initWithContentsOfFile: takes over
			// its receiver and returns an owned object, so the receiver is released and the image retained
			if (sel == Selector.GetHandle ("initWithContentsOfFile:")) {
				Messaging.void_objc_msgSend (id, Selector.GetHandle ("release"));
				Messaging.void_objc_msgSend (img.Handle, Selector.GetHandle ("retain"));
			}
			return img.Handle;
		}
		
		/// <summary>
		/// Only one manager serves the redirected loaders at a time, so each load must set its own
		/// manager before parsing.
		/// </summary>
		public void SetCurrent ()
		{
			current = this;
		}

		Dictionary<string, UIImage> imageResources = new Dictionary<String, UIImage>();
		Dictionary<UIImage, string> reverseImageResources = new Dictionary<UIImage, String>();

		/// <summary>
		/// An image that is already registered is kept, so a placeholder never overwrites a real
		/// image.
		/// </summary>
		public void RegisterResource (string name, SizeF size)
		{
			if (!imageResources.ContainsKey (name))
				imageResources.Add (name, DrawPlaceholder (size));
		}

		public void RegisterAssembly (Assembly asm)
		{
			foreach (var res in asm.GetManifestResourceNames ()) {
				if (!res.StartsWith (ASM_RESOURCE_PREFIX))
					continue;

				var name = UnescapeMangledResource (res.Substring (ASM_RESOURCE_PREFIX.Length));

				using (var stream = asm.GetManifestResourceStream (res)) {
					// SetImage overwrites, so a later assembly with the same unescaped name
					// replaces the earlier image.
					SetImage (name, stream.ToImage ());
				}
			}
		}

		public UIImage GetImage (string name)
		{
			UIImage img;
			// A lookup by bare name also tries the name with ".png" appended, so "icon" finds
			// "icon.png".
			if (!imageResources.TryGetValue (name, out img))
				imageResources.TryGetValue (name + ".png", out img);

			return img;
		}

		public void SetImage (string name, UIImage value)
		{
			imageResources[name] = value;
			// The reverse map lets a UIImage be traced back to its resource name; if one image is
			// set under two names, the later name wins.
			reverseImageResources[value] = name;
		}

		public bool TryGetName (UIImage image, out string name)
		{
			return reverseImageResources.TryGetValue (image, out name);
		}

		/// <summary>
		/// "__" decodes to "_", "_f" to "/" and "_b" to "\", so "img_fa__b.png" becomes
		/// "img/a_b.png". Any other escape throws, and a lone trailing "_" runs off the end of the
		/// string.
		/// </summary>
		static string UnescapeMangledResource (string mangled)
		{
			var sb = new StringBuilder (mangled.Length);
			for (int i = 0; i < mangled.Length; i++) {
				char c = mangled[i];
				if (c == '_') {
					i++;
					char c2 = mangled[i];
					switch (c2) {
					case '_': sb.Append ('_'); break;
					case 'f': sb.Append ('/'); break;
					case 'b': sb.Append ('\\'); break;
					default: throw new Exception ("Unknown resource escape char '" + c2 + "'");
					}
				}
				else
					sb.Append (c);
			}
			return sb.ToString ();
		}

		public static UIImage DrawPlaceholder (SizeF size)
		{
			// The context is opaque at scale 1, so the image is exactly size points with no alpha
			// channel.
			UIGraphics.BeginImageContextWithOptions (size, true, 1);

			try {
				var ctx = UIGraphics.GetCurrentContext ();
				// Returning from inside the try still runs the finally block, so the context is
				// always ended.
				if (ctx == null)
					return null;

				PlaceholderView.DrawPlaceholderBackground (ctx, new RectangleF (PointF.Empty, size));

				// Mountains layer
				var clampedSize = size;
				// The drawing area is clamped to an aspect ratio of at most 2:1. For 300x100 the
				// width becomes 200 and xOffset is 50, which centres it horizontally.
				if (clampedSize.Height > 2*clampedSize.Width)
					clampedSize.Height = 2*clampedSize.Width;
				else if (clampedSize.Width > 2*clampedSize.Height)
					clampedSize.Width = 2*clampedSize.Height;

				var xOffset = Math.Abs (size.Width - clampedSize.Width) / 2;

				var mountain = new CGPath ();
				mountain.AddLines (new PointF[] {
					new PointF (2 + xOffset, clampedSize.Height - 2),
					new PointF (clampedSize.Width / 4 + xOffset, clampedSize.Height / 4),
					new PointF (2 * clampedSize.Width / 4 + xOffset, 3 * clampedSize.Height / 4),
					new PointF (3 * clampedSize.Width / 4 + xOffset, 2 * clampedSize.Height / 4),
					new PointF (clampedSize.Width - 4 + xOffset, clampedSize.Height - 2)
				});
				mountain.CloseSubpath ();

				var grad = new CGGradient (CGColorSpace.CreateDeviceRGB (), new CGColor[] {
					SharedStyles.ImageViewPlaceholderMountainGradientStart.ToCGColor(),
					SharedStyles.ImageViewPlaceholderMountainGradientEnd.ToCGColor()
				});

				// The clip only lasts until the gradient has been drawn; RestoreState removes it
				// so the stroke and the sun are not clipped.
				ctx.SaveState ();
				ctx.AddPath (mountain);
				ctx.Clip ();
				// Both extend flags fill the whole clipped mountain, including the parts past the
				// gradient end points.
				ctx.DrawLinearGradient (grad,
				                        new PointF (0, clampedSize.Height - 2),
				                        new PointF (0, clampedSize.Height / 4),
				                        CGGradientDrawingOptions.DrawsAfterEndLocation | CGGradientDrawingOptions.DrawsBeforeStartLocation);
				ctx.RestoreState ();

				ctx.AddPath (mountain);
				ctx.SetStrokeColor (SharedStyles.ImageViewPlaceholderMountainStroke.ToCGColor());
				ctx.SetLineWidth (.2f);
				ctx.StrokePath ();

				// The sun's diameter is 1/8 of the larger clamped side, placed at 6/8 of the
				// width.
				var edge = Math.Max (clampedSize.Width / 8, clampedSize.Height / 8);
				ctx.AddEllipseInRect (new RectangleF (6 * clampedSize.Width / 8 + xOffset, clampedSize.Height / 8, edge, edge));
				ctx.SetFillColor (SharedStyles.ImageViewPlaceholderSunColor.ToCGColor());
				ctx.FillPath ();

				return UIGraphics.GetImageFromCurrentImageContext ();
			} finally {
				UIGraphics.EndImageContext ();
			}
		}
	}
}
