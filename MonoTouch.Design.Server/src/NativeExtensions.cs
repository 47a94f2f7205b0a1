/*
 * Extension helpers that reach the Objective-C runtime directly, mostly through raw objc_msgSend
 * calls with cached selectors, to read or set private or version-dependent UIKit state, build
 * native objects, and replace method implementations. Selector-based helpers such as
 * InvokeIfSupported and RespondsToSelector check a native selector before calling, so the same
 * code can run on older systems. The swizzling helpers look up a class or instance method and hand
 * it to SwizzleCore, which installs a managed delegate as the new implementation. The replacement
 * delegate also gets the previous implementation, so it can forward to it. Smaller geometry, color
 * and view-tree helpers support the same UI code.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.CoreGraphics;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
  /// <summary>
  /// Native signature of an implementation that takes one pointer-sized argument after the receiver
  /// and selector and returns a pointer-sized value.
  /// </summary>
  public delegate nint IMP1 (nint id, nint sel, nint arg1);
  /// <summary>
  /// Receives the implementation that was replaced as its first argument, so it can forward the
  /// call or wrap it.
  /// </summary>
  public delegate nint ReplacementMethod1 (IMP1 original, nint id, nint sel, nint arg1);

  /// <summary>
  /// Native signature of a void implementation with three pointer-sized arguments after the
  /// receiver and selector.
  /// </summary>
  public delegate void IMP3 (nint id, nint sel, nint arg1, nint arg2, nint arg3);
  public delegate void ReplacementMethod3 (IMP3 original, nint id, nint sel, nint arg1, nint arg2, nint arg3);

  public static class NativeExtensions
  {
    /// <summary>
    /// Every runtime import below binds to this library.
    /// </summary>
    const string LIB_OBJC = "/usr/lib/libobjc.dylib";
    /// <summary>
    /// The same native function is declared with several delegate types, so the marshaller turns a
    /// managed delegate into a function pointer and the old pointer back into a callable delegate
    /// of the matching shape.
    /// </summary>
    [DllImport(LIB_OBJC, EntryPoint="method_setImplementation")]
    static extern IntPtr method_setImplementation (IntPtr method, IntPtr imp);
    [DllImport(LIB_OBJC, EntryPoint="method_setImplementation")]
    static extern IMP0 method_setImplementation (IntPtr method, IMP0 imp);
    [DllImport(LIB_OBJC, EntryPoint="method_setImplementation")]
    static extern IMP1 method_setImplementation (IntPtr method, IMP1 imp);
    [DllImport(LIB_OBJC, EntryPoint="method_setImplementation")]
    static extern IMP3 method_setImplementation (IntPtr method, IMP3 imp);
    [DllImport(LIB_OBJC, EntryPoint="method_getImplementation")]
    static extern IntPtr method_getImplementation (IntPtr method);
    [DllImport(LIB_OBJC, EntryPoint="class_getClassMethod")]
    static extern IntPtr class_getClassMethod (IntPtr cls, IntPtr sel);
    [DllImport(LIB_OBJC, EntryPoint="class_getInstanceMethod")]
    static extern IntPtr class_getInstanceMethod (IntPtr cls, IntPtr sel);

    /// <summary>
    /// Used only as a target for InvokeOnMainThread in SafeInvokeOnMainThread.
    /// </summary>
    static readonly NSObject invoker = new NSObject();
    /// <summary>
    /// Native class objects looked up by name once, then used as receivers for class-level
    /// messages.
    /// </summary>
    static readonly Class uiColor = new Class ("UIColor");
    static readonly Class uiTableViewCell = new Class ("UITableViewCell");

    public delegate void IMP0 (IntPtr id, IntPtr sel);
    public delegate void ReplacementMethod0 (IMP0 original, IntPtr id, IntPtr sel);

    /// <summary>
    /// Selectors registered once and reused. Names ending in a colon take one argument per colon.
    /// </summary>
    public class Selectors
    {
      public static readonly Selector
        alloc = new Selector ("alloc"),
        init = new Selector ("init"),
        @class = new Selector ("class"),
        release = new Selector ("release"),
        style = new Selector ("style"),
        view = new Selector ("view"),
        _frameOfBarButtonItem = new Selector ("_frameOfBarButtonItem:"),
        _titleView = new Selector ("_titleView"),
        initWithFrameReuseIdentifier = new Selector ("initWithFrame:reuseIdentifier:"),
        hidesAccessoryWhenEditing = new Selector ("hidesAccessoryWhenEditing"),
        setHidesAccessoryWhenEditing = new Selector ("setHidesAccessoryWhenEditing:"),
        _systemColorName = new Selector ("_systemColorName"),
        statusBarWindow = new Selector ("statusBarWindow"),
        setOrientationAnimated = new Selector ("setOrientation:animated:"),
        respondsToSelector = new Selector ("respondsToSelector:"),
        instancesRespondToSelector = new Selector ("instancesRespondToSelector:"),
        infoViewForSegment = new Selector ("infoViewForSegment:"),
        buttonWithType = new Selector ("buttonWithType:")
      ;
    }

    public static bool IsDeclaredInMonoTouch (this Type type)
    {
      // Compares the assembly's full display name exactly, so an assembly with any other name,
      // version or token gives false.
      return type.Assembly.FullName == "monotouch, Version=0.0.0.0, Culture=neutral, PublicKeyToken=84e04ff9cfb79065";
    }

    public static bool IsDeclaredInMonoTouch (this MemberInfo member)
    {
      return IsDeclaredInMonoTouch (member.DeclaringType);
    }

    /// <summary>
    /// Sends alloc and then init. The handle comes back with a +1 retain, which the caller owns and
    /// must release.
    /// </summary>
    public static IntPtr AllocInit (this Class klass)
    {
      var allocated = Messaging.IntPtr_objc_msgSend (klass.Handle, Selectors.alloc.Handle);
      return Messaging.IntPtr_objc_msgSend (allocated, Selectors.init.Handle);
    }

    public static IntPtr ButtonWithType (this Class klass, UIButtonType type)
    {
      return Messaging.IntPtr_objc_msgSend_int (klass.Handle, Selectors.buttonWithType.Handle, (int)type);
    }

    /// <summary>
    /// Asks the object for its runtime class instead of using its managed type, so a native
    /// subclass is reported as itself.
    /// </summary>
    public static Class GetNativeClass (this INativeObject obj)
    {
      return new Class (Messaging.IntPtr_objc_msgSend (obj.Handle, Selectors.@class.Handle));
    }

    public static bool InstancesRespondTo (this Class klass, Selector sel)
    {
      return klass.InstancesRespondTo (sel.Handle);
    }

    public static bool InstancesRespondTo (this Class klass, IntPtr sel)
    {
      return Messaging.bool_objc_msgSend_IntPtr (klass.Handle, Selectors.instancesRespondToSelector.Handle, sel);
    }

    public static bool RespondsToSelector (this INativeObject obj, Selector sel)
    {
      return obj.RespondsToSelector (sel.Handle);
    }

    public static bool RespondsToSelector (this INativeObject obj, IntPtr sel)
    {
      return Messaging.bool_objc_msgSend_IntPtr (obj.Handle, Selectors.respondsToSelector.Handle, sel);
    }

    /// <summary>
    /// Runs the call only if the receiver answers the selector exported by the called method.
    /// Otherwise nothing happens.
    /// </summary>
    public static void InvokeIfSupported<TObj> (this TObj obj, Expression<Action<TObj>> lambda)
      where TObj : INativeObject
    {
      if (obj.Supports (lambda))
        lambda.Compile ().Invoke (obj);
    }

    public static TResult InvokeIfSupported<TObj, TResult> (
        this TObj obj,
        Expression<Func<TObj, TResult>> lambda,
        [Optional] TResult @default)
      where TObj : INativeObject
    {
      return obj.Supports (lambda)
        ? lambda.Compile ().Invoke (obj)
        : @default;
    }

    static bool Supports (this INativeObject obj, LambdaExpression lambda)
    {
      // Only a direct method call is accepted. A property access is a member expression and throws
      // NotSupportedException here.
      var body = lambda.Body as MethodCallExpression;
      if (body == null)
        throw new NotSupportedException (lambda.Body.NodeType.ToString ());
      var export = (ExportAttribute)Attribute.GetCustomAttribute (body.Method, typeof (ExportAttribute), true);
      if (export == null)
        throw new ArgumentException ("Member is not exported to ObjC");
      // Uses the Export selector if one is set, and the managed method name otherwise.
      var sel = new Selector (export.Selector ?? body.Method.Name);
      return RespondsToSelector (obj, sel);
    }

    public static bool IsSupported (this PropertyInfo prop)
    {
      // Without a Since attribute, the answer comes from a sibling property named "Weak" plus this
      // name, checked the same way. For example, Delegate defers to WeakDelegate. If there is no
      // such sibling the answer is true.
      var since = (SinceAttribute)Attribute.GetCustomAttribute (prop, typeof (SinceAttribute), true);
      if (since == null) {
        var weak = prop.DeclaringType.GetProperty ("Weak" + prop.Name);
        return weak == null || weak.IsSupported ();
      }
      return UIDevice.CurrentDevice.CheckSystemVersion (since.Major, since.Minor);
    }

    public static UIColor GetSystemColor (this string name)
    {
      // The name is sent as a class-method selector to UIColor, for example "redColor". The result
      // is null when UIColor does not respond to it.
      var sel = Selector.GetHandle (name);
      return uiColor.RespondsToSelector (sel)
        ? new UIColor (Messaging.IntPtr_objc_msgSend (uiColor.Handle, sel))
        : null;
    }

    public static string GetSystemColorName (this UIColor color)
    {
      // A nil reply becomes null, so colors without a system name give null.
      var str = Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (color.Handle,  Selectors._systemColorName.Handle));
      return str == null ? null : str.ToString ();
    }

    public static UIColor ToUIColor (this Tuple<float, float, float, float> color)
    {
      return new UIColor (color.Item1, color.Item2, color.Item3, color.Item4);
    }

    public static CGColor ToCGColor (this Tuple<float, float, float, float> color)
    {
      return new CGColor (color.Item1, color.Item2, color.Item3, color.Item4);
    }

    public static bool CanGetRGBA (this UIColor color)
    {
      // Only RGB and monochrome color spaces are treated as readable as RGBA components. Pattern,
      // CMYK and others give false.
      switch (color.CGColor.ColorSpace.Model) {
      case CGColorSpaceModel.RGB:
      case CGColorSpaceModel.Monochrome:
        return true;
      default:
        return false;
      }
    }

    public static UITableViewCell UITableViewCellWithFrameReuseIdentifier (this RectangleF frame, string reuseIdentifier)
    {
      // The cell is built with alloc and initWithFrame:reuseIdentifier:, and a null identifier is
      // passed as nil.
      var handle = Messaging.IntPtr_objc_msgSend_RectangleF_IntPtr (Messaging.IntPtr_objc_msgSend (uiTableViewCell.Handle,
                                                                                 Selectors.alloc.Handle),
                                                  Selectors.initWithFrameReuseIdentifier.Handle,
                                                  frame,
                                                  reuseIdentifier == null ? IntPtr.Zero : new NSString (reuseIdentifier).Handle);
      // The managed wrapper takes its own reference to the handle. The release below then balances
      // the alloc, leaving the wrapper as owner.
      var cell = new UITableViewCell (handle);
      Messaging.void_objc_msgSend (handle, Selectors.release.Handle);
      return cell;
    }

    public static UITableViewCellStyle GetCellStyle (this UITableViewCell cell)
    {
      return (UITableViewCellStyle)
        Messaging.int_objc_msgSend (cell.Handle, Selectors.style.Handle);
    }

    public static bool GetHidesAccessoryWhenEditing (this UITableViewCell cell)
    {
      return Messaging.bool_objc_msgSend (cell.Handle, Selectors.hidesAccessoryWhenEditing.Handle);
    }

    public static void SetHidesAccessoryWhenEditing (this UITableViewCell cell, bool value)
    {
      Messaging.void_objc_msgSend_bool (cell.Handle, Selectors.setHidesAccessoryWhenEditing.Handle, value);
    }

    public static UIView GetInfoViewForSegment (this UISegmentedControl control, int index)
    {
      return (UIView)Runtime.GetNSObject (
        Messaging.IntPtr_objc_msgSend_int (control.Handle, Selectors.infoViewForSegment.Handle, index));
    }

    public static RectangleF GetFrameOfBarButtonItem (this UIToolbar bar, UIBarButtonItem item)
    {
      RectangleF rect;
      // The rectangle comes back through the struct-return send variant, written into rect.
      Messaging.RectangleF_objc_msgSend_stret_IntPtr (out rect, bar.Handle, Selectors._frameOfBarButtonItem.Handle, item.Handle);
      return rect;
    }

    public static UIWindow GetStatusBarWindow (this UIApplication app)
    {
      // The selector is checked first, so systems without statusBarWindow give null instead of a
      // failed message.
      if (!Messaging.bool_objc_msgSend_IntPtr (app.Handle, Selectors.respondsToSelector.Handle, Selectors.statusBarWindow.Handle))
        return null;

      var windowHandle = Messaging.IntPtr_objc_msgSend (app.Handle, Selectors.statusBarWindow.Handle);
      return windowHandle == IntPtr.Zero
        ? null
        : (UIWindow)Runtime.GetNSObject (windowHandle);
    }

    public static void TryHideStatusClockView (this UIApplication app)
    {
      var window = app.GetStatusBarWindow ();
      if (window != null) {
        // Walks a fixed chain of private class names down to the time item. If any link is
        // missing, nothing is hidden.
        var clock = window.FindSubview ("UIStatusBar", "UIStatusBarForegroundView", "UIStatusBarTimeItemView");
        if (clock != null)
          clock.Hidden = true;
      }
    }

    public static void SetOrientation (this UIDevice device, UIDeviceOrientation orientation, bool animated)
    {
      Messaging.void_objc_msgSend_int_bool (device.Handle, Selectors.setOrientationAnimated.Handle, (int)orientation, animated);
    }

    public static UIView FindSubview (this UIView view, params string[] classNames)
    {
      // Each name matches one level deeper. The first subview that matches is followed, with no
      // backtracking to its siblings. With no names, the view itself is returned.
      return FindSubview (view, ((IEnumerable<string>)classNames).GetEnumerator ());
    }

    static UIView FindSubview (UIView view, IEnumerator<string> classNames)
    {
      if (!classNames.MoveNext ())
        return view;

      foreach (var subview in view.Subviews) {
        // Matches on the description text. For example, a description starting with
        // "<UIStatusBar:" matches the name UIStatusBar, and that also covers exact class names
        // only.
        if (subview.ToString ().StartsWith ("<" + classNames.Current + ":"))
          return FindSubview (subview, classNames);
      }
      return null;
    }

    public static UIView ReplaceWith (this UIView first, UIView second)
    {
      // The frame is copied even when first has no superview. In that case second is not inserted
      // anywhere.
      second.Frame = first.Frame;
      if (first.Superview != null) {
        // Second is added before first is removed, so it goes on top of the superview's existing
        // subviews, not into first's old position.
        first.Superview.AddSubview (second);
        first.RemoveFromSuperview ();
      }
      return second;
    }

    public static UIImage ToImage (this Stream stream)
    {
      using (var data = NSData.FromStream (stream))
        return UIImage.LoadFromData (data);
    }

    public static UIView GetTitleView (this UINavigationItem item)
    {
      return (UIView) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (item.Handle, Selectors._titleView.Handle));
    }

    public static UIView GetView (this UITabBarItem item)
    {
      return (UIView) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (item.Handle, Selectors.view.Handle));
    }

    public static UIView GetView (this UIBarButtonItem item)
    {
      return (UIView) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (item.Handle, Selectors.view.Handle));
    }

    /// <summary>
    /// type must be "top" or "bottom", otherwise the constructor throws NotSupportedException.
    /// </summary>
    public static IUILayoutSupport CreateLayoutGuide (this UIViewController vc, string type)
    {
      return new LayoutGuideWrapper (vc, type);
    }

    /// <summary>
    /// Stands in for the view controller's layout guides. From iOS 7 it wraps the native guide.
    /// Before that it uses a zero-size placeholder view added to the controller's view.
    /// </summary>
    class LayoutGuideWrapper : IUILayoutSupport
    {
      /// <summary>
      /// At most one of these two fields is set, depending on the system version.
      /// </summary>
      Lazy<UIView> view;
      Lazy<IUILayoutSupport> native;

      /// <summary>
      /// The placeholder view always reports a length of 0.
      /// </summary>
      public float Length { get { return native == null ? 0 : native.Value.Length; } }
      /// <summary>
      /// Reading Handle forces the lazy value. For the placeholder, that is when the view is
      /// created and added as a subview.
      /// </summary>
      public IntPtr Handle { get { return view == null ? native.Value.Handle : view.Value.Handle; } }

      public LayoutGuideWrapper (UIViewController vc, string type)
      {
        var useGuide = UIDevice.CurrentDevice.CheckSystemVersion (7, 0);
        switch (type) {
        case "top":
          if (!useGuide)
            view = new Lazy<UIView> (() => {
              // Pinned to the top-left corner by a flexible right and bottom margin.
              var guide = new UIView (new RectangleF (0, 0, 0, 0)) { 
                AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleBottomMargin,
                TranslatesAutoresizingMaskIntoConstraints = true,
              };
              vc.View.AddSubview (guide);
              return guide;
            });
          else
            native = new Lazy<IUILayoutSupport> (() => vc.TopLayoutGuide);
          break;
        case "bottom":
          if (useGuide)
            native = new Lazy<IUILayoutSupport> (() => vc.BottomLayoutGuide);
          else
            view = new Lazy<UIView> (() => {
              // Placed at the current bottom edge, y = bounds height. With a flexible top margin
              // it stays on that edge when the view resizes.
              var guide = new UIView (new RectangleF (0, vc.View.Bounds.Height, 0, 0)) { 
                AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin,
                TranslatesAutoresizingMaskIntoConstraints = true,
              };
              vc.View.AddSubview (guide);
              return guide;
            });
          break;
        default:
          throw new NotSupportedException ("Layout guide type: " + type);
        }
      }

      public void Dispose ()
      {
        // nothing to do
      }
    }

    /// <summary>
    /// Runs the action on the main thread and rethrows on the calling thread any exception it
    /// raised. This depends on InvokeOnMainThread waiting for the delegate to finish before the
    /// check below.
    /// </summary>
    public static void SafeInvokeOnMainThread (Action action)
    {
      Exception exception = null;
      invoker.InvokeOnMainThread (delegate {
        try {
          action ();
        }
        catch (Exception ex) {
          exception = ex;
        }
      });

      if (exception != null)
        throw exception;
    }

    public static PointF Center (this RectangleF rect)
    {
      // For example, (10, 20, 100, 50) gives the center (60, 45).
      return new PointF (rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }

    public static PointF Round (this PointF point)
    {
      // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
      return new PointF ((float)Math.Round (point.X), (float)Math.Round (point.Y));
    }

    public static SizeF Round (this SizeF size)
    {
      return new SizeF ((float)Math.Round (size.Width), (float)Math.Round (size.Height));
    }

    public static RectangleF Round (this RectangleF rect)
    {
      return new RectangleF (rect.Location.Round (), rect.Size.Round ());
    }

    /// <summary>
    /// Shrinks each side by dx or dy. For example, x 0 and width 100 with dx 10 give x 10 and width
    /// 80. Negative values grow the rectangle.
    /// </summary>
    public static RectangleF Inset (this RectangleF rect, float dx, float dy)
    {
      return new RectangleF (
        rect.X + dx, rect.Y + dy, rect.Width - dx * 2, rect.Height - dy * 2);
    }

    /// <summary>
    /// Makes the managed override of sel behave like the nearest base implementation. It does this
    /// by copying the implementation of the first ancestor declared in the monotouch assembly into
    /// the override's method entry.
    /// </summary>
    public static void RemoveOverride (this Type type, Selector sel)
    {
      var klass = new Class (type);
      var overrideMethod = class_getInstanceMethod (klass.Handle, sel.Handle);
      // The selector must already have an instance method on this class, otherwise
      // MissingMethodException is thrown.
      if (overrideMethod == IntPtr.Zero)
        throw new MissingMethodException (string.Format (
          "Class '{0}' doesn't have instance method '{1}'", klass.Name, sel.Name));

      // Walks the managed base types and native superclasses in step. This only ends at a type
      // from the monotouch assembly, so type must derive from one.
      do {
        type = type.BaseType;
        klass = new Class (klass.SuperClass);
      } while (!type.IsDeclaredInMonoTouch ());
      var baseMethod = class_getInstanceMethod (klass.Handle, sel.Handle);
      // If the ancestor has no method for sel, or resolves to the same method entry, nothing is
      // changed.
      if (baseMethod == IntPtr.Zero || baseMethod == overrideMethod)
        return;
      method_setImplementation (overrideMethod, method_getImplementation (baseMethod));
    }

    /// <summary>
    /// Returns false, and changes nothing, when the class has no class method for sel. Otherwise it
    /// installs the replacement and returns true.
    /// </summary>
    public static bool SwizzleClassMethod (this Class klass, IntPtr sel, ReplacementMethod1 replacement)
    {
      var method = class_getClassMethod (klass.Handle, sel);
      if (method != IntPtr.Zero) {
        SwizzleCore (method, replacement);
        return true;
      }
      return false;
    }
    public static bool SwizzleClassMethod (this Class klass, IntPtr sel, ReplacementMethod3 replacement)
    {
      var method = class_getClassMethod (klass.Handle, sel);
      if (method != IntPtr.Zero) {
        SwizzleCore (method, replacement);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The instance-method overloads behave like the class-method ones: false when the method is
    /// missing, true once the replacement is installed.
    /// </summary>
    public static bool SwizzleInstanceMethod (this Class klass, IntPtr sel, ReplacementMethod0 replacement)
    {
      var method = class_getInstanceMethod (klass.Handle, sel);
      if (method != IntPtr.Zero) {
        SwizzleCore (method, replacement);
        return true;
      }
      return false;
    }
    public static bool SwizzleInstanceMethod (this Class klass, IntPtr sel, ReplacementMethod1 replacement)
    {
      var method = class_getInstanceMethod (klass.Handle, sel);
      if (method != IntPtr.Zero) {
        SwizzleCore (method, replacement);
        return true;
      }
      return false;
    }
    public static bool SwizzleInstanceMethod (this Class klass, IntPtr sel, ReplacementMethod3 replacement)
    {
      var method = class_getInstanceMethod (klass.Handle, sel);
      if (method != IntPtr.Zero) {
        SwizzleCore (method, replacement);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The lambda captures the local original. It is filled only after method_setImplementation
    /// returns the previous implementation, and later calls forward through it.
    /// </summary>
    static void SwizzleCore (IntPtr methodHandle, ReplacementMethod0 replacement)
    {
      IMP0 original = null;
      var replacementNative = new IMP0 ((id, sel) => replacement (original, id, sel));
      // The native runtime holds only a function pointer. The GC handle keeps the delegate
      // reachable so that pointer stays valid.
      GCHandle.Alloc (replacementNative, GCHandleType.Normal);
      original = method_setImplementation (methodHandle, replacementNative);
    }
    static void SwizzleCore (IntPtr methodHandle, ReplacementMethod1 replacement)
    {
      IMP1 original = null;
      var replacementNative = new IMP1 ((id, sel, arg1) => replacement (original, id, sel, arg1));
      GCHandle.Alloc (replacementNative, GCHandleType.Normal);
      original = method_setImplementation (methodHandle, replacementNative);
    }
    static void SwizzleCore (IntPtr methodHandle, ReplacementMethod3 replacement)
    {
      IMP3 original = null;
      var replacementNative = new IMP3 ((id, sel, arg1, arg2, arg3) => replacement (original, id, sel, arg1, arg2, arg3));
      GCHandle.Alloc (replacementNative, GCHandleType.Normal);
      original = method_setImplementation (methodHandle, replacementNative);
    }
  }
}
