// Stands in for the iOS toolkit: the layer behind a view, rendering that view's hierarchy.
using System;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.CoreAnimation
{
	public class CALayer : NSObject
	{
		readonly UIView view;

		internal CALayer (UIView view)
		{
			this.view = view;
		}

		public CGColor BorderColor { get; set; }

		public float BorderWidth { get; set; }

		public void RenderInContext (CGContext ctx)
		{
			view.Render (ctx);
		}
	}
}
