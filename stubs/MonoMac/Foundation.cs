// Stand-in for the Mac UI toolkit's Foundation layer: class registration, outlets, and the bundle
// that loads an interface file (an XML file "<name>.xml" beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MonoMac.AppKit;

namespace MonoMac.Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public class OutletAttribute : Attribute
	{
	}

	public class NSCoder
	{
	}

	public class NSObject : IDisposable
	{
		public NSObject ()
		{
		}

		public NSObject (IntPtr handle)
		{
		}

		public NSObject (NSCoder coder)
		{
		}

		public virtual void AwakeFromNib ()
		{
		}

		public void Dispose ()
		{
		}
	}

	public class NSBundle : NSObject
	{
		public static readonly NSBundle MainBundle = new NSBundle (AppDomain.CurrentDomain.BaseDirectory);

		readonly string path;

		NSBundle (string path)
		{
			this.path = path;
		}

		// Creates the views the file describes (element name = registered class name, nested
		// elements = subviews, "outlet" = the owner's property to connect, other attributes =
		// properties), then sends AwakeFromNib to them and to the owner.
		internal NSView LoadNib (string nibName, NSObject owner)
		{
			var made = new List<NSObject> ();
			var root = Load (XDocument.Load (Path.Combine (path, nibName + ".xml")).Root, owner, made);
			((NSViewController) owner).View = root;
			foreach (var o in made)
				o.AwakeFromNib ();
			owner.AwakeFromNib ();
			return root;
		}

		static NSView Load (XElement element, NSObject owner, List<NSObject> made)
		{
			var type = new [] { owner.GetType ().Assembly, typeof (NSObject).Assembly }
				.SelectMany (a => a.GetTypes ())
				.FirstOrDefault (t => t.GetCustomAttributes<RegisterAttribute> (false).Any (r => r.Name == element.Name.LocalName));
			if (type == null)
				throw new InvalidOperationException ("Unknown class in interface file: " + element.Name.LocalName);

			var coderCtor = type.GetConstructor (new [] { typeof (NSCoder) });
			var view = (NSView) (coderCtor != null ? coderCtor.Invoke (new object [] { new NSCoder () }) : Activator.CreateInstance (type));
			made.Add (view);

			foreach (var a in element.Attributes ()) {
				if (a.Name.LocalName == "outlet")
					owner.GetType ().GetProperty (a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (owner, view);
				else
					type.GetProperty (a.Name.LocalName).SetValue (view, a.Value);
			}
			foreach (var child in element.Elements ())
				view.AddSubview (Load (child, owner, made));
			return view;
		}
	}
}
