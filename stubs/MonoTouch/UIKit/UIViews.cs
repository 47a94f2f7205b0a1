// Stands in for the iOS toolkit: the label, scroll, text, indicator, search, picker and web views, keeping their state and drawing plainly.
using System;
using System.Drawing;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UILabel : UIView
	{
		UIFont font;

		public UILabel ()
		{
			Init ();
		}

		public UILabel (IntPtr handle) : base (handle)
		{
			Init ();
		}

		void Init ()
		{
			Lines = 1;
			ShadowOffset = new SizeF (0, -1);
		}

		public string Text { get; set; }

		NSAttributedString attributedText;
		// Setting the attributed text sets the text, which is drawn plainly.
		public NSAttributedString AttributedText {
			get { return attributedText; }
			set { attributedText = value; Text = value == null ? null : value.ToString (); }
		}

		public UIFont Font {
			get { return font ?? (font = UIFont.SystemFontOfSize (UIFont.LabelFontSize)); }
			set { font = value; }
		}

		UIColor textColor;
		public UIColor TextColor {
			get { return textColor ?? UIColor.Black; }
			set { textColor = value; }
		}

		public UIColor HighlightedTextColor { get; set; }
		public SizeF ShadowOffset { get; set; }
		public UITextAlignment TextAlignment { get; set; }
		public bool AdjustsFontSizeToFitWidth { get; set; }
		public int Lines { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return Look.Measure (Text, Font); }
		}

		public override void Draw (RectangleF rect)
		{
			// Only text, font, colour, bounds and alignment reach the drawing; Lines, the shadow,
			// the highlighted colour and AdjustsFontSizeToFitWidth are kept but ignored, unlike
			// UIKit.
			Look.Text (Text, Font, TextColor, Bounds, TextAlignment);
		}
	}

	public class UIScrollView : UIView
	{
		// From iOS 7 the scroll indicators that show are subviews.
		UIView hIndicator, vIndicator;

		public UIScrollView ()
		{
			Init ();
		}

		public UIScrollView (RectangleF frame) : base (frame)
		{
			Init ();
		}

		public UIScrollView (IntPtr handle) : base (handle)
		{
			Init ();
		}

		void Init ()
		{
			ShowsHorizontalScrollIndicator = ShowsVerticalScrollIndicator = true;
		}

		UIView Indicator (UIView indicator, bool show)
		{
			if (show && indicator == null && UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				indicator = new UIImageView { Alpha = 0 };
				AddSubview (indicator);
			} else if (!show && indicator != null) {
				indicator.RemoveFromSuperview ();
				indicator = null;
			}
			return indicator;
		}

		bool showsH, showsV;
		public bool ShowsHorizontalScrollIndicator {
			get { return showsH; }
			set { showsH = value; hIndicator = Indicator (hIndicator, value); }
		}

		public bool ShowsVerticalScrollIndicator {
			get { return showsV; }
			set { showsV = value; vIndicator = Indicator (vIndicator, value); }
		}

		public PointF ContentOffset { get; set; }
		public SizeF ContentSize { get; set; }
		public UIEdgeInsets ContentInset { get; set; }

		// The content, and the subviews, show shifted by the offset.
		internal override void RenderContent (CGContext ctx)
		{
			base.RenderContent (ctx);
			ctx.TranslateCTM (-ContentOffset.X, -ContentOffset.Y);
		}
	}

	public class UITextView : UIScrollView
	{
		public UITextView ()
		{
		}

		public UITextView (IntPtr handle) : base (handle)
		{
		}

		public string Text { get; set; }
		public UIFont Font { get; set; }
		public UIColor TextColor { get; set; }
		public UITextAlignment TextAlignment { get; set; }
		public UIDataDetectorType DataDetectorTypes { get; set; }

		// Each line of the text from the top, 8 points in.
		public override void Draw (RectangleF rect)
		{
			if (string.IsNullOrEmpty (Text))
				return;
			var font = Font ?? UIFont.SystemFontOfSize (UIFont.SystemFontSize);
			float y = 8;
			// Lines break only at newlines and are not wrapped to the view's width, unlike UIKit's
			// text view.
			foreach (var line in Text.Split ('\n')) {
				var h = Math.Max (Look.Measure (line, font).Height, font.PointSize * 1.2f);
				Look.Text (line, font, TextColor ?? UIColor.Black, new RectangleF (8, y, Bounds.Width - 16, h), TextAlignment);
				y += h;
			}
		}
	}

	public class UIActivityIndicatorView : UIView
	{
		UIActivityIndicatorViewStyle style;
		bool hides = true;

		public UIActivityIndicatorView ()
		{
			Init ();
		}

		public UIActivityIndicatorView (IntPtr handle) : base (handle)
		{
			Init ();
		}

		// A stopped indicator that hides when stopped starts hidden.
		void Init ()
		{
			Frame = new RectangleF (PointF.Empty, IntrinsicContentSize);
			Hidden = true;
		}

		public UIActivityIndicatorViewStyle ActivityIndicatorViewStyle {
			get { return style; }
			set { style = value; }
		}

		public bool IsAnimating { get; private set; }

		public bool HidesWhenStopped {
			get { return hides; }
			set { hides = value; if (!IsAnimating) Hidden = value; }
		}

		public void StartAnimating ()
		{
			IsAnimating = true;
			Hidden = false;
		}

		public void StopAnimating ()
		{
			IsAnimating = false;
			if (hides)
				Hidden = true;
		}

		public override SizeF IntrinsicContentSize {
			get { return style == UIActivityIndicatorViewStyle.WhiteLarge ? new SizeF (37, 37) : new SizeF (20, 20); }
		}

		// Twelve spokes around the centre.
		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			var color = style == UIActivityIndicatorViewStyle.Gray ? UIColor.DarkGray : UIColor.White;
			float cx = b.Width / 2, cy = b.Height / 2, r = Math.Min (cx, cy), dot = Math.Max (2, r / 4);
			for (int i = 0; i < 12; i++) {
				var a = i * Math.PI / 6;
				var x = cx + (float)Math.Cos (a) * (r - dot);
				var y = cy + (float)Math.Sin (a) * (r - dot);
				Look.Fill (new RectangleF (x - dot / 2, y - dot / 2, dot, dot), color);
			}
		}
	}

	public class UIProgressView : UIView
	{
		public UIProgressView ()
		{
		}

		public UIProgressView (IntPtr handle) : base (handle)
		{
		}

		public UIProgressViewStyle Style { get; set; }
		public float Progress { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (NoIntrinsicMetric, UIDevice.CurrentDevice.CheckSystemVersion (7, 0) ? 2 : Style == UIProgressViewStyle.Bar ? 11 : 9); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			Look.Fill (b, Look.Track);
			Look.Fill (new RectangleF (b.X, b.Y, b.Width * Math.Max (0, Math.Min (1, Progress)), b.Height), TintColor ?? Look.Tint);
		}
	}

	public class UISearchBar : UIView
	{
		public UISearchBar ()
		{
			Frame = new RectangleF (0, 0, 320, 44);
		}

		public UISearchBar (IntPtr handle) : base (handle)
		{
		}

		public string Text { get; set; }
		public string Placeholder { get; set; }
		public string[] ScopeButtonTitles { get; set; }
		public bool ShowsScopeBar { get; set; }
		public bool ShowsCancelButton { get; set; }
		public UIBarStyle BarStyle { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (NoIntrinsicMetric, ShowsScopeBar && ScopeButtonTitles != null && ScopeButtonTitles.Length > 0 ? 88 : 44); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			Look.Fill (b, BarStyle == UIBarStyle.Default ? UIColor.FromWhiteAlpha (0.79f, 1) : UIColor.Black);
			var field = new RectangleF (8, 8, b.Width - 16 - (ShowsCancelButton ? 60 : 0), 28);
			Look.Fill (field, UIColor.White);
			if (string.IsNullOrEmpty (Text))
				Look.Text (Placeholder, UIFont.SystemFontOfSize (14), Look.Faint, field.Inset (8, 0), UITextAlignment.Left);
			else
				Look.Text (Text, UIFont.SystemFontOfSize (14), UIColor.Black, field.Inset (8, 0), UITextAlignment.Left);
			if (ShowsCancelButton)
				Look.Text ("Cancel", UIFont.SystemFontOfSize (14), TintColor ?? Look.Tint, new RectangleF (b.Width - 68, 8, 60, 28), UITextAlignment.Center);
			if (ShowsScopeBar && ScopeButtonTitles != null && ScopeButtonTitles.Length > 0 && b.Height >= 88) {
				var w = (b.Width - 16) / ScopeButtonTitles.Length;
				for (int i = 0; i < ScopeButtonTitles.Length; i++) {
					var r = new RectangleF (8 + i * w, 52, w, 29);
					Look.Stroke (r, TintColor ?? Look.Tint);
					Look.Text (ScopeButtonTitles [i], UIFont.SystemFontOfSize (13), TintColor ?? Look.Tint, r, UITextAlignment.Center);
				}
			}
		}
	}

	public class UIPickerViewModel : NSObject
	{
		public UIPickerViewModel ()
		{
		}

		public UIPickerViewModel (IntPtr handle) : base (handle)
		{
		}

		public virtual int GetComponentCount (UIPickerView picker)
		{
			return 0;
		}

		public virtual int GetRowsInComponent (UIPickerView picker, int component)
		{
			return 0;
		}

		public virtual string GetTitle (UIPickerView picker, int row, int component)
		{
			return null;
		}
	}

	public class UIPickerView : UIView
	{
		int[] selected = new int [0];

		public UIPickerView ()
		{
			Frame = new RectangleF (0, 0, 320, 216);
		}

		public UIPickerView (IntPtr handle) : base (handle)
		{
		}

		public UIPickerViewModel Source { get; set; }
		public bool ShowSelectionIndicator { get; set; }

		public int NumberOfComponents {
			get { return Source == null ? 0 : Source.GetComponentCount (this); }
		}

		public void Select (int row, int component, bool animated)
		{
			if (component >= selected.Length)
				Array.Resize (ref selected, component + 1);
			selected [component] = row;
		}

		public int SelectedRowInComponent (int component)
		{
			return component < selected.Length ? selected [component] : 0;
		}

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (320, 216); }
		}

		// The source's titles of the selected row and the rows around it that fit, one column per component.
		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			int count = NumberOfComponents;
			PickerLook.Draw (b, 0, ShowSelectionIndicator);
			if (count == 0)
				return;
			var w = b.Width / count;
			var font = UIFont.SystemFontOfSize (20);
			for (int c = 0; c < count; c++) {
				int rows = Source.GetRowsInComponent (this, c), sel = SelectedRowInComponent (c);
				for (int r = Math.Max (0, sel - 3); r < Math.Min (rows, sel + 4); r++) {
					var y = b.Height / 2 + (r - sel) * PickerLook.RowHeight - PickerLook.RowHeight / 2;
					if (y < 0 || y + PickerLook.RowHeight > b.Height)
						continue;
					Look.Text (Source.GetTitle (this, r, c), font, r == sel ? UIColor.Black : Look.Faint, new RectangleF (c * w, y, w, PickerLook.RowHeight), UITextAlignment.Center);
				}
			}
		}
	}

	// The wheel look shared by the pickers: a white face with a band for the selected row.
	static class PickerLook
	{
		internal const float RowHeight = 36;

		internal static void Draw (RectangleF b, int columns, bool band)
		{
			Look.Fill (b, UIColor.White);
			if (band)
				Look.Stroke (new RectangleF (b.X, b.Y + (b.Height - RowHeight) / 2, b.Width, RowHeight), Look.Track);
			for (int i = 1; i < columns; i++)
				Look.Fill (new RectangleF (b.X + b.Width * i / columns, b.Y, 1, b.Height), Look.Track);
		}
	}

	/// <summary>
	/// Keeps only its detector types and draws nothing, neither loading nor rendering any page as
	/// UIKit's web view does.
	/// </summary>
	public class UIWebView : UIView
	{
		public UIWebView ()
		{
		}

		public UIWebView (IntPtr handle) : base (handle)
		{
		}

		public UIDataDetectorType DataDetectorTypes { get; set; }
	}
}
