// Stands in for the iOS toolkit: views keep their frame, subviews, colours and constraints, resize by autoresizing and draw into the current context.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.CoreAnimation;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIView : UIResponder
	{
		public static readonly float NoIntrinsicMetric = -1;

		RectangleF frame;
		UIView superview;
		readonly List<UIView> subviews = new List<UIView> ();
		internal readonly List<NSLayoutConstraint> Constraints = new List<NSLayoutConstraint> ();
		readonly float[] compressionResistance = { 750, 750 }, hugging = { 250, 250 };
		bool opaque = true, needsLayout = true;
		CALayer layer;

		public UIView ()
		{
		}

		public UIView (RectangleF frame)
		{
			this.frame = frame;
		}

		public UIView (IntPtr handle) : base (handle)
		{
		}

		public RectangleF Frame {
			get { return frame; }
			set {
				var old = frame.Size;
				frame = value;
				if (old == value.Size)
					return;
				needsLayout = true;
				if (AutosizesSubviews)
					foreach (var view in subviews)
						view.Autoresize (old, value.Size);
			}
		}

		public RectangleF Bounds {
			get { return new RectangleF (PointF.Empty, frame.Size); }
		}

		// Shares the change of the superview's size among the flexible margins and size, in proportion to their lengths.
		void Autoresize (SizeF oldSize, SizeF newSize)
		{
			var mask = AutoresizingMask;
			if (mask == UIViewAutoresizing.None)
				return;
			float x = frame.X, y = frame.Y, w = frame.Width, h = frame.Height;
			Share (ref x, ref w, oldSize.Width, newSize.Width, mask, UIViewAutoresizing.FlexibleLeftMargin, UIViewAutoresizing.FlexibleWidth, UIViewAutoresizing.FlexibleRightMargin);
			Share (ref y, ref h, oldSize.Height, newSize.Height, mask, UIViewAutoresizing.FlexibleTopMargin, UIViewAutoresizing.FlexibleHeight, UIViewAutoresizing.FlexibleBottomMargin);
			Frame = new RectangleF (x, y, w, h);
		}

		static void Share (ref float pos, ref float size, float oldOuter, float newOuter, UIViewAutoresizing mask, UIViewAutoresizing lead, UIViewAutoresizing flexSize, UIViewAutoresizing trail)
		{
			var delta = newOuter - oldOuter;
			if (delta == 0)
				return;
			var parts = new [] { (mask & lead) != 0 ? pos : -1, (mask & flexSize) != 0 ? size : -1, (mask & trail) != 0 ? oldOuter - pos - size : -1 };
			float total = 0;
			int count = 0;
			foreach (var p in parts)
				if (p >= 0) {
					total += p;
					count++;
				}
			if (count == 0)
				return;
			Func<float, float> share = p => p < 0 ? 0 : total > 0 ? delta * p / total : delta / count;
			pos += share (parts [0]);
			size += share (parts [1]);
		}

		public UIView Superview {
			get { return superview; }
		}

		public UIView[] Subviews {
			get {
				lock (subviews)
					return subviews.ToArray ();
			}
		}

		public void AddSubview (UIView view)
		{
			// A null view or the view itself is dropped without error here, while UIKit raises an
			// exception when a view is added as its own subview.
			if (view == null || view == this)
				return;
			view.RemoveFromSuperview ();
			lock (subviews)
				subviews.Add (view);
			view.superview = this;
			needsLayout = true;
		}

		public void Add (UIView view)
		{
			AddSubview (view);
		}

		public void AddSubviews (params UIView[] views)
		{
			foreach (var view in views)
				AddSubview (view);
		}

		public void InsertSubviewBelow (UIView view, UIView siblingSubview)
		{
			view.RemoveFromSuperview ();
			lock (subviews) {
				var i = subviews.IndexOf (siblingSubview);
				subviews.Insert (i < 0 ? 0 : i, view);
			}
			view.superview = this;
			needsLayout = true;
		}

		public void RemoveFromSuperview ()
		{
			var parent = superview;
			if (parent == null)
				return;
			lock (parent.subviews)
				parent.subviews.Remove (this);
			superview = null;
			parent.needsLayout = true;
		}

		public bool Hidden { get; set; }

		float alpha = 1;
		public float Alpha {
			get { return alpha; }
			set { alpha = Math.Max (0, Math.Min (1, value)); }
		}

		public virtual bool Opaque {
			get { return opaque; }
			set { opaque = value; }
		}

		public UIColor BackgroundColor { get; set; }

		UIColor tintColor;
		public UIColor TintColor {
			// With no tint set anywhere up the chain this gives null, unlike UIKit, which falls
			// back to the system default tint; drawing code here then uses Look.Tint.
			get { return tintColor ?? (superview != null ? superview.TintColor : null); }
			set { tintColor = value; }
		}

		public bool ClipsToBounds { get; set; }

		bool autosizes = true;
		public bool AutosizesSubviews {
			get { return autosizes; }
			set { autosizes = value; }
		}

		public UIViewAutoresizing AutoresizingMask { get; set; }

		public UIViewContentMode ContentMode { get; set; }

		bool interaction = true;
		public bool UserInteractionEnabled {
			get { return interaction; }
			set { interaction = value; }
		}

		public bool MultipleTouchEnabled { get; set; }

		public int Tag { get; set; }

		bool translates = true;
		public bool TranslatesAutoresizingMaskIntoConstraints {
			get { return translates; }
			set { translates = value; }
		}

		public CALayer Layer {
			get {
				if (layer == null)
					layer = new CALayer (this);
				return layer;
			}
		}

		public virtual void LayoutSubviews ()
		{
		}

		public void SetNeedsLayout ()
		{
			needsLayout = true;
		}

		public void LayoutIfNeeded ()
		{
			if (needsLayout) {
				needsLayout = false;
				LayoutSubviews ();
			}
			foreach (var view in Subviews)
				view.LayoutIfNeeded ();
		}

		public virtual void Draw (RectangleF rect)
		{
		}

		public bool DrawViewHierarchy (RectangleF rect, bool afterScreenUpdates)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null || frame.Width <= 0 || frame.Height <= 0)
				return false;
			if (afterScreenUpdates)
				LayoutIfNeeded ();
			ctx.SaveState ();
			ctx.TranslateCTM (rect.X, rect.Y);
			ctx.ScaleCTM (rect.Width / frame.Width, rect.Height / frame.Height);
			Render (ctx);
			ctx.RestoreState ();
			return true;
		}

		// Draws this view and, on top, its subviews, each with its own origin; hidden views are skipped.
		internal void Render (CGContext ctx)
		{
			if (Hidden)
				return;
			ctx.SaveState ();
			ctx.SetAlpha (ctx.Alpha * alpha);
			var bounds = Bounds;
			if (ClipsToBounds)
				ctx.ClipToRect (bounds);
			if (BackgroundColor != null) {
				ctx.SetFillColor (BackgroundColor.CGColor);
				ctx.FillRect (bounds);
			}
			RenderContent (ctx);
			ctx.SaveState ();
			ctx.ClipToRect (bounds);
			Draw (bounds);
			ctx.RestoreState ();
			// Of the layer only its border width and colour are drawn, where UIKit also renders a
			// layer's corner radius, shadow and contents.
			if (layer != null && layer.BorderWidth > 0 && layer.BorderColor != null) {
				ctx.SetStrokeColor (layer.BorderColor);
				var w = layer.BorderWidth;
				ctx.StrokeRectWithWidth (new RectangleF (w / 2, w / 2, bounds.Width - w, bounds.Height - w), w);
			}
			foreach (var view in Subviews) {
				ctx.SaveState ();
				ctx.TranslateCTM (view.frame.X, view.frame.Y);
				view.Render (ctx);
				ctx.RestoreState ();
			}
			ctx.RestoreState ();
		}

		internal virtual void RenderContent (CGContext ctx)
		{
		}

		public virtual SizeF IntrinsicContentSize {
			get { return new SizeF (NoIntrinsicMetric, NoIntrinsicMetric); }
		}

		public UIView ViewForBaselineLayout {
			get { return this; }
		}

		// Constraints are kept; frames stay as set (no solver).
		public void AddConstraints (NSLayoutConstraint[] constraints)
		{
			Constraints.AddRange (constraints);
			needsLayout = true;
		}

		public float ContentCompressionResistancePriority (UILayoutConstraintAxis axis)
		{
			return compressionResistance [(int)axis];
		}

		public float ContentHuggingPriority (UILayoutConstraintAxis axis)
		{
			return hugging [(int)axis];
		}
	}
}
