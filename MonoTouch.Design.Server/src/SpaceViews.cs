namespace MonoTouch.Design
{
	/// <summary>
	/// The custom view of a fixed space bar item; its width is set from the item's model.
	/// </summary>
	public class FixedSpaceView : ProxiedBarSpaceView
	{
	}

	/// <summary>
	/// The custom view of a flexible space bar item; flexible spaces share the free width of the bar.
	/// </summary>
	public class FlexibleSpaceView : ProxiedBarSpaceView
	{
	}
}
