// Stands in for the iOS toolkit: a per-thread stack of bitmap image contexts.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.CoreGraphics;

namespace MonoTouch.UIKit
{
	public static class UIGraphics
	{
		[ThreadStatic]
		static Stack<CGContext> contexts;

		static Stack<CGContext> Contexts {
			get { return contexts ?? (contexts = new Stack<CGContext> ()); }
		}

		// An empty size makes no context.
		public static void BeginImageContextWithOptions (SizeF size, bool opaque, float scale)
		{
			// A scale of zero or less means 1 here, whereas UIKit takes zero to mean the main
			// screen's scale.
			if (scale <= 0)
				scale = 1;
			var w = (int)Math.Ceiling (size.Width * scale);
			var h = (int)Math.Ceiling (size.Height * scale);
			if (w <= 0 || h <= 0)
				return;
			var ctx = new CGContext (w, h, opaque);
			ctx.ScaleCTM (scale, scale);
			Contexts.Push (ctx);
		}

		public static CGContext GetCurrentContext ()
		{
			return Contexts.Count == 0 ? null : Contexts.Peek ();
		}

		public static UIImage GetImageFromCurrentImageContext ()
		{
			var ctx = GetCurrentContext ();
			return ctx == null ? null : new UIImage (ctx.Width, ctx.Height, (byte[])ctx.Pixels.Clone ());
		}

		public static void EndImageContext ()
		{
			if (Contexts.Count > 0)
				Contexts.Pop ();
		}
	}
}
