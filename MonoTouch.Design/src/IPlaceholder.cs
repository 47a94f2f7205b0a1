/*
 * Lets a caller read the actual type and object behind a placeholder.
 */
namespace MonoTouch.Design
{
	public interface IPlaceholder {
		System.Type ActualType { get; }

		object ActualObject { get; }
	}
}
