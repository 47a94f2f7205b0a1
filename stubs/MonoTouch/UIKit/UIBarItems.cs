// Stands in for the iOS toolkit: bar items and navigation items, each with the view its bar shows for it.
using System;
using System.Drawing;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIBarItem : NSObject
	{
		string title;
		UIImage image;

		public UIBarItem ()
		{
			Enabled = true;
		}

		public UIBarItem (IntPtr handle) : base (handle)
		{
			Enabled = true;
		}

		public bool Enabled { get; set; }
		public int Tag { get; set; }

		public string Title {
			get { return title; }
			set { title = value; Changed (); }
		}

		public UIImage Image {
			get { return image; }
			set { image = value; Changed (); }
		}

		// The bar that shows the item lays it out again when it changes.
		internal UIView Bar;

		internal void Changed ()
		{
			if (Bar != null)
				Bar.SetNeedsLayout ();
		}
	}

	public class UIBarButtonItem : UIBarItem
	{
		UIView customView;
		BarItemView view;

		public UIBarButtonItem ()
		{
		}

		public UIBarButtonItem (UIBarButtonSystemItem systemItem)
		{
			SystemItem = systemItem;
		}

		public UIBarButtonItem (IntPtr handle) : base (handle)
		{
		}

		internal UIBarButtonSystemItem? SystemItem;

		public UIBarButtonItemStyle Style { get; set; }
		public float Width { get; set; }

		public UIView CustomView {
			get { return customView; }
			set { customView = value; Changed (); }
		}

		internal bool IsFlexibleSpace {
			get { return SystemItem == UIBarButtonSystemItem.FlexibleSpace; }
		}

		internal bool IsSpace {
			get { return IsFlexibleSpace || SystemItem == UIBarButtonSystemItem.FixedSpace; }
		}

		// The item's view in its bar: the custom view when set, otherwise a button-like view made for the item.
		[Export ("view")]
		UIView ShownView {
			get { return Bar == null && customView == null ? null : View; }
		}

		internal UIView View {
			get {
				if (customView != null)
					return customView;
				if (view == null)
					view = new BarItemView (this, false);
				return view;
			}
		}

		// Width the item takes in its bar; flexible spaces share what is left.
		internal float NaturalWidth {
			get {
				if (SystemItem == UIBarButtonSystemItem.FixedSpace)
					return Width;
				if (IsFlexibleSpace)
					return 0;
				if (customView != null)
					return customView.Frame.Width;
				return Width > 0 ? Width : BarItemView.TextWidth (ItemTitle) + 20;
			}
		}

		internal string ItemTitle {
			// A system item gets its enum name split into words as a text title, so
			// UIBarButtonSystemItem.FastForward gives "Fast Forward", where UIKit shows its own
			// titles or icons; Title itself stays null.
			get { return Title ?? (SystemItem.HasValue ? BarItemView.Words (SystemItem.Value.ToString ()) : null); }
		}
	}

	public class UITabBarItem : UIBarItem
	{
		BarItemView view;

		public UITabBarItem ()
		{
		}

		public UITabBarItem (UITabBarSystemItem systemItem, int tag)
		{
			SystemItem = systemItem;
			Tag = tag;
		}

		public UITabBarItem (IntPtr handle) : base (handle)
		{
		}

		internal UITabBarSystemItem? SystemItem;

		public string BadgeValue { get; set; }

		internal string ItemTitle {
			get { return Title ?? (SystemItem.HasValue ? BarItemView.Words (SystemItem.Value.ToString ()) : null); }
		}

		[Export ("view")]
		UIView ShownView {
			get { return Bar == null ? null : View; }
		}

		internal UIView View {
			get {
				if (view == null)
					view = new BarItemView (this, true);
				return view;
			}
		}
	}

	public class UINavigationItem : NSObject
	{
		string title, prompt;
		UIBarButtonItem back, left, right;
		UIView titleView;
		UILabel titleLabel;

		public UINavigationItem ()
		{
		}

		public UINavigationItem (IntPtr handle) : base (handle)
		{
		}

		internal UIView Bar;

		void Set<T> (ref T field, T value)
		{
			field = value;
			if (Bar != null)
				Bar.SetNeedsLayout ();
		}

		public string Title { get { return title; } set { Set (ref title, value); } }
		public string Prompt { get { return prompt; } set { Set (ref prompt, value); } }
		public UIBarButtonItem BackBarButtonItem { get { return back; } set { Set (ref back, value); } }
		public UIBarButtonItem LeftBarButtonItem { get { return left; } set { Set (ref left, value); } }
		public UIBarButtonItem RightBarButtonItem { get { return right; } set { Set (ref right, value); } }
		public UIView TitleView { get { return titleView; } set { Set (ref titleView, value); } }
		public bool HidesBackButton { get; set; }

		// The view the bar shows as the item's title: TitleView when set, otherwise a label.
		[Export ("_titleView")]
		internal UIView TitleViewShown {
			get {
				if (titleView != null)
					return titleView;
				if (titleLabel == null)
					titleLabel = new UILabel { TextAlignment = UITextAlignment.Center, Font = UIFont.BoldSystemFontOfSize (17) };
				titleLabel.Text = title;
				return titleLabel;
			}
		}
	}

	// The view a bar makes for an item without a custom view: its title, or image, drawn as a plain button.
	class BarItemView : UIView
	{
		readonly UIBarItem item;
		readonly bool tab;

		public BarItemView (UIBarItem item, bool tab)
		{
			this.item = item;
			this.tab = tab;
			BackgroundColor = UIColor.Clear;
		}

		internal static float TextWidth (string text)
		{
			return string.IsNullOrEmpty (text) ? 0 : new NSString (text).StringSize (UIFont.BoldSystemFontOfSize (12)).Width;
		}

		// "TopRated" becomes "Top Rated".
		internal static string Words (string name)
		{
			return System.Text.RegularExpressions.Regex.Replace (name, "(?<=[a-z])(?=[A-Z])", " ");
		}

		public override void Draw (RectangleF rect)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null)
				return;
			var b = Bounds;
			var bar = item.Bar as UITabBar;
			var color = bar != null && bar.SelectedItem != item ? UIColor.FromWhiteAlpha (0.57f, 1) : TintColor ?? Look.Tint;
			ctx.SetFillColor (color.CGColor);
			// The item's Image is never drawn here, unlike in UIKit: tab items get a plain filled
			// square, and button items whose style is not Plain get an outlined rectangle.
			if (tab) {
				// An icon square above the title.
				var side = Math.Min (b.Height - 18, 30);
				if (side > 0)
					ctx.FillRect (new RectangleF (b.X + (b.Width - side) / 2, b.Y + 3, side, side));
			} else if (((UIBarButtonItem)item).Style != UIBarButtonItemStyle.Plain) {
				ctx.SetStrokeColor (color.CGColor);
				ctx.StrokeRectWithWidth (b.Inset (0.5f, 0.5f), 1);
			}
			string title = tab ? ((UITabBarItem)item).ItemTitle : ((UIBarButtonItem)item).ItemTitle;
			if (!string.IsNullOrEmpty (title)) {
				var font = UIFont.BoldSystemFontOfSize (12);
				var s = new NSString (title);
				var size = s.StringSize (font);
				color.SetColor ();
				s.DrawString (new PointF (b.X + (b.Width - size.Width) / 2, tab ? b.Bottom - size.Height - 2 : b.Y + (b.Height - size.Height) / 2), font);
			}
		}
	}

	static class UIKitRectExtensions
	{
		internal static RectangleF Inset (this RectangleF r, float dx, float dy)
		{
			return new RectangleF (r.X + dx, r.Y + dy, r.Width - 2 * dx, r.Height - 2 * dy);
		}
	}
}
