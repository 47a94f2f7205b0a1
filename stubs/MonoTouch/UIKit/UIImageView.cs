// Stands in for the iOS toolkit: a view showing the image its own setter stored, read through the method table's "image".
using System;
using System.Drawing;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UIImageView : UIView
	{
		UIImage image;
		UIImage[] animationImages;

		public UIImageView ()
		{
		}

		public UIImageView (IntPtr handle) : base (handle)
		{
		}

		[Export ("image")]
		public virtual UIImage Image {
			get { return image; }
			set { image = value; }
		}

		/// <summary>
		/// The frames are only stored and nothing here shows them in turn, whereas UIKit cycles
		/// through them once animation starts.
		/// </summary>
		public virtual UIImage[] AnimationImages {
			get { return animationImages; }
			set { animationImages = value; }
		}

		internal static IntPtr StoredImageImp (IntPtr self, IntPtr sel)
		{
			return Runtime.ToHandle (((UIImageView)Runtime.GetNSObject (self)).image);
		}

		internal static IntPtr ImageImp (IntPtr self, IntPtr sel)
		{
			return Runtime.ToHandle (((UIImageView)Runtime.GetNSObject (self)).Image);
		}

		public override SizeF IntrinsicContentSize {
			get { return image == null ? base.IntrinsicContentSize : image.Size; }
		}

		internal override void RenderContent (CGContext ctx)
		{
			var shown = Runtime.GetNSObject (Runtime.CallImp (new Class (GetType ()).Handle, "image", false, Handle)) as UIImage;
			if (shown != null && shown.Width > 0 && shown.Height > 0)
				ctx.DrawPixels (Place (Bounds, shown.Size, ContentMode), shown.Width, shown.Height, shown.Pixels);
		}

		// The rectangle the content mode gives an image of that size within the bounds.
		static RectangleF Place (RectangleF b, SizeF size, UIViewContentMode mode)
		{
			switch (mode) {
			case UIViewContentMode.ScaleToFill:
			case UIViewContentMode.Redraw:
				return b;
			case UIViewContentMode.ScaleAspectFit:
			case UIViewContentMode.ScaleAspectFill:
				var fit = Math.Min (b.Width / size.Width, b.Height / size.Height);
				var scale = mode == UIViewContentMode.ScaleAspectFit ? fit : Math.Max (b.Width / size.Width, b.Height / size.Height);
				size = new SizeF (size.Width * scale, size.Height * scale);
				mode = UIViewContentMode.Center;
				break;
			}
			var name = mode.ToString ();
			var x = name.Contains ("Left") ? 0 : name.Contains ("Right") ? b.Width - size.Width : (b.Width - size.Width) / 2;
			var y = name.StartsWith ("Top") ? 0 : name.StartsWith ("Bottom") ? b.Height - size.Height : (b.Height - size.Height) / 2;
			return new RectangleF (x, y, size.Width, size.Height);
		}
	}
}
