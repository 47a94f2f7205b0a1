using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using System.Linq;

namespace mtbserverGui
{
	[Register ("PairViewController")]
	public partial class PairViewController : NSViewController
	{
		private string pinCode;
		public string PinCode {
			get { return pinCode; }
			set {
				pinCode = value;
				// Assigning before the outlet is connected throws, because PIN is still null; the
				// constructor sets the field directly for that reason.
				PIN.StringValue = pinCode ?? string.Empty;
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public PairViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public PairViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Initializes a new instance of the "PairViewController" class.
		/// </summary>
		/// <param name='pinCode'>
		/// Pre-populate the pin code UI display.
		/// </param>
		public PairViewController (string pinCode) : base ("PairView", NSBundle.MainBundle)
		{
			this.pinCode = pinCode;
			Initialize ();
		}

		private static readonly string[] pboardTypes = new string[] { "NSStringPboardType" };

		// Shared initialization code
		void Initialize ()
		{
		}
		
		#endregion
		
		//strongly typed view accessor
		public new PairView View {
			get {
				return (PairView)base.View;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// The PIN value passed to the constructor is shown here, once the outlets exist.
			PIN.StringValue = PinCode ?? string.Empty;
			PIN.SelectText (this);

			// Assumes the view sits in a window whose controller is a MainWindowController;
			// otherwise the cast throws.
			DismissButton.Activated += (sender, e) => {
				((MainWindowController)View.Window.WindowController).SwapInterface (false);
			};

			CopyToClipboard.Activated += (sender, e) => {
				SetClipboardText (PIN.StringValue);
			};
		}

		private static void SetClipboardText (string text)
		{
            // DeclareTypes clears the pasteboard and claims it before the string is written under
            // the same type.
            NSPasteboard.GeneralPasteboard.DeclareTypes (pboardTypes, null);
            NSPasteboard.GeneralPasteboard.SetStringForType (text, pboardTypes [0]);
		}

		/// <summary>
		/// Moves keyboard focus to the PIN field and selects its text, so it can be copied right
		/// away.
		/// </summary>
		public void MakePinEntryKey ()
		{
			View.Window.MakeFirstResponder (PIN);
			PIN.SelectText (this);
		}
	}
}
