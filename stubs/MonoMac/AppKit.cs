// Stand-in for the Mac UI toolkit's AppKit layer: an application whose run loop lasts while a
// window is open, windows with a content view and a first responder, views loaded from interface
// files, buttons clicked from code, and a pasteboard that keeps what was set. A window that is
// shown prints its views on the console.
using System;
using System.Collections.Generic;
using System.Threading;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder ()
		{
		}

		public NSResponder (IntPtr handle) : base (handle)
		{
		}

		public NSResponder (NSCoder coder) : base (coder)
		{
		}
	}

	[Register ("NSView")]
	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();
		NSView superview;
		internal NSWindow window;

		public NSView ()
		{
		}

		public NSView (IntPtr handle) : base (handle)
		{
		}

		public NSView (NSCoder coder) : base (coder)
		{
		}

		public NSWindow Window {
			get { return superview != null ? superview.Window : window; }
		}

		public NSView [] Subviews {
			get { return subviews.ToArray (); }
		}

		public void AddSubview (NSView view)
		{
			view.superview = this;
			subviews.Add (view);
		}

		internal virtual string Describe ()
		{
			return GetType ().Name;
		}

		internal void Print (string indent)
		{
			Console.WriteLine (indent + Describe ());
			foreach (var v in subviews)
				v.Print (indent + "  ");
		}
	}

	[Register ("NSTextField")]
	public class NSTextField : NSView
	{
		string stringValue = string.Empty;

		// Like the toolkit's, the setter refuses null.
		public string StringValue {
			get { return stringValue; }
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				stringValue = value;
			}
		}

		// Selects the whole text, which makes the field its window's first responder.
		public void SelectText (NSObject sender)
		{
			Window?.MakeFirstResponder (this);
		}

		internal override string Describe ()
		{
			return "[" + StringValue + "]";
		}
	}

	[Register ("NSButton")]
	public class NSButton : NSView
	{
		public string Title { get; set; } = string.Empty;

		public event EventHandler Activated;

		public void PerformClick (NSObject sender)
		{
			Activated?.Invoke (this, EventArgs.Empty);
		}

		internal override string Describe ()
		{
			return "(" + Title + ")";
		}
	}

	public class NSViewController : NSResponder
	{
		readonly string nibName;
		readonly NSBundle bundle;
		NSView view;

		public NSViewController (IntPtr handle) : base (handle)
		{
		}

		public NSViewController (NSCoder coder) : base (coder)
		{
		}

		public NSViewController (string nibName, NSBundle bundle)
		{
			this.nibName = nibName;
			this.bundle = bundle;
		}

		// Loads the interface file the first time it is asked for.
		public NSView View {
			get {
				if (view == null && nibName != null)
					bundle.LoadNib (nibName, this);
				return view;
			}
			set { view = value; }
		}
	}

	public class NSWindow : NSResponder
	{
		NSView contentView = new NSView ();
		bool visible;

		public NSWindow ()
		{
			contentView.window = this;
		}

		public NSWindowController WindowController { get; internal set; }

		public NSResponder FirstResponder { get; private set; }

		public NSView ContentView {
			get { return contentView; }
			set {
				contentView.window = null;
				contentView = value;
				value.window = this;
				if (visible)
					Print ();
			}
		}

		public bool MakeFirstResponder (NSResponder responder)
		{
			FirstResponder = responder;
			return true;
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
			var app = NSApplication.SharedApplication;
			lock (app.windows) {
				if (!visible)
					app.windows.Add (this);
				visible = true;
			}
			Print ();
		}

		public void Close ()
		{
			var app = NSApplication.SharedApplication;
			lock (app.windows) {
				app.windows.Remove (this);
				visible = false;
				Monitor.PulseAll (app.windows);
			}
		}

		void Print ()
		{
			Console.WriteLine ("window:");
			contentView.Print ("  ");
		}
	}

	public class NSWindowController : NSResponder
	{
		public NSWindowController (NSWindow window)
		{
			Window = window;
			window.WindowController = this;
		}

		public NSWindow Window { get; }
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void FinishedLaunching (NSObject notification)
		{
		}
	}

	public class NSApplication : NSResponder
	{
		public static readonly NSApplication SharedApplication = new NSApplication ();

		internal readonly List<NSWindow> windows = new List<NSWindow> ();

		public NSApplicationDelegate Delegate { get; set; }

		public NSWindow [] Windows {
			get {
				lock (windows)
					return windows.ToArray ();
			}
		}

		// Tells the delegate that the application has launched, then runs until no window is open.
		public static void Main (string [] args)
		{
			var app = SharedApplication;
			app.Delegate?.FinishedLaunching (app);
			lock (app.windows) {
				while (app.windows.Count > 0)
					Monitor.Wait (app.windows);
			}
		}
	}

	public class NSPasteboard : NSObject
	{
		public static readonly NSPasteboard GeneralPasteboard = new NSPasteboard ();

		readonly Dictionary<string, string> contents = new Dictionary<string, string> ();

		// Clears the pasteboard and declares the types that can be set next.
		public void DeclareTypes (string [] types, NSObject owner)
		{
			contents.Clear ();
			foreach (var t in types)
				contents [t] = null;
		}

		public bool SetStringForType (string value, string type)
		{
			if (!contents.ContainsKey (type))
				return false;
			contents [type] = value;
			return true;
		}

		public string GetStringForType (string type)
		{
			string value;
			contents.TryGetValue (type, out value);
			return value;
		}
	}
}
