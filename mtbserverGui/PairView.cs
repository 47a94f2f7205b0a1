using System;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace mtbserverGui
{
	[Register ("PairView")]
	public partial class PairView : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public PairView (IntPtr handle) : base (handle)
		{
			// Both constructors must call Initialize so views made from a XIB and from native code
			// start the same way.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public PairView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
	}
}
