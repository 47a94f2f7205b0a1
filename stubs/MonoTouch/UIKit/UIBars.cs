// Stands in for the iOS toolkit: navigation bars, toolbars and tab bars, showing one view per item laid out along the bar.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MonoTouch.UIKit
{
	public abstract class UIBar : UIView
	{
		protected UIBar (float height)
		{
			Frame = new RectangleF (0, 0, UIScreen.MainScreen.Bounds.Width, height);
			Translucent = UIDevice.CurrentDevice.CheckSystemVersion (7, 0);
		}

		protected UIBar (IntPtr handle) : base (handle)
		{
			Translucent = UIDevice.CurrentDevice.CheckSystemVersion (7, 0);
		}

		public UIBarStyle BarStyle { get; set; }
		public bool Translucent { get; set; }
		public UIColor BarTintColor { get; set; }

		// The item views the bar shows now, in order.
		internal readonly List<UIView> Shown = new List<UIView> ();

		// Shows exactly the given views, as the last subviews in their order.
		internal void Show (IList<UIView> views)
		{
			foreach (var v in Shown)
				if (!views.Contains (v) && v.Superview == this)
					v.RemoveFromSuperview ();
			if (!Shown.SequenceEqual (views) || views.Any (v => v.Superview != this))
				foreach (var v in views)
					AddSubview (v);
			Shown.Clear ();
			Shown.AddRange (views);
		}

		internal abstract void Layout ();

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			Layout ();
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			var ios7 = UIDevice.CurrentDevice.CheckSystemVersion (7, 0);
			// Before iOS 7 the tint colour is the bar's colour.
			var color = BarTintColor ?? (ios7 ? null : TintColor) ?? (BarStyle != UIBarStyle.Default ? UIColor.Black : ios7 ? UIColor.FromWhiteAlpha (0.97f, Translucent ? 0.9f : 1) : UIColor.FromRGB (0.43f, 0.52f, 0.64f));
			Look.Fill (b, color);
			Look.Fill (new RectangleF (0, this is UITabBar || this is UIToolbar ? 0 : b.Height - 1, b.Width, 1), UIColor.FromWhiteAlpha (0.7f, 1));
		}

		internal static float Height (UIView view, float height)
		{
			return view is BarItemView ? Math.Min (30, height) : Math.Min (view.Frame.Height > 0 ? view.Frame.Height : height, height);
		}
	}

	public class UINavigationBar : UIBar
	{
		UINavigationItem[] items = new UINavigationItem [0];
		UITextAttributes titleAttributes;

		public UINavigationBar () : base (44)
		{
		}

		public UINavigationBar (IntPtr handle) : base (handle)
		{
		}

		public UINavigationItem[] Items {
			get { return items; }
			set { SetItems (value, false); }
		}

		public UINavigationItem TopItem {
			get { return items.LastOrDefault (); }
		}

		public UINavigationItem BackItem {
			get { return items.Length > 1 ? items [items.Length - 2] : null; }
		}

		/// <summary>
		/// The animated argument is ignored here, so the items change at once; UIKit's navigation
		/// bar animates the change when it is true. The toolbar's and tab bar's SetItems below
		/// ignore it in the same way.
		/// </summary>
		public void SetItems (UINavigationItem[] items, bool animated)
		{
			foreach (var item in this.items)
				if (item.Bar == this)
					item.Bar = null;
			this.items = items ?? new UINavigationItem [0];
			foreach (var item in this.items)
				item.Bar = this;
			Layout ();
		}

		public void SetTitleTextAttributes (UITextAttributes attributes)
		{
			titleAttributes = attributes;
			Layout ();
		}

		// A generated back item for each item below the top one, titled like it.
		readonly Dictionary<UINavigationItem, UIBarButtonItem> backItems = new Dictionary<UINavigationItem, UIBarButtonItem> ();

		UIBarButtonItem Back (UINavigationItem item)
		{
			if (item.BackBarButtonItem != null)
				return item.BackBarButtonItem;
			UIBarButtonItem back;
			if (!backItems.TryGetValue (item, out back))
				backItems [item] = back = new UIBarButtonItem { Style = UIBarButtonItemStyle.Bordered };
			back.Title = item.Title ?? "Back";
			return back;
		}

		// The top item's left (or back) item, title and right item along the bottom 44 points of the bar.
		internal override void Layout ()
		{
			var top = TopItem;
			var views = new List<UIView> ();
			if (top == null) {
				Show (views);
				return;
			}
			var left = top.LeftBarButtonItem ?? (BackItem != null && !top.HidesBackButton ? Back (BackItem) : null);
			var right = top.RightBarButtonItem;
			var b = Bounds;
			float rowY = Math.Max (0, b.Height - 44), rowH = Math.Min (44, b.Height), pad = 8, leftEnd = pad, rightStart = b.Width - pad;
			foreach (var item in new [] { left, right }) {
				if (item == null)
					continue;
				item.Bar = this;
				var v = item.View;
				var w = item.NaturalWidth;
				var h = Height (v, rowH);
				var x = item == left ? pad : b.Width - pad - w;
				v.Frame = new RectangleF (x, rowY + (rowH - h) / 2, w, h);
				if (item == left)
					leftEnd = x + w + pad;
				else
					rightStart = x - pad;
				views.Add (v);
			}
			var title = top.TitleViewShown;
			var label = title as UILabel;
			if (label != null && titleAttributes != null) {
				if (titleAttributes.Font != null)
					label.Font = titleAttributes.Font;
				if (titleAttributes.TextColor != null)
					label.TextColor = titleAttributes.TextColor;
			}
			if (label != null && titleAttributes == null)
				label.TextColor = BarStyle == UIBarStyle.Default && UIDevice.CurrentDevice.CheckSystemVersion (7, 0) ? UIColor.Black : UIColor.White;
			var size = label != null ? Look.Measure (label.Text, label.Font) : title.Frame.Size;
			var tw = Math.Min (size.Width, Math.Max (0, rightStart - leftEnd));
			var th = Math.Min (Math.Max (size.Height, label != null ? rowH : 0), rowH);
			var tx = Math.Max (leftEnd, Math.Min ((b.Width - tw) / 2, rightStart - tw));
			title.Frame = new RectangleF (tx, rowY + (rowH - th) / 2, tw, th);
			views.Insert (0, title);
			if (top.Prompt != null && rowY > 0) {
				var prompt = Prompt;
				prompt.Text = top.Prompt;
				prompt.Frame = new RectangleF (0, 0, b.Width, rowY);
				views.Insert (0, prompt);
			}
			Show (views);
		}

		UILabel prompt;
		UILabel Prompt {
			get { return prompt ?? (prompt = new UILabel { TextAlignment = UITextAlignment.Center, Font = UIFont.SystemFontOfSize (13), BackgroundColor = UIColor.Clear }); }
		}

		// The height the bar takes: a prompt adds a line above the items.
		internal float Needed {
			get { return TopItem != null && TopItem.Prompt != null ? 74 : 44; }
		}
	}

	public class UIToolbar : UIBar
	{
		UIBarButtonItem[] items = new UIBarButtonItem [0];

		public UIToolbar () : base (44)
		{
		}

		public UIToolbar (IntPtr handle) : base (handle)
		{
		}

		public UIBarButtonItem[] Items {
			get { return items; }
			set { SetItems (value, false); }
		}

		public void SetItems (UIBarButtonItem[] items, bool animated)
		{
			this.items = items ?? new UIBarButtonItem [0];
			foreach (var item in this.items)
				item.Bar = this;
			Layout ();
		}

		// Items keep their widths from the left, 10 points apart; flexible spaces share what is left.
		internal override void Layout ()
		{
			Show (items.Select (i => i.View).ToList ());
			var b = Bounds;
			float pad = 10, used = pad * 2;
			int flexible = 0;
			for (int i = 0; i < items.Length; i++) {
				if (items [i].IsFlexibleSpace)
					flexible++;
				else
					used += items [i].NaturalWidth;
				if (i > 0 && !items [i].IsSpace && !items [i - 1].IsSpace)
					used += pad;
			}
			var share = flexible == 0 ? 0 : Math.Max (0, b.Width - used) / flexible;
			var x = pad;
			for (int i = 0; i < items.Length; i++) {
				var item = items [i];
				if (i > 0 && !item.IsSpace && !items [i - 1].IsSpace)
					x += pad;
				var w = item.IsFlexibleSpace ? share : item.NaturalWidth;
				var v = item.View;
				var h = item.IsSpace ? b.Height : Height (v, b.Height);
				v.Frame = new RectangleF (x, (b.Height - h) / 2, w, h);
				x += w;
			}
		}
	}

	public class UITabBar : UIBar
	{
		UITabBarItem[] items = new UITabBarItem [0];

		public UITabBar () : base (49)
		{
		}

		public UITabBar (IntPtr handle) : base (handle)
		{
		}

		public UITabBarItem[] Items {
			get { return items; }
			set { SetItems (value, false); }
		}

		/// <summary>
		/// Only stored in this stub: neither Layout nor Draw reads it, so the bar looks the same
		/// whatever is selected, while a UIKit tab bar highlights the selected item.
		/// </summary>
		public UITabBarItem SelectedItem { get; set; }

		public void SetItems (UITabBarItem[] items, bool animated)
		{
			this.items = items ?? new UITabBarItem [0];
			foreach (var item in this.items)
				item.Bar = this;
			Layout ();
		}

		// The items share the width equally.
		internal override void Layout ()
		{
			Show (items.Select (i => i.View).ToList ());
			var b = Bounds;
			if (items.Length == 0)
				return;
			var w = b.Width / items.Length;
			for (int i = 0; i < items.Length; i++)
				items [i].View.Frame = new RectangleF (i * w, 1, w, Math.Max (0, b.Height - 1));
		}
	}
}
