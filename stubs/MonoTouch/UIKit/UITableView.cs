// Stands in for the iOS toolkit: table views that ask their source for sections, rows and cells and lay them out, and their cells.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UITableViewSource : NSObject
	{
		public UITableViewSource ()
		{
		}

		public UITableViewSource (IntPtr handle) : base (handle)
		{
		}

		public virtual int NumberOfSections (UITableView tableView)
		{
			return 1;
		}

		public virtual int RowsInSection (UITableView tableview, int section)
		{
			return 0;
		}

		public virtual UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			return null;
		}

		public virtual float GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
		{
			return tableView.RowHeight;
		}

		public virtual string TitleForHeader (UITableView tableView, int section)
		{
			return null;
		}

		public virtual string TitleForFooter (UITableView tableView, int section)
		{
			return null;
		}
	}

	public class UITableView : UIScrollView
	{
		// What ReloadData got from the source for one section.
		class Section
		{
			public UIView Header, Footer;
			public readonly List<UITableViewCell> Cells = new List<UITableViewCell> ();
			public readonly List<float> Heights = new List<float> ();
			public RectangleF Rect;
			public readonly List<RectangleF> Rows = new List<RectangleF> ();
		}

		readonly List<Section> sections = new List<Section> ();
		UIView header, footer;

		public UITableView () : this (RectangleF.Empty, UITableViewStyle.Plain)
		{
		}

		public UITableView (RectangleF frame, UITableViewStyle style) : base (frame)
		{
			Init (style);
		}

		public UITableView (IntPtr handle) : base (handle)
		{
			Init (UITableViewStyle.Plain);
		}

		void Init (UITableViewStyle style)
		{
			Style = style;
			RowHeight = 44;
			SectionHeaderHeight = SectionFooterHeight = style == UITableViewStyle.Grouped ? 10 : 22;
			SeparatorStyle = UITableViewCellSeparatorStyle.SingleLine;
			BackgroundColor = style == UITableViewStyle.Grouped ? UIColor.GroupTableViewBackgroundColor : UIColor.White;
		}

		public UITableViewStyle Style { get; private set; }
		public UITableViewSource Source { get; set; }
		public float RowHeight { get; set; }
		public float SectionHeaderHeight { get; set; }
		public float SectionFooterHeight { get; set; }
		public UITableViewCellSeparatorStyle SeparatorStyle { get; set; }

		// Header and footer views are subviews of the table.
		public UIView TableHeaderView {
			get { return header; }
			set { header = Replace (header, value); }
		}

		public UIView TableFooterView {
			get { return footer; }
			set { footer = Replace (footer, value); }
		}

		UIView Replace (UIView old, UIView value)
		{
			if (old != null && old != value && old.Superview == this)
				old.RemoveFromSuperview ();
			if (value != null)
				AddSubview (value);
			Layout ();
			return value;
		}

		public void ReloadData ()
		{
			foreach (var s in sections) {
				foreach (var view in new [] { s.Header, s.Footer })
					if (view != null && view.Superview == this)
						view.RemoveFromSuperview ();
				foreach (var cell in s.Cells)
					if (cell != null && cell.Superview == this)
						cell.RemoveFromSuperview ();
			}
			sections.Clear ();
			if (Source != null) {
				int count = Source.NumberOfSections (this);
				for (int i = 0; i < count; i++) {
					var s = new Section { Header = TitleView (Source.TitleForHeader (this, i)), Footer = TitleView (Source.TitleForFooter (this, i)) };
					int rows = Source.RowsInSection (this, i);
					for (int r = 0; r < rows; r++) {
						var path = NSIndexPath.FromRowSection (r, i);
						s.Heights.Add (Source.GetHeightForRow (this, path));
						// Every row's cell is asked for at once and stays a subview, with no reuse
						// queue, unlike UIKit, which asks only for the rows in view and recycles
						// cells by reuse identifier.
						var cell = Source.GetCell (this, path);
						s.Cells.Add (cell);
						if (cell != null)
							AddSubview (cell);
					}
					if (s.Header != null)
						AddSubview (s.Header);
					if (s.Footer != null)
						AddSubview (s.Footer);
					sections.Add (s);
				}
			}
			Layout ();
		}

		UIView TitleView (string title)
		{
			if (title == null)
				return null;
			var grouped = Style == UITableViewStyle.Grouped;
			// Section titles become plain labels in this stub, whereas UIKit's
			// headerViewForSection: and footerViewForSection: give UITableViewHeaderFooterView
			// instances.
			return new UILabel {
				Text = grouped ? title : " " + title,
				Font = UIFont.BoldSystemFontOfSize (grouped ? 14 : 17),
				TextColor = grouped ? UIColor.DarkGray : UIColor.White,
				BackgroundColor = grouped ? UIColor.Clear : UIColor.FromWhiteAlpha (0.6f, 1),
			};
		}

		// The table header, then each section's header, rows and footer, then the table footer, top to bottom at the table's width.
		void Layout ()
		{
			var width = Frame.Width;
			float y = 0;
			if (header != null) {
				header.Frame = new RectangleF (0, 0, width, header.Frame.Height);
				y = header.Frame.Height;
			}
			var grouped = Style == UITableViewStyle.Grouped;
			foreach (var s in sections) {
				var top = y;
				y += Place (s.Header, y, width, SectionHeaderHeight, grouped);
				s.Rows.Clear ();
				for (int r = 0; r < s.Cells.Count; r++) {
					var row = new RectangleF (0, y, width, s.Heights [r]);
					s.Rows.Add (row);
					if (s.Cells [r] != null)
						s.Cells [r].Frame = row;
					y += row.Height;
				}
				y += Place (s.Footer, y, width, SectionFooterHeight, grouped);
				s.Rect = new RectangleF (0, top, width, y - top);
			}
			if (footer != null)
				footer.Frame = new RectangleF (0, y, width, footer.Frame.Height);
			ContentSize = new SizeF (width, y + (footer != null ? footer.Frame.Height : 0));
		}

		// A title takes its text's height plus margins; grouped sections keep a gap even without one.
		float Place (UIView title, float y, float width, float height, bool grouped)
		{
			if (title == null)
				return grouped ? height : 0;
			var label = (UILabel)title;
			var h = grouped ? Math.Max (Look.Measure (label.Text, label.Font).Height, 0) + height + 10 : height;
			title.Frame = new RectangleF (grouped ? 20 : 0, y, grouped ? width - 40 : width, h);
			return h;
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			Layout ();
		}

		public RectangleF RectForSection (int section)
		{
			return sections [section].Rect;
		}

		public RectangleF RectForRowAtIndexPath (NSIndexPath indexPath)
		{
			return sections [indexPath.Section].Rows [indexPath.Row];
		}

		public UIView GetHeaderView (int section)
		{
			return section < sections.Count ? sections [section].Header : null;
		}

		public UIView GetFooterView (int section)
		{
			return section < sections.Count ? sections [section].Footer : null;
		}

	}

	public class UITableViewCell : UIView
	{
		UIView contentView;
		UILabel textLabel, detailTextLabel;
		UIImageView imageView;

		public UITableViewCell () : this (UITableViewCellStyle.Default, null)
		{
		}

		public UITableViewCell (UITableViewCellStyle style, string reuseIdentifier) : base (new RectangleF (0, 0, 320, 44))
		{
			Init (style, reuseIdentifier);
		}

		public UITableViewCell (IntPtr handle) : base (handle)
		{
			Init (UITableViewCellStyle.Default, null);
		}

		void Init (UITableViewCellStyle style, string reuseIdentifier)
		{
			Style = style;
			if (reuseIdentifier != null)
				ReuseIdentifier = reuseIdentifier;
			BackgroundColor = UIColor.White;
			if (contentView == null) {
				contentView = new UIView (Bounds) { BackgroundColor = UIColor.Clear };
				AddSubview (contentView);
			}
		}

		// initWithFrame:reuseIdentifier: sent to an allocated cell before its managed object is made.
		[Export ("initWithFrame:reuseIdentifier:")]
		UITableViewCell InitWithFrame (RectangleF frame, NSString reuseIdentifier)
		{
			Frame = frame;
			if (reuseIdentifier != null)
				ReuseIdentifier = reuseIdentifier.ToString ();
			return this;
		}

		[Export ("style")]
		internal UITableViewCellStyle Style { get; private set; }

		[Export ("hidesAccessoryWhenEditing")]
		internal bool HidesAccessoryWhenEditing { get; set; }

		public string ReuseIdentifier { get; private set; }
		public UITableViewCellAccessory Accessory { get; set; }
		public UITableViewCellAccessory EditingAccessory { get; set; }

		public UIView ContentView {
			get { return contentView; }
		}

		// The labels and image view are made when first asked for and live in the content view.
		public UILabel TextLabel {
			get {
				if (textLabel == null) {
					textLabel = new UILabel { Font = UIFont.BoldSystemFontOfSize (Style == UITableViewCellStyle.Default ? 20 : 17), BackgroundColor = UIColor.Clear };
					if (Style == UITableViewCellStyle.Value2) {
						textLabel.TextAlignment = UITextAlignment.Right;
						textLabel.TextColor = UIColor.FromRGB (0.32f, 0.4f, 0.57f);
						textLabel.Font = UIFont.BoldSystemFontOfSize (12);
					}
					contentView.AddSubview (textLabel);
					SetNeedsLayout ();
				}
				return textLabel;
			}
		}

		public UILabel DetailTextLabel {
			get {
				if (detailTextLabel == null && Style != UITableViewCellStyle.Default) {
					detailTextLabel = new UILabel { Font = UIFont.SystemFontOfSize (Style == UITableViewCellStyle.Subtitle ? 14 : 17), BackgroundColor = UIColor.Clear };
					if (Style == UITableViewCellStyle.Value1) {
						detailTextLabel.TextAlignment = UITextAlignment.Right;
						detailTextLabel.TextColor = UIColor.FromRGB (0.22f, 0.33f, 0.53f);
					} else if (Style == UITableViewCellStyle.Subtitle)
						detailTextLabel.TextColor = UIColor.DarkGray;
					contentView.AddSubview (detailTextLabel);
					SetNeedsLayout ();
				}
				return detailTextLabel;
			}
		}

		public UIImageView ImageView {
			get {
				if (imageView == null) {
					imageView = new UIImageView ();
					contentView.AddSubview (imageView);
					SetNeedsLayout ();
				}
				return imageView;
			}
		}

		// The content view fills the cell but the accessory; the built-in labels follow the cell's style.
		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			var b = Bounds;
			var accessory = Accessory == UITableViewCellAccessory.None ? 0 : Accessory == UITableViewCellAccessory.DetailDisclosureButton ? 33 : 20;
			contentView.Frame = new RectangleF (0, 0, Math.Max (0, b.Width - accessory), b.Height);
			var c = contentView.Bounds;
			float x = 10;
			if (imageView != null && imageView.Superview == contentView && imageView.Image != null) {
				var size = imageView.IntrinsicContentSize;
				imageView.Frame = new RectangleF (0, (c.Height - size.Height) / 2, size.Width, size.Height);
				x = size.Width + 10;
			}
			var rest = new RectangleF (x, 0, Math.Max (0, c.Width - x - 10), c.Height);
			var text = textLabel != null && textLabel.Superview == contentView ? textLabel : null;
			var detail = detailTextLabel != null && detailTextLabel.Superview == contentView ? detailTextLabel : null;
			switch (Style) {
			case UITableViewCellStyle.Subtitle:
				if (text != null)
					text.Frame = new RectangleF (rest.X, 0, rest.Width, detail == null ? rest.Height : rest.Height * 0.55f);
				if (detail != null)
					detail.Frame = new RectangleF (rest.X, text == null ? 0 : rest.Height * 0.55f, rest.Width, text == null ? rest.Height : rest.Height * 0.45f);
				break;
			case UITableViewCellStyle.Value2:
				if (text != null)
					text.Frame = new RectangleF (rest.X, 0, 67, rest.Height);
				if (detail != null)
					detail.Frame = new RectangleF (rest.X + 73, 0, Math.Max (0, rest.Width - 73), rest.Height);
				break;
			default:
				if (text != null)
					text.Frame = rest;
				if (detail != null)
					detail.Frame = rest;
				break;
			}
		}

		public override void Draw (RectangleF rect)
		{
			var b = Bounds;
			// The separator line is drawn here whatever the table's SeparatorStyle, unlike UIKit,
			// where UITableViewCellSeparatorStyle.None hides it.
			Look.Fill (new RectangleF (b.X + 10, b.Bottom - 1, b.Width - 10, 1), UIColor.FromWhiteAlpha (0.8f, 1));
			if (Accessory == UITableViewCellAccessory.None)
				return;
			// Accessories are only a 10-point square, filled for a checkmark and outlined
			// otherwise, where UIKit draws its chevron, checkmark and detail button glyphs.
			var color = Accessory == UITableViewCellAccessory.DisclosureIndicator ? UIColor.LightGray : TintColor ?? Look.Tint;
			var mark = new RectangleF (b.Right - (Accessory == UITableViewCellAccessory.DetailDisclosureButton ? 27 : 17), b.Y + b.Height / 2 - 5, 10, 10);
			if (Accessory == UITableViewCellAccessory.Checkmark)
				Look.Fill (mark, color);
			else
				Look.Stroke (mark, color);
		}
	}
}
