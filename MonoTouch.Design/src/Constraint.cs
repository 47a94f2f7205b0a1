using System;
using MonoTouch.Design.Layout;

namespace MonoTouch.Design.Layout
{
	/// <summary>
	/// The attributes of a layout constraint, numbered as the toolkit numbers them.
	/// </summary>
	public enum LayoutAttribute { NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY, Baseline }
}

namespace MonoTouch.Design
{
	/// <summary>
	/// A layout constraint, read from its element. A missing first item is the view that holds the
	/// constraint; a missing second item makes a constant constraint.
	/// </summary>
	[Serializable]
	public class Constraint : ProxiedUiKitObject
	{
		public string FirstItem { get { return Element.AttributeOrDefault ("firstItem"); } }
		public string SecondItem { get { return Element.AttributeOrDefault ("secondItem"); } }
		public LayoutAttribute FirstAttribute { get { return Element.AttributeOrDefault ("firstAttribute", "NoAttribute").ToDesignerEnum<LayoutAttribute> (); } }
		public LayoutAttribute SecondAttribute { get { return Element.AttributeOrDefault ("secondAttribute", "NoAttribute").ToDesignerEnum<LayoutAttribute> (); } }
		public LayoutRelation Relation { get { return Element.AttributeOrDefault ("relation", "Equal").ToDesignerEnum<LayoutRelation> (); } }
		public float Multiplier { get { return Element.AttributeOrDefault ("multiplier", "1").ToDesignerFloat (); } }
		public float Constant { get { return Element.AttributeOrDefault ("constant", "0").ToDesignerFloat (); } }

		/// <summary>
		/// A constraint the user locked; locked constraints are laid out before the others.
		/// </summary>
		public bool IsLocked { get { return Element.AttributeOrDefault<bool> ("locked", false); } }

		/// <summary>
		/// Set on the server when rendering reported this constraint in a conflict.
		/// </summary>
		public bool IsInConflict { get; set; }
	}
}
