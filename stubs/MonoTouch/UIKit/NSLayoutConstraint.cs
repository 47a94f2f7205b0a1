// Stands in for the iOS toolkit: layout constraints (kept, not solved) and the layout guide interface.
using System;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.UIKit
{
	public interface IUILayoutSupport : INativeObject, IDisposable
	{
		float Length { get; }
	}

	public class NSLayoutConstraint : NSObject
	{
		public NSLayoutConstraint ()
		{
			Priority = 1000;
		}

		public NSLayoutConstraint (IntPtr handle) : base (handle)
		{
			Priority = 1000;
		}

		// An item is named by its handle: a layout guide need not be an NSObject itself.
		public static NSLayoutConstraint Create (INativeObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, INativeObject view2, NSLayoutAttribute attribute2, float multiplier, float constant)
		{
			if (view1 == null)
				throw new ArgumentNullException ("view1");
			return new NSLayoutConstraint {
				FirstItem = Runtime.GetNSObject (view1.Handle),
				FirstAttribute = attribute1,
				Relation = relation,
				SecondItem = view2 == null ? null : Runtime.GetNSObject (view2.Handle),
				SecondAttribute = attribute2,
				Multiplier = multiplier,
				Constant = constant,
			};
		}

		public NSObject FirstItem { get; private set; }
		public NSObject SecondItem { get; private set; }
		public NSLayoutAttribute FirstAttribute { get; private set; }
		public NSLayoutAttribute SecondAttribute { get; private set; }
		public NSLayoutRelation Relation { get; private set; }
		public float Multiplier { get; private set; }
		public float Constant { get; set; }
		public float Priority { get; set; }
	}
}
