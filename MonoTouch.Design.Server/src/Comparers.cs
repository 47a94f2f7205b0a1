/*
 * Equality comparers that match Cocoa objects by native Objective-C equality instead of by managed
 * reference. The NSObject comparer messages isEqual: and hash on the native handles. The UIColor
 * comparer compares RGBA components when both colors expose them, and otherwise hands off to the
 * NSObject comparer.
 */
using System;
using System.Collections.Generic;

using MonoTouch.UIKit;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.Design {
	public static class Comparers {
		private class NSObjectComparer : IEqualityComparer <NSObject> {
			static readonly Selector isEqual = new Selector ("isEqual:");
			static readonly Selector hash = new Selector ("hash");
			public bool Equals (NSObject x, NSObject y)
			{
				if (x == null)
					return y == null;

				if (y == null)
					return false;

				// Sends isEqual: to x with y as the argument, so the native class decides what
				// counts as equal.
				return Messaging.bool_objc_msgSend_IntPtr (x.Handle, isEqual.Handle, y.Handle);
			}

			public int GetHashCode (NSObject obj)
			{
				if (obj == null)
					throw new ArgumentNullException ("obj");
				
				return Messaging.int_objc_msgSend (obj.Handle, hash.Handle);
			}
		}
		public static readonly IEqualityComparer <NSObject> NSObject = new NSObjectComparer ();

		class UIColorComparer : IEqualityComparer <UIColor> {
			public bool Equals (UIColor one, UIColor two)
			{
				if (one == null)
					return two == null;
				
				if (two == null)
					return false;
				
				if (one.CanGetRGBA () && two.CanGetRGBA ()) {
					float r1, g1, b1, a1, r2, g2, b2, a2;
					one.GetRGBA (out r1, out g1, out b1, out a1);
					two.GetRGBA (out r2, out g2, out b2, out a2);
					return (r1 == r2) && (g1 == g2) && (b1 == b2) && (a1 == a2);
				} else {
					return Comparers.NSObject.Equals (one, two);
				}
			}
			
			public int GetHashCode (UIColor obj)
			{
				if (obj == null)
					throw new ArgumentNullException ("obj");
				
				if (obj.CanGetRGBA ()) {
					float r, b, g, a;
					obj.GetRGBA (out r, out g, out b, out a);
					// The truncating casts turn each component in 0..1 into 0 or 1; for example
					// r=0.5, g=1, b=0, a=1 gives 0^1^0^1 = 0.
					return (int)r ^ (int)g ^ (int)b ^ (int)a;
				} else {
					return Comparers.NSObject.GetHashCode (obj);
				}
			}
		}
		
		public static readonly IEqualityComparer <UIColor> UIColor = new UIColorComparer ();
	}	
}
