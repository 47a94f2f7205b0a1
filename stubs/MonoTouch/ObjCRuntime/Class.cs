// Stands in for the iOS toolkit: native classes, one per managed toolkit or user type, kept in the method table library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MonoTouch.Foundation;

namespace MonoTouch.ObjCRuntime
{
	public class Class : INativeObject
	{
		static readonly object sync = new object ();
		static readonly Dictionary<IntPtr, Type> types = new Dictionary<IntPtr, Type> ();
		static readonly Dictionary<Type, IntPtr> handles = new Dictionary<Type, IntPtr> ();
		static readonly Dictionary<string, IntPtr> named = new Dictionary<string, IntPtr> ();

		/// <summary>
		/// Looking up a name makes a native class only for a managed NSObject subclass found by
		/// that name, and registers it on first use. The real toolkit asks the Objective-C runtime,
		/// where framework classes already exist.
		/// </summary>
		public Class (string name)
		{
			Handle = Lookup (name);
		}

		public Class (Type type)
		{
			Handle = Register (type);
		}

		public Class (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		/// <summary>
		/// A handle this stub did not register gives null.
		/// </summary>
		public string Name {
			get {
				var t = GetType (Handle);
				return t == null ? null : GetName (t);
			}
		}

		public IntPtr SuperClass {
			get { return Native.standin_class_get_super (Handle); }
		}

		internal static string GetName (Type type)
		{
			var reg = (RegisterAttribute)Attribute.GetCustomAttribute (type, typeof (RegisterAttribute), false);
			if (reg != null && reg.Name != null)
				return reg.Name;
			return type.Assembly == typeof (Class).Assembly ? type.Name : type.FullName;
		}

		internal static Type GetType (IntPtr handle)
		{
			lock (sync) {
				Type t;
				types.TryGetValue (handle, out t);
				return t;
			}
		}

		internal static IntPtr Register (Type type)
		{
			if (type == null || !typeof (NSObject).IsAssignableFrom (type))
				return IntPtr.Zero;
			lock (sync) {
				IntPtr h;
				if (handles.TryGetValue (type, out h))
					return h;
				var super = type == typeof (NSObject) ? IntPtr.Zero : Register (type.BaseType);
				h = Native.standin_class_new (super);
				handles [type] = h;
				types [h] = type;
				var name = GetName (type);
				if (!named.ContainsKey (name))
					named [name] = h;
				Runtime.AddMethods (type, h);
				return h;
			}
		}

		static IntPtr Lookup (string name)
		{
			lock (sync) {
				IntPtr h;
				if (named.TryGetValue (name, out h))
					return h;
			}
			var type = FindType (name);
			return type == null ? IntPtr.Zero : Register (type);
		}

		internal static Type FindType (string name)
		{
			var own = typeof (Class).Assembly.GetTypes ().FirstOrDefault (t => t.Name == name && typeof (NSObject).IsAssignableFrom (t));
			if (own != null)
				return own;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies ()) {
				if (asm.IsDynamic)
					continue;
				Type[] all;
				try {
					all = asm.GetTypes ();
				} catch (System.Reflection.ReflectionTypeLoadException e) {
					all = e.Types.Where (t => t != null).ToArray ();
				}
				var found = all.FirstOrDefault (t => typeof (NSObject).IsAssignableFrom (t) && GetName (t) == name);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	static class Native
	{
		const string Lib = "libobjc-standin.so";

		[DllImport (Lib)]
		internal static extern IntPtr standin_class_new (IntPtr super);
		[DllImport (Lib)]
		internal static extern IntPtr standin_class_get_super (IntPtr cls);
		[DllImport (Lib)]
		internal static extern void standin_class_add_method (IntPtr cls, IntPtr sel, IntPtr imp, int classMethod);
		[DllImport (Lib)]
		internal static extern IntPtr class_getInstanceMethod (IntPtr cls, IntPtr sel);
		[DllImport (Lib)]
		internal static extern IntPtr class_getClassMethod (IntPtr cls, IntPtr sel);
		[DllImport (Lib)]
		internal static extern IntPtr method_getImplementation (IntPtr method);
	}
}
