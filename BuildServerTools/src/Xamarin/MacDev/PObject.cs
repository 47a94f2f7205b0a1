namespace Xamarin.MacDev
{
	/// <summary>
	/// A node of a property list.
	/// </summary>
	public abstract class PObject
	{
	}
}
