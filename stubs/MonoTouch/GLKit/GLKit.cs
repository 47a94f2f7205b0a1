// Stands in for the iOS toolkit: the OpenGL view and its controller, keeping their drawable settings (nothing is drawn with OpenGL).
using System;
using System.Drawing;
using MonoTouch.UIKit;

namespace MonoTouch.GLKit
{
	public enum GLKViewDrawableMultisample { None, Sample4x }
	public enum GLKViewDrawableStencilFormat { FormatNone, Format8 }

	public class GLKView : UIView
	{
		public GLKView () { }
		public GLKView (RectangleF frame) : base (frame) { }
		public GLKView (IntPtr handle) : base (handle) { }

		public GLKViewDrawableMultisample DrawableMultisample { get; set; }
		public GLKViewDrawableStencilFormat DrawableStencilFormat { get; set; }
	}

	public class GLKViewController : UIViewController
	{
		public GLKViewController () { }
		public GLKViewController (IntPtr handle) : base (handle) { }

		internal override void LoadView ()
		{
			View = new GLKView (UIScreen.MainScreen.Bounds) { AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
		}
	}
}
