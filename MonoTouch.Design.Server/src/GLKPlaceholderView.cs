/*
 * A GLKView that hosts a PlaceholderView filling its bounds after each layout, and forwards
 * ActualType and ActualObject to it. The child reports GLKView as its type and this view as its
 * object.
 */
using System;
using MonoTouch.Foundation;
using MonoTouch.GLKit;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	public class GLKPlaceholderView : GLKView, IPlaceholder
	{
		PlaceholderView placeholder;

		public Type ActualType {
			get { return placeholder.ActualType; }
		}

		public object ActualObject {
			get { return placeholder.ActualObject; }
		}

		public GLKPlaceholderView (string text, PlaceholderStyle style)
		{
			placeholder = new PlaceholderView (text, style, typeof (GLKView), this);
			AddSubview (placeholder);
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			placeholder.Frame = Bounds;
		}
	}
}
