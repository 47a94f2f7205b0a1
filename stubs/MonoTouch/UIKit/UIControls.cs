// Stands in for the iOS toolkit: controls, keeping their values and drawing a plain look of filled rectangles.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	// The plain look shared by the stand-in's controls.
	static class Look
	{
		internal static readonly UIColor Tint = UIColor.FromRGB (0, 0.478f, 1), Track = UIColor.FromWhiteAlpha (0.72f, 1), Faint = UIColor.FromWhiteAlpha (0.7f, 1);

		internal static void Fill (RectangleF r, UIColor color)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null || color == null)
				return;
			ctx.SetFillColor (color.CGColor);
			ctx.FillRect (r);
		}

		internal static void Stroke (RectangleF r, UIColor color)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null || color == null)
				return;
			ctx.SetStrokeColor (color.CGColor);
			ctx.StrokeRectWithWidth (r.Inset (0.5f, 0.5f), 1);
		}

		internal static SizeF Measure (string text, UIFont font)
		{
			return string.IsNullOrEmpty (text) ? SizeF.Empty : new NSString (text).StringSize (font ?? UIFont.SystemFontOfSize (UIFont.LabelFontSize));
		}

		// Text placed in the rectangle by the alignment, centred vertically.
		internal static void Text (string text, UIFont font, UIColor color, RectangleF r, UITextAlignment alignment)
		{
			if (string.IsNullOrEmpty (text) || color == null)
				return;
			font = font ?? UIFont.SystemFontOfSize (UIFont.LabelFontSize);
			var size = Measure (text, font);
			var x = alignment == UITextAlignment.Center ? r.X + (r.Width - size.Width) / 2 : alignment == UITextAlignment.Right ? r.Right - size.Width : r.X;
			color.SetColor ();
			new NSString (text).DrawString (new PointF (x, r.Y + (r.Height - size.Height) / 2), font);
		}
	}

	public class UIControl : UIView
	{
		public UIControl ()
		{
			Enabled = true;
		}

		public UIControl (IntPtr handle) : base (handle)
		{
			Enabled = true;
		}

		public bool Enabled { get; set; }
		public bool Selected { get; set; }
		public bool Highlighted { get; set; }
		public UIControlContentHorizontalAlignment HorizontalAlignment { get; set; }
		public UIControlContentVerticalAlignment VerticalAlignment { get; set; }

		/// <summary>
		/// Only one state comes back here, with disabled ahead of highlighted and highlighted ahead
		/// of selected; UIKit's control state is a set of flags, so a control both selected and
		/// highlighted reports both. The button lookups below use this single value.
		/// </summary>
		internal UIControlState State {
			get { return !Enabled ? UIControlState.Disabled : Highlighted ? UIControlState.Highlighted : Selected ? UIControlState.Selected : UIControlState.Normal; }
		}
	}

	public class UIButton : UIControl
	{
		readonly Dictionary<UIControlState, string> titles = new Dictionary<UIControlState, string> ();
		readonly Dictionary<UIControlState, NSAttributedString> attributedTitles = new Dictionary<UIControlState, NSAttributedString> ();
		readonly Dictionary<UIControlState, UIColor> titleColors = new Dictionary<UIControlState, UIColor> ();
		readonly Dictionary<UIControlState, UIColor> shadowColors = new Dictionary<UIControlState, UIColor> ();
		readonly Dictionary<UIControlState, UIImage> images = new Dictionary<UIControlState, UIImage> ();
		readonly Dictionary<UIControlState, UIImage> backgrounds = new Dictionary<UIControlState, UIImage> ();

		public UIButton ()
		{
		}

		public UIButton (IntPtr handle) : base (handle)
		{
		}

		public static UIButton FromType (UIButtonType type)
		{
			var button = new UIButton ();
			button.SetButtonType (type);
			return button;
		}

		// Sent with buttonWithType: to a button class: the new instance of that class takes the type.
		[Export ("buttonWithType:")]
		void SetButtonType (UIButtonType type)
		{
			ButtonType = type;
			if (type == UIButtonType.RoundedRect && !UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				BackgroundColor = UIColor.White;
		}

		public UIButtonType ButtonType { get; private set; }

		UIFont font;
		public UIFont Font {
			get { return font ?? (font = UIFont.BoldSystemFontOfSize (UIFont.ButtonFontSize)); }
			set { font = value; SetNeedsLayout (); }
		}

		// A state without its own value shows the normal state's value.
		static T Get<T> (Dictionary<UIControlState, T> values, UIControlState state) where T : class
		{
			T value;
			if (values.TryGetValue (state, out value) || values.TryGetValue (UIControlState.Normal, out value))
				return value;
			return null;
		}

		public void SetTitle (string title, UIControlState forState) { titles [forState] = title; }
		public void SetAttributedTitle (NSAttributedString title, UIControlState state) { attributedTitles [state] = title; }
		public void SetTitleColor (UIColor color, UIControlState forState) { titleColors [forState] = color; }
		public void SetTitleShadowColor (UIColor color, UIControlState forState) { shadowColors [forState] = color; }
		public void SetImage (UIImage image, UIControlState forState) { images [forState] = image; }
		public void SetBackgroundImage (UIImage image, UIControlState forState) { backgrounds [forState] = image; }

		public string Title (UIControlState state)
		{
			var attributed = Get (attributedTitles, state);
			// A plain title wins over an attributed one here; UIKit prefers the attributed title
			// when both are set for a state.
			return Get (titles, state) ?? (attributed == null ? null : attributed.ToString ());
		}

		public UIColor TitleColor (UIControlState state)
		{
			// Without a colour set, non-custom buttons get this fixed colour on every system
			// version, while UIKit's iOS 7 system buttons take their tint colour.
			return Get (titleColors, state) ?? (ButtonType == UIButtonType.Custom ? UIColor.White : UIColor.FromRGB (0.196078f, 0.3098f, 0.52157f));
		}

		public UIColor TitleShadowColor (UIControlState state)
		{
			return Get (shadowColors, state) ?? UIColor.FromWhiteAlpha (0.5f, 1);
		}

		public UIImage ImageForState (UIControlState state) { return Get (images, state); }
		public UIImage BackgroundImageForState (UIControlState state) { return Get (backgrounds, state); }

		public override SizeF IntrinsicContentSize {
			get {
				var text = Look.Measure (Title (State), Font);
				return new SizeF (text.Width + (ButtonType == UIButtonType.Custom ? 0 : 30), Math.Max (text.Height, 30));
			}
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			if (ButtonType == UIButtonType.RoundedRect && !UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				Look.Stroke (b, UIColor.FromWhiteAlpha (0.6f, 1));
			else if (ButtonType != UIButtonType.Custom && ButtonType != UIButtonType.RoundedRect)
				Look.Fill (new RectangleF (b.X + (b.Width - 22) / 2, b.Y + (b.Height - 22) / 2, 22, 22), TintColor ?? Look.Tint);
			var align = HorizontalAlignment == UIControlContentHorizontalAlignment.Left ? UITextAlignment.Left : HorizontalAlignment == UIControlContentHorizontalAlignment.Right ? UITextAlignment.Right : UITextAlignment.Center;
			Look.Text (Title (State), Font, TitleColor (State), b, align);
		}
	}

	public class UISlider : UIControl
	{
		float value, min, max = 1;

		public UISlider ()
		{
		}

		public UISlider (IntPtr handle) : base (handle)
		{
		}

		// The value stays within the range.
		public float Value {
			get { return value; }
			set { this.value = Math.Max (min, Math.Min (max, value)); }
		}

		public float MinValue {
			get { return min; }
			set { min = value; max = Math.Max (max, value); Value = this.value; }
		}

		public float MaxValue {
			get { return max; }
			set { max = value; min = Math.Min (min, value); Value = this.value; }
		}

		public UIImage MinValueImage { get; set; }
		public UIImage MaxValueImage { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (NoIntrinsicMetric, 23); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			var part = max > min ? (value - min) / (max - min) : 0;
			var x = b.X + 14 + (b.Width - 28) * part;
			var mid = b.Y + b.Height / 2;
			Look.Fill (new RectangleF (b.X + 2, mid - 1, x - b.X - 2, 2), TintColor ?? Look.Tint);
			Look.Fill (new RectangleF (x, mid - 1, b.Right - 2 - x, 2), Look.Track);
			Look.Fill (new RectangleF (x - 11, mid - 11, 22, 22), UIColor.White);
			Look.Stroke (new RectangleF (x - 11, mid - 11, 22, 22), Look.Track);
		}
	}

	public class UISwitch : UIControl
	{
		public UISwitch ()
		{
			// The switch draws in whatever bounds it is given, so a frame set later changes its
			// size; UIKit's switch keeps its own size and ignores the size of a frame set on it.
			Frame = new RectangleF (PointF.Empty, IntrinsicContentSize);
		}

		public UISwitch (IntPtr handle) : base (handle)
		{
		}

		public bool On { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (51, 31); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			Look.Fill (b, On ? UIColor.FromRGB (0.3f, 0.85f, 0.39f) : UIColor.White);
			Look.Stroke (b, Look.Track);
			var knob = new RectangleF (On ? b.Right - b.Height : b.X, b.Y, b.Height, b.Height);
			Look.Fill (knob.Inset (1, 1), UIColor.White);
			Look.Stroke (knob, Look.Track);
		}
	}

	public class UIStepper : UIControl
	{
		public UIStepper ()
		{
			Frame = new RectangleF (PointF.Empty, IntrinsicContentSize);
		}

		public UIStepper (IntPtr handle) : base (handle)
		{
		}

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (94, 29); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			var color = TintColor ?? Look.Tint;
			Look.Stroke (b, color);
			Look.Fill (new RectangleF (b.X + b.Width / 2, b.Y, 1, b.Height), color);
			Look.Fill (new RectangleF (b.X + b.Width / 4 - 6, b.Y + b.Height / 2 - 1, 12, 2), color);
			Look.Fill (new RectangleF (b.X + b.Width * 3 / 4 - 6, b.Y + b.Height / 2 - 1, 12, 2), color);
			Look.Fill (new RectangleF (b.X + b.Width * 3 / 4 - 1, b.Y + b.Height / 2 - 6, 2, 12), color);
		}
	}

	public class UISegmentedControl : UIControl
	{
		// One view per segment, holding the label or image view that shows the segment's content.
		class Segment : UIView
		{
			public UIView Info;
			public float Width;
		}

		readonly List<Segment> segments = new List<Segment> ();
		int selected = -1;

		public UISegmentedControl ()
		{
		}

		public UISegmentedControl (IntPtr handle) : base (handle)
		{
		}

		public UISegmentedControlStyle ControlStyle { get; set; }

		public int SelectedSegment {
			get { return selected; }
			set { selected = value; SetNeedsLayout (); }
		}

		public void InsertSegment (string title, int pos, bool animated)
		{
			Insert (new UILabel { Text = title, TextAlignment = UITextAlignment.Center, Font = UIFont.BoldSystemFontOfSize (13), BackgroundColor = UIColor.Clear }, pos);
		}

		public void InsertSegment (UIImage image, int pos, bool animated)
		{
			Insert (new UIImageView { Image = image }, pos);
		}

		void Insert (UIView info, int pos)
		{
			var segment = new Segment { Info = info, BackgroundColor = UIColor.Clear };
			segment.AddSubview (info);
			AddSubview (segment);
			segments.Insert (Math.Max (0, Math.Min (pos, segments.Count)), segment);
			SetNeedsLayout ();
		}

		public void SetWidth (float width, int segment)
		{
			segments [segment].Width = width;
			SetNeedsLayout ();
		}

		[Export ("infoViewForSegment:")]
		UIView InfoViewForSegment (int index)
		{
			return index >= 0 && index < segments.Count ? segments [index].Info : null;
		}

		// Segments with a width keep it; the others share the rest equally.
		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			var b = Bounds;
			float fixedWidth = 0;
			int auto = 0;
			foreach (var s in segments) {
				fixedWidth += s.Width;
				if (s.Width <= 0)
					auto++;
			}
			var share = auto == 0 ? 0 : Math.Max (0, b.Width - fixedWidth) / auto;
			float x = 0;
			for (int i = 0; i < segments.Count; i++) {
				var s = segments [i];
				var w = s.Width > 0 ? s.Width : share;
				s.Frame = new RectangleF (x, 0, w, b.Height);
				var label = s.Info as UILabel;
				if (label != null) {
					label.Frame = new RectangleF (0, 0, w, b.Height);
					label.TextColor = i == selected ? UIColor.White : TintColor ?? Look.Tint;
				} else {
					var size = s.Info.IntrinsicContentSize;
					size = new SizeF (Math.Min (Math.Max (size.Width, 0), w), Math.Min (Math.Max (size.Height, 0), b.Height));
					s.Info.Frame = new RectangleF ((w - size.Width) / 2, (b.Height - size.Height) / 2, size.Width, size.Height);
				}
				x += w;
			}
		}

		public override SizeF IntrinsicContentSize {
			get {
				float width = 0;
				foreach (var s in segments) {
					var label = s.Info as UILabel;
					width += s.Width > 0 ? s.Width : label != null ? Look.Measure (label.Text, label.Font).Width + 20 : Math.Max (s.Info.IntrinsicContentSize.Width, 0) + 20;
				}
				return new SizeF (width, 29);
			}
		}

		public override void Draw (RectangleF rect)
		{
			var color = TintColor ?? Look.Tint;
			Look.Stroke (Bounds, color);
			for (int i = 0; i < segments.Count; i++) {
				var f = segments [i].Frame;
				if (i == selected)
					Look.Fill (f, color);
				else if (i > 0)
					Look.Fill (new RectangleF (f.X, f.Y, 1, f.Height), color);
			}
		}
	}

	public class UIPageControl : UIControl
	{
		public UIPageControl ()
		{
		}

		public UIPageControl (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Not checked against Pages here: a value out of range simply marks no dot, while UIKit
		/// pins the current page to between 0 and one less than the number of pages.
		/// </summary>
		public int CurrentPage { get; set; }
		public int Pages { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (Math.Max (0, Pages * 16 - 9), 37); }
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			var x = b.X + (b.Width - IntrinsicContentSize.Width) / 2;
			for (int i = 0; i < Pages; i++, x += 16)
				Look.Fill (new RectangleF (x, b.Y + b.Height / 2 - 3.5f, 7, 7), i == CurrentPage ? UIColor.White : UIColor.FromWhiteAlpha (1, 0.3f));
		}
	}

	public class UITextField : UIControl
	{
		public UITextField ()
		{
		}

		public UITextField (IntPtr handle) : base (handle)
		{
		}

		public string Text { get; set; }
		public string Placeholder { get; set; }
		public UIFont Font { get; set; }
		public UIColor TextColor { get; set; }
		public UITextAlignment TextAlignment { get; set; }
		public UITextBorderStyle BorderStyle { get; set; }
		public UITextAutocapitalizationType AutocapitalizationType { get; set; }

		public override SizeF IntrinsicContentSize {
			get {
				var size = Look.Measure (string.IsNullOrEmpty (Text) ? Placeholder ?? "" : Text, Font);
				return new SizeF (size.Width + 14, Math.Max (size.Height, 16) + 14);
			}
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			if (BorderStyle == UITextBorderStyle.RoundedRect || BorderStyle == UITextBorderStyle.Bezel)
				Look.Fill (b, UIColor.White);
			if (BorderStyle != UITextBorderStyle.None)
				Look.Stroke (b, BorderStyle == UITextBorderStyle.Line ? UIColor.Black : Look.Track);
			var inner = b.Inset (7, 0);
			if (string.IsNullOrEmpty (Text))
				Look.Text (Placeholder, Font, Look.Faint, inner, TextAlignment);
			else
				Look.Text (Text, Font, TextColor ?? UIColor.Black, inner, TextAlignment);
		}
	}

	public class UIDatePicker : UIControl
	{
		public UIDatePicker ()
		{
			Mode = UIDatePickerMode.DateAndTime;
			Frame = new RectangleF (0, 0, 320, 216);
		}

		public UIDatePicker (IntPtr handle) : base (handle)
		{
			Mode = UIDatePickerMode.DateAndTime;
		}

		public UIDatePickerMode Mode { get; set; }
		/// <summary>
		/// Null until set in this stub, so a new picker has no date; UIKit's date picker starts
		/// with the date at which it was created.
		/// </summary>
		public NSDate Date { get; set; }
		public NSLocale Locale { get; set; }
		public NSTimeZone TimeZone { get; set; }

		public override SizeF IntrinsicContentSize {
			get { return new SizeF (320, 216); }
		}

		public override void Draw (RectangleF rect)
		{
			PickerLook.Draw (Bounds, Mode == UIDatePickerMode.Time || Mode == UIDatePickerMode.CountDownTimer ? 2 : 3, true);
		}
	}
}
