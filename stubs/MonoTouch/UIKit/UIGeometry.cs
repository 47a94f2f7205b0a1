// Stands in for the iOS toolkit: the inset and offset values, and the bar title attributes.
namespace MonoTouch.UIKit
{
	public struct UIEdgeInsets
	{
		public float Top, Left, Bottom, Right;

		public UIEdgeInsets (float top, float left, float bottom, float right)
		{
			Top = top;
			Left = left;
			Bottom = bottom;
			Right = right;
		}

		public override string ToString ()
		{
			return string.Format ("{{{0}, {1}, {2}, {3}}}", Top, Left, Bottom, Right);
		}
	}

	public struct UIOffset
	{
		public float Horizontal, Vertical;

		public UIOffset (float horizontal, float vertical)
		{
			Horizontal = horizontal;
			Vertical = vertical;
		}
	}

	public class UITextAttributes
	{
		public UIFont Font;
		public UIColor TextColor;
		public UIColor TextShadowColor;
		public UIOffset TextShadowOffset;
	}
}
