/*
 * Kinds of change a container of values can report.
 */
namespace Xamarin.MacDev
{
	public enum PObjectContainerAction
	{
	  Added,
	  Changed,
	  Removed,
	  Replaced,
	  Cleared
	}
}
