using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	/// <summary>
	/// Its view is the root placeholder view, set as soon as the controller is constructed.
	/// </summary>
	class RootPlaceholderViewController : UIViewController
	{
		public RootPlaceholderViewController ()
		{
			View = new RootPlaceholderView ();
		}
	}

	class RootPlaceholderView : UIView
	{
		public RootPlaceholderView ()
		{
		}
	}
}
