/*
 * Declares enums for anchors, constraint kinds, layout relations, request verbs and resize
 * directions.
 */
namespace MonoTouch.Design
{
	public enum AnchorRelation {
		Previous,
		Parent,
		Next,
		Root
	}

	/// <summary>
	/// Values are distinct powers of two, so kinds combine by bitwise OR, e.g. Spacing | Vertical
	/// is 0x11.
	/// </summary>
	public enum ConstraintTypeFlags { Spacing = 0x1, Alignment = 0x2, Size = 0x4, SizeEquality = 0x8,
		Vertical = 0x10, Horizontal = 0x20, Center = 0x40, Width = 0x80,
		Height = 0x100, Baseline = 0x200, ParentToChildConstraint = 0x400,
		ViewToViewConstraint = 0x800, ViewConstraint = 0x1000,
		LeftSide = 0x2000, RightSide = 0x4000, TopSide = 0x8000, BottomSide = 0x10000 }

	public enum LayoutRelation {
		LessThanOrEqual = -1,
		Equal = 0,
		GreaterThanOrEqual = 1,
	}

	public enum RequestVerb {
		Get,
		Put,
		Post,
		Delete
	}

	[System.Flags]
	public enum ResizeDirection {
		None = 0,
		Horizontal = 0x01,
		Vertical = 0x02,
		/// <summary>
		/// All is 0x03, both bits set.
		/// </summary>
		All = Horizontal | Vertical
	}
}
