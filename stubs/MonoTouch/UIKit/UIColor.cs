// Stands in for the iOS toolkit: colours over CGColor, with the named system colours answering their selectors.
using System;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public class UIColor : NSObject
	{
		CGColor color;
		string systemName;

		public UIColor (IntPtr handle) : base (handle)
		{
			var other = Runtime.GetNSObject (handle) as UIColor;
			if (other != null && other != this) {
				color = other.color;
				systemName = other.systemName;
			}
		}

		public UIColor (float red, float green, float blue, float alpha)
		{
			color = new CGColor (red, green, blue, alpha);
		}

		UIColor (CGColor color, string systemName = null)
		{
			this.color = color;
			this.systemName = systemName;
		}

		static UIColor Gray (float white, float alpha, string name)
		{
			return new UIColor (new CGColor (CGColorSpace.DeviceGray, new [] { white, alpha }), name);
		}

		static readonly UIColor black = Gray (0, 1, "blackColor"), white = Gray (1, 1, "whiteColor"), clear = Gray (0, 0, "clearColor"),
			darkGray = Gray (1 / 3f, 1, "darkGrayColor"), lightGray = Gray (2 / 3f, 1, "lightGrayColor"),
			darkText = Gray (0, 1, "darkTextColor"), lightText = Gray (1, 0.6f, "lightTextColor"),
			groupTableViewBackground = new UIColor (new CGColor (0.937f, 0.937f, 0.957f, 1), "groupTableViewBackgroundColor"),
			scrollViewTexturedBackground = new UIColor (new CGColor (0.43f, 0.44f, 0.47f, 1), "scrollViewTexturedBackgroundColor"),
			viewFlipsideBackground = new UIColor (new CGColor (0.09f, 0.09f, 0.11f, 1), "viewFlipsideBackgroundColor");

		[Export ("blackColor")]
		public static UIColor Black { get { return black; } }

		[Export ("whiteColor")]
		public static UIColor White { get { return white; } }

		[Export ("clearColor")]
		public static UIColor Clear { get { return clear; } }

		[Export ("darkGrayColor")]
		public static UIColor DarkGray { get { return darkGray; } }

		[Export ("lightGrayColor")]
		public static UIColor LightGray { get { return lightGray; } }

		[Export ("darkTextColor")]
		public static UIColor DarkTextColor { get { return darkText; } }

		[Export ("lightTextColor")]
		public static UIColor LightTextColor { get { return lightText; } }

		[Export ("groupTableViewBackgroundColor")]
		public static UIColor GroupTableViewBackgroundColor { get { return groupTableViewBackground; } }

		// Named only by the storyboard's system colour names.
		[Export ("scrollViewTexturedBackgroundColor")]
		static UIColor ScrollViewTexturedBackgroundColor { get { return scrollViewTexturedBackground; } }

		[Export ("viewFlipsideBackgroundColor")]
		static UIColor ViewFlipsideBackgroundColor { get { return viewFlipsideBackground; } }

		public static UIColor FromRGB (float red, float green, float blue)
		{
			return new UIColor (red, green, blue, 1);
		}

		public static UIColor FromRGBA (float red, float green, float blue, float alpha)
		{
			return new UIColor (red, green, blue, alpha);
		}

		public static UIColor FromWhiteAlpha (float white, float alpha)
		{
			return new UIColor (new CGColor (CGColorSpace.DeviceGray, new [] { white, alpha }));
		}

		public static UIColor FromCGColor (CGColor color)
		{
			return new UIColor (color);
		}

		public CGColor CGColor {
			get { return color; }
		}

		public void GetRGBA (out float red, out float green, out float blue, out float alpha)
		{
			var c = color.ToRGBA ();
			red = c [0];
			green = c [1];
			blue = c [2];
			alpha = c [3];
		}

		public void SetColor ()
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null)
				return;
			ctx.SetFillColor (color);
			ctx.SetStrokeColor (color);
		}

		[Export ("_systemColorName")]
		NSString SystemColorName ()
		{
			return systemName == null ? null : new NSString (systemName);
		}

		[Export ("hash")]
		int ColorHash ()
		{
			var hash = color.ColorSpace.Model.GetHashCode ();
			foreach (var c in color.Components)
				hash = hash * 31 + c.GetHashCode ();
			return hash;
		}

		[Export ("isEqual:")]
		bool IsEqualColor (NSObject other)
		{
			var o = other as UIColor;
			if (o == null)
				return false;
			if (o.color.ColorSpace != color.ColorSpace || o.color.Components.Length != color.Components.Length)
				return false;
			for (int i = 0; i < color.Components.Length; i++)
				if (o.color.Components [i] != color.Components [i])
					return false;
			return true;
		}
	}
}
