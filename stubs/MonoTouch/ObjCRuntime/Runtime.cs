// Stands in for the iOS toolkit: handles of objects, message sending by [Export] selector, and the swizzlable method table.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.ObjCRuntime
{
	delegate IntPtr ImpId (IntPtr self, IntPtr sel);
	delegate void ImpVoid (IntPtr self, IntPtr sel);
	delegate IntPtr ImpArg (IntPtr self, IntPtr sel, IntPtr arg);

	public static class Runtime
	{
		class Pending
		{
			public Type Type;
			public List<Action<NSObject>> Actions = new List<Action<NSObject>> ();
		}

		static readonly Dictionary<IntPtr, WeakReference> objects = new Dictionary<IntPtr, WeakReference> ();
		static readonly Dictionary<IntPtr, Pending> pending = new Dictionary<IntPtr, Pending> ();
		static readonly Dictionary<IntPtr, Pending> adopting = new Dictionary<IntPtr, Pending> ();
		static readonly NSObject[] recent = new NSObject [64];
		static long next, recentIndex;
		static int sweepAt = 1024;

		/// <summary>
		/// A handle is known here only if a managed object registered it, or if it was allocated
		/// here and not yet adopted. Any other handle, or one whose object was collected, gives
		/// null, whereas the real toolkit makes a managed peer for any live native object.
		/// </summary>
		public static NSObject GetNSObject (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			Type type;
			lock (objects) {
				WeakReference w;
				if (objects.TryGetValue (handle, out w))
					return (NSObject)w.Target;
				Pending p;
				if (!pending.TryGetValue (handle, out p))
					return null;
				type = p.Type;
			}
			return (NSObject)Activator.CreateInstance (type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle }, null);
		}

		internal static IntPtr Register (NSObject obj, IntPtr handle)
		{
			lock (objects) {
				WeakReference w;
				if (handle == IntPtr.Zero)
					handle = NewHandle ();
				else if (objects.TryGetValue (handle, out w) && w.IsAlive)
					return handle;
				Pending p;
				if (pending.TryGetValue (handle, out p)) {
					pending.Remove (handle);
					adopting [handle] = p;
				}
				objects [handle] = new WeakReference (obj);
				if (objects.Count > sweepAt) {
					foreach (var dead in objects.Where (e => !e.Value.IsAlive).Select (e => e.Key).ToList ())
						objects.Remove (dead);
					sweepAt = Math.Max (1024, objects.Count * 2);
				}
				return handle;
			}
		}

		// Runs the messages an allocated handle received before its managed object existed.
		internal static void Adopted (NSObject obj)
		{
			Pending p;
			lock (objects) {
				if (!adopting.TryGetValue (obj.Handle, out p))
					return;
				adopting.Remove (obj.Handle);
			}
			foreach (var action in p.Actions)
				action (obj);
		}

		/// <summary>
		/// Handles come from a counter in steps of 16 (16, 32, 48, and so on) and point at no
		/// native memory, unlike real object handles.
		/// </summary>
		static IntPtr NewHandle ()
		{
			return (IntPtr)(Interlocked.Increment (ref next) * 16);
		}

		// Keeps recently returned objects alive while only their handle is held, as an autorelease pool would.
		static IntPtr Keep (NSObject obj)
		{
			if (obj == null)
				return IntPtr.Zero;
			recent [Interlocked.Increment (ref recentIndex) % recent.Length] = obj;
			return obj.Handle;
		}

		internal static IntPtr ToHandle (object value)
		{
			if (value == null)
				return IntPtr.Zero;
			if (value is IntPtr)
				return (IntPtr)value;
			if (value is NSObject)
				return Keep ((NSObject)value);
			if (value is INativeObject)
				return ((INativeObject)value).Handle;
			if (value is string)
				return Keep (new NSString ((string)value));
			return (IntPtr)Convert.ToInt64 (value);
		}

		internal static Type ClassOf (IntPtr handle)
		{
			lock (objects) {
				WeakReference w;
				var target = objects.TryGetValue (handle, out w) ? w.Target : null;
				if (target != null)
					return target.GetType ();
				Pending p;
				return pending.TryGetValue (handle, out p) ? p.Type : null;
			}
		}

		// Message sending: the receiver's member that carries [Export] with the selector's name is called.
		internal static object Send (IntPtr receiver, IntPtr sel, params object[] args)
		{
			var name = Selector.GetName (sel);
			if (name == null)
				throw new ArgumentException ("Unknown selector handle");
			var cls = Class.GetType (receiver);
			if (cls != null)
				return SendToClass (receiver, cls, name, args);
			var type = ClassOf (receiver);
			if (type == null)
				throw new ArgumentException ("Unknown receiver for " + name);
			switch (name) {
			case "class":
				return Class.Register (type);
			case "respondsToSelector:":
				return Responds (type, Selector.GetName ((IntPtr)args [0]), false);
			case "init":
				return CallImp (Class.Register (type), "init", false, receiver);
			}
			var method = FindExport (type, name, false);
			if (method == null)
				throw new InvalidOperationException (string.Format ("Unrecognized selector '{0}' sent to an instance of {1}", name, type.Name));
			NSObject obj;
			lock (objects) {
				WeakReference w;
				Pending p;
				obj = objects.TryGetValue (receiver, out w) ? (NSObject)w.Target : null;
				// A message to an allocated handle whose managed object does not exist yet is
				// queued and returns the receiver, where a real object would run it at once.
				if (obj == null && pending.TryGetValue (receiver, out p)) {
					p.Actions.Add (o => Invoke (method, o, args));
					return receiver;
				}
			}
			return Invoke (method, obj, args);
		}

		static object SendToClass (IntPtr receiver, Type type, string name, object[] args)
		{
			switch (name) {
			case "alloc":
				return Alloc (type);
			case "class":
				return receiver;
			case "respondsToSelector:":
				return Responds (type, Selector.GetName ((IntPtr)args [0]), true);
			case "instancesRespondToSelector:":
				return Responds (type, Selector.GetName ((IntPtr)args [0]), false);
			}
			var method = FindExport (type, name, true);
			if (method != null)
				return Invoke (method, null, args);
			// A factory such as buttonWithType: makes an instance of the receiving class and applies the instance member of that name to it.
			method = FindExport (type, name, false);
			if (method == null)
				throw new InvalidOperationException (string.Format ("Unrecognized selector '{0}' sent to class {1}", name, type.Name));
			var handle = Alloc (type);
			lock (objects)
				pending [handle].Actions.Add (o => Invoke (method, o, args));
			return handle;
		}

		static IntPtr Alloc (Type type)
		{
			lock (objects) {
				var handle = NewHandle ();
				pending [handle] = new Pending { Type = type };
				return handle;
			}
		}

		static bool Responds (Type type, string name, bool classMethod)
		{
			if (name == null)
				return false;
			if (name == "class" || name == "respondsToSelector:" || (classMethod ? name == "alloc" || name == "instancesRespondToSelector:" : name == "init"))
				return true;
			return FindExport (type, name, classMethod) != null;
		}

		static readonly Dictionary<Tuple<Type, string, bool>, MethodInfo> exports = new Dictionary<Tuple<Type, string, bool>, MethodInfo> ();

		/// <summary>
		/// Selectors map to managed members only: a method or property getter exported under that
		/// name, or, for a property exported as "title", its setter under "setTitle:". Misses are
		/// cached as null too.
		/// </summary>
		static MethodInfo FindExport (Type type, string name, bool isStatic)
		{
			var key = Tuple.Create (type, name, isStatic);
			lock (exports) {
				MethodInfo found;
				if (exports.TryGetValue (key, out found))
					return found;
				var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
				for (var t = type; t != null && found == null; t = t.BaseType) {
					foreach (var m in t.GetMethods (flags)) {
						var e = (ExportAttribute)Attribute.GetCustomAttribute (m, typeof (ExportAttribute), false);
						if (e != null && e.Selector == name)
							found = m;
					}
					foreach (var p in t.GetProperties (flags)) {
						var e = (ExportAttribute)Attribute.GetCustomAttribute (p, typeof (ExportAttribute), false);
						if (e == null || e.Selector == null)
							continue;
						if (e.Selector == name)
							found = p.GetGetMethod (true);
						else if (name == "set" + char.ToUpperInvariant (e.Selector [0]) + e.Selector.Substring (1) + ":")
							found = p.GetSetMethod (true);
					}
				}
				exports [key] = found;
				return found;
			}
		}

		static object Invoke (MethodInfo method, object target, object[] args)
		{
			var ps = method.GetParameters ();
			var values = new object [ps.Length];
			for (int i = 0; i < ps.Length; i++)
				values [i] = FromNative (args [i], ps [i].ParameterType);
			try {
				return method.Invoke (target, values);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				throw;
			}
		}

		static object FromNative (object value, Type type)
		{
			if (value is IntPtr && type != typeof (IntPtr)) {
				var h = (IntPtr)value;
				if (type == typeof (Selector))
					return h == IntPtr.Zero ? null : new Selector (Selector.GetName (h));
				if (type == typeof (Class))
					return new Class (h);
				if (type == typeof (string)) {
					var o = GetNSObject (h);
					return o == null ? null : o.ToString ();
				}
				return GetNSObject (h);
			}
			if (type.IsEnum)
				return Enum.ToObject (type, value);
			if (value != null && type.IsPrimitive && value.GetType () != type)
				return Convert.ChangeType (value, type);
			return value;
		}

		// The method table: the toolkit's own implementations of the selectors a program may swizzle.
		class TableEntry
		{
			public Type Type;
			public string Selector, Member;
			public bool ClassMethod;
			public Delegate Default, Override;
		}

		static readonly List<Delegate> keepAlive = new List<Delegate> ();
		static readonly TableEntry[] table = {
			new TableEntry { Type = typeof (NSObject), Selector = "init", Default = new ImpId ((self, sel) => self) },
			new TableEntry { Type = typeof (UIViewController), Selector = "loadView", Member = "LoadView", Default = new ImpVoid (UIViewController.LoadViewImp), Override = new ImpVoid (UIViewController.LoadViewImp) },
			new TableEntry { Type = typeof (UIImageView), Selector = "image", Member = "Image", Default = new ImpId (UIImageView.StoredImageImp), Override = new ImpId (UIImageView.ImageImp) },
			new TableEntry { Type = typeof (UIImage), Selector = "imageNamed:", ClassMethod = true, Default = new ImpArg (UIImage.ImageNamedImp) },
			new TableEntry { Type = typeof (UIImage), Selector = "imageWithContentsOfFile:", ClassMethod = true, Default = new ImpArg (UIImage.ImageWithContentsOfFileImp) },
			new TableEntry { Type = typeof (UIImage), Selector = "initWithContentsOfFile:", Default = new ImpArg (UIImage.InitWithContentsOfFileImp) },
		};

		internal static void AddMethods (Type type, IntPtr cls)
		{
			// Only selectors listed in the table get a native implementation. For a subclass, an
			// entry with a Member gets its Override only when the subclass itself declares that
			// member, overriding the toolkit's own.
			foreach (var e in table) {
				Delegate imp = null;
				if (type == e.Type)
					imp = e.Default;
				else if (e.Member != null && e.Type.IsAssignableFrom (type)) {
					var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					var prop = type.GetProperty (e.Member, flags);
					var m = prop != null ? prop.GetGetMethod (true) : type.GetMethod (e.Member, flags, null, Type.EmptyTypes, null);
					if (m != null && m.GetBaseDefinition ().DeclaringType == e.Type)
						imp = e.Override;
				}
				if (imp == null)
					continue;
				lock (keepAlive)
					keepAlive.Add (imp);
				Native.standin_class_add_method (cls, Selector.GetHandle (e.Selector), Marshal.GetFunctionPointerForDelegate (imp), e.ClassMethod ? 1 : 0);
			}
		}

		static readonly Dictionary<IntPtr, Delegate> imps = new Dictionary<IntPtr, Delegate> ();

		// Calls the implementation the method table holds now, which a program may have replaced.
		internal static IntPtr CallImp (IntPtr cls, string selector, bool classMethod, IntPtr self, params object[] args)
		{
			var sel = Selector.GetHandle (selector);
			var method = classMethod ? Native.class_getClassMethod (cls, sel) : Native.class_getInstanceMethod (cls, sel);
			var ptr = Native.method_getImplementation (method);
			if (ptr == IntPtr.Zero)
				throw new InvalidOperationException ("No implementation of " + selector);
			Delegate imp;
			lock (imps) {
				if (!imps.TryGetValue (ptr, out imp)) {
					var type = args.Length == 1 ? typeof (ImpArg) : selector == "loadView" ? typeof (ImpVoid) : typeof (ImpId);
					imps [ptr] = imp = Marshal.GetDelegateForFunctionPointer (ptr, type);
				}
			}
			var all = new object [2 + args.Length];
			all [0] = self;
			all [1] = sel;
			args.CopyTo (all, 2);
			try {
				var r = imp.DynamicInvoke (all);
				return r == null ? IntPtr.Zero : (IntPtr)r;
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				throw;
			}
		}
	}
}
