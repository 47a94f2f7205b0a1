// Stands in for the iOS toolkit: gesture recognizers and the search display controller, which only keep their settings here.
using System;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIGestureRecognizer : NSObject
	{
		public UIGestureRecognizer ()
		{
			Enabled = CancelsTouchesInView = DelaysTouchesEnded = true;
		}

		public UIGestureRecognizer (IntPtr handle) : base (handle)
		{
			Enabled = CancelsTouchesInView = DelaysTouchesEnded = true;
		}

		public bool Enabled { get; set; }
		public bool CancelsTouchesInView { get; set; }
		public bool DelaysTouchesBegan { get; set; }
		public bool DelaysTouchesEnded { get; set; }
	}

	public class UITapGestureRecognizer : UIGestureRecognizer
	{
		public UITapGestureRecognizer () { }
		public UITapGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UIPanGestureRecognizer : UIGestureRecognizer
	{
		public UIPanGestureRecognizer () { }
		public UIPanGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UIPinchGestureRecognizer : UIGestureRecognizer
	{
		public UIPinchGestureRecognizer () { }
		public UIPinchGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UIRotationGestureRecognizer : UIGestureRecognizer
	{
		public UIRotationGestureRecognizer () { }
		public UIRotationGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UISwipeGestureRecognizer : UIGestureRecognizer
	{
		public UISwipeGestureRecognizer () { }
		public UISwipeGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UILongPressGestureRecognizer : UIGestureRecognizer
	{
		public UILongPressGestureRecognizer () { }
		public UILongPressGestureRecognizer (IntPtr handle) : base (handle) { }
	}

	public class UISearchDisplayController : NSObject
	{
		public UISearchDisplayController () { }
		public UISearchDisplayController (IntPtr handle) : base (handle) { }

		/// <summary>
		/// In UIKit the search bar and contents controller are read-only and set by the initializer
		/// that takes both, while here both are plain settable properties.
		/// </summary>
		[Export ("searchBar")]
		public UISearchBar SearchBar { get; set; }

		[Export ("searchContentsController")]
		public UIViewController SearchContentsController { get; set; }
	}
}
