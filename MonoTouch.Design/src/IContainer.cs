namespace MonoTouch.Design
{
	/// <summary>
	/// Marks the models that take views as children.
	/// </summary>
	public interface IContainer
	{
	}
}
