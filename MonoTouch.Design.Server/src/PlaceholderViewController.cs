/*
 * Wraps a PlaceholderView as a controller's view and exposes its ActualType and ActualObject.
 */
using System;
using MonoTouch.UIKit;

namespace MonoTouch.Design {
	public class PlaceholderViewController : UIViewController, IPlaceholder
	{
		/// <summary>
		/// Both properties cast View back to the PlaceholderView built in the constructor, so
		/// assigning any other view to View makes them throw.
		/// </summary>
		public Type ActualType { 
			get {
				return ((PlaceholderView) View).ActualType;
			}
		}
		
		public object ActualObject {
			get {
				return ((PlaceholderView) View).ActualObject;
			}
		}

		public PlaceholderViewController (string text, PlaceholderStyle style, Type actualType = null, object actualObject = null)
		{
			View = new PlaceholderView (text, style, actualType, actualObject);
		}
		
		public override string ToString ()
		{
			return string.Format ("[PlaceholderViewController: ActualType={0}: {1}]", ActualType, View);
		}
	}
}
