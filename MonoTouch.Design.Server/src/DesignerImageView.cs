/*
 * A UIImageView that keeps the caller's image apart from what it shows, and shows a generated
 * placeholder drawing sized to its bounds when it has neither an image nor animation images.
 * Setting Image or AnimationImages re-runs the same check, and so does each layout pass, so the
 * placeholder follows size changes. The Image getter returns only the caller's image, never the
 * placeholder.
 */
using System;
using MonoTouch.Design.Server;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	public class DesignerImageView : UIImageView, IPlaceholder
	{
		static DesignerImageView ()
		{
			NativeExtensions.RemoveOverride (typeof (DesignerImageView), new Selector ("image"));
		}

		public Type ActualType {
			get { return typeof (UIImageView); }
		}

		public object ActualObject {
			get { return this; }
		}

		/// <summary>
		/// Holds the caller's image, while base.Image may hold the placeholder drawing instead.
		/// </summary>
		UIImage userImage;
		public override UIImage Image {
			get { return userImage; }
			set {
				userImage = value;
				SetPlaceholderImageIfNecessary ();
			}
		}
		
		public override UIImage[] AnimationImages {
			get { return base.AnimationImages; }
			set {
				base.AnimationImages = value;
				SetPlaceholderImageIfNecessary ();
			}
		}

		public bool HasImage {
			get { return userImage != null || AnimationImages != null; }
		}

		public override System.Drawing.SizeF IntrinsicContentSize {
			get {
				// Without an image, it reports NoIntrinsicMetric on both axes so the placeholder
				// does not give the view a natural size.
				return HasImage ? base.IntrinsicContentSize : new System.Drawing.SizeF (NoIntrinsicMetric, NoIntrinsicMetric);
			}
		}

		public DesignerImageView ()
		{
		}

        public override void LayoutSubviews()
        {
            base.LayoutSubviews();
            SetPlaceholderImageIfNecessary();
        }
        
		void SetPlaceholderImageIfNecessary ()
		{
			if (HasImage) {
				base.Image = userImage;
			} else {
	            var bounds = Bounds;
	            // With empty bounds no placeholder is drawn, and base.Image keeps whatever it held
	            // before.
	            if (!bounds.IsEmpty)
	               base.Image = ImageResourceManager.DrawPlaceholder (bounds.Size);
			}
		}

	}
}
