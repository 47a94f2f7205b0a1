// Stands in for the iOS toolkit: the typed message-send entry points.
using System;
using System.Drawing;

namespace MonoTouch.ObjCRuntime
{
	/// <summary>
	/// Unlike the native objc_msgSend, each entry point goes through Runtime.Send to a managed
	/// [Export] member and converts the boxed result, so only selectors that some managed member
	/// exports can be sent.
	/// </summary>
	public static class Messaging
	{
		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return Runtime.ToHandle (Runtime.Send (receiver, selector));
		}

		public static IntPtr IntPtr_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1)
		{
			return Runtime.ToHandle (Runtime.Send (receiver, selector, arg1));
		}

		public static IntPtr IntPtr_objc_msgSend_RectangleF_IntPtr (IntPtr receiver, IntPtr selector, RectangleF arg1, IntPtr arg2)
		{
			return Runtime.ToHandle (Runtime.Send (receiver, selector, arg1, arg2));
		}

		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return Convert.ToBoolean (Runtime.Send (receiver, selector));
		}

		public static bool bool_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1)
		{
			return Convert.ToBoolean (Runtime.Send (receiver, selector, arg1));
		}

		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return Convert.ToInt32 (Runtime.Send (receiver, selector));
		}

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			Runtime.Send (receiver, selector);
		}

		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1)
		{
			Runtime.Send (receiver, selector, arg1);
		}

		public static void void_objc_msgSend_int_bool (IntPtr receiver, IntPtr selector, int arg1, bool arg2)
		{
			Runtime.Send (receiver, selector, arg1, arg2);
		}

		public static void RectangleF_objc_msgSend_stret_IntPtr (out RectangleF retval, IntPtr receiver, IntPtr selector, IntPtr arg1)
		{
			retval = (RectangleF)Runtime.Send (receiver, selector, arg1);
		}
	}
}
