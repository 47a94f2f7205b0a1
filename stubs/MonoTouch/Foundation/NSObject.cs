// Stands in for the iOS toolkit: the root object, with its handle, main-thread calls and description.
using System;
using System.Collections.Generic;
using System.Threading;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.Foundation
{
	public delegate void NSAction ();

	public class NSObject : INativeObject, IDisposable
	{
		IntPtr handle;

		public NSObject ()
		{
			handle = Runtime.Register (this, IntPtr.Zero);
		}

		public NSObject (IntPtr handle)
		{
			this.handle = Runtime.Register (this, handle);
			Runtime.Adopted (this);
		}

		public IntPtr Handle {
			get { return handle; }
		}

		public virtual void AwakeFromNib ()
		{
		}

		public void InvokeOnMainThread (NSAction action)
		{
			MainLoop.Invoke (action);
		}

		public override string ToString ()
		{
			return string.Format ("<{0}: 0x{1:x}>", Class.GetName (GetType ()), (long)handle);
		}

		public void Dispose ()
		{
			Dispose (true);
		}

		protected virtual void Dispose (bool disposing)
		{
		}

		[Export ("isEqual:")]
		bool IsEqualTo (NSObject other)
		{
			return Equals (other);
		}

		[Export ("hash")]
		int Hash ()
		{
			return GetHashCode ();
		}

		[Export ("retain")]
		void Retain ()
		{
		}

		[Export ("release")]
		void Release ()
		{
		}
	}

	// The main-thread loop that UIApplication.Main runs and InvokeOnMainThread posts to.
	static class MainLoop
	{
		static readonly Queue<Action> queue = new Queue<Action> ();
		static Thread thread;

		internal static void Run (Action first)
		{
			thread = Thread.CurrentThread;
			first ();
			while (true) {
				Action next;
				lock (queue) {
					while (queue.Count == 0)
						Monitor.Wait (queue);
					next = queue.Dequeue ();
				}
				next ();
			}
		}

		internal static void Invoke (NSAction action)
		{
			if (thread == null || thread == Thread.CurrentThread) {
				action ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEvent (false)) {
				lock (queue) {
					queue.Enqueue (() => {
						try {
							action ();
						} catch (Exception e) {
							error = e;
						} finally {
							done.Set ();
						}
					});
					Monitor.Pulse (queue);
				}
				done.WaitOne ();
			}
			if (error != null)
				throw error;
		}
	}
}
