/*
 * Builds live UIKit objects from parsed interface XML (xibs, storyboards, scenes, single
 * controllers or views), renders them in an offscreen window and copies the resulting native
 * frames, baselines and intrinsic sizes back into the designer models. Object creation goes
 * through the InstantiateNativeObject override, which resolves custom classes and swaps loadView
 * on view-controller classes. Type-specific ParseElement overloads then push XML values into the
 * native objects. Parse drives the rest in order: base parsing, outlet wiring, window display,
 * rendering of each controller or view, frame refresh, and constraint-conflict matching. The
 * static SwizzledViews map is shared between creation, the "view" element handler and the
 * replacement loadView, and it is reset at the start of every Parse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using MonoTouch.Design.Server;
using MonoTouch.Foundation;
using MonoTouch.GLKit;
using MonoTouch.MapKit;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using MonoTouch.iAd;
using Stopwatch = System.Diagnostics.Stopwatch;
using Environment = System.Environment;
using ExportAttribute = MonoTouch.Foundation.ExportAttribute;

namespace MonoTouch.Design
{
	public class ServerParser : Parser
	{
		/// <summary>
		/// Holds the MonoTouch-declared base classes whose loadView has already been replaced, so
		/// that each native class is swizzled only once however many managed subclasses reach it.
		/// </summary>
		static HashSet<Type> SwizzledViewControllers = new HashSet<Type> ();
		/// <summary>
		/// Maps each controller built by the static InstantiateNativeObject to the view its
		/// loadView should return. It is seeded with null at creation, and a parsed "view" element
		/// overwrites the entry. SwizzledLoadView reads it: a missing key runs the native loadView,
		/// a null value yields a placeholder, and any other value is installed as the controller's
		/// view.
		/// </summary>
		public static Dictionary<UIViewController, UIView> SwizzledViews = new Dictionary<UIViewController, UIView> ();
		/// <summary>
		/// Built once from every public static TypeInstantiators method that takes a single
		/// ParseContext, keyed by its declared return type. InstantiateNativeObject looks up the
		/// effective type here before falling back to plain construction.
		/// </summary>
		static readonly Dictionary<Type, Func<ParseContext, object>> InstantiateObjectMethods = CreateInstantiateObjectMethods ();
		/// <summary>
		/// Built the same way from TypeParser, keyed by return type. The two-argument ParseFromXml
		/// uses it as a value converter when the base parser does not handle a type.
		/// </summary>
		static readonly Dictionary<Type, Func<ParseContext, object>> XmlTypeConverters = CreateXmlTypeConverters ();
		/// <summary>
		/// Caches, per runtime type, the property values gathered from the first instance of that
		/// type, so later instances of the same type skip gathering.
		/// </summary>
		static Dictionary<Type, SerializableDictionary<string>> defaultValueCache = new Dictionary<Type, SerializableDictionary<string>> ();

		/// <summary>
		/// Gates the iOS 7 differences below: window tint, the 20-point controller frame shift, the
		/// insetFor6xAndEarlier frame correction and date-picker handling.
		/// </summary>
		public static bool AtLeastiOS7 {
			get { return UIDevice.CurrentDevice.CheckSystemVersion (7, 0); }
		}

		public ServerParser ()
		{
		}

		/// <summary>
		/// Walks up from the given type to the first ancestor declared in MonoTouch and swizzles
		/// loadView on that native class. For example, a managed subclass of UITableViewController
		/// swizzles UITableViewController. The check is repeated after the loop because the walk
		/// can end at object or null without finding such a class. HashSet.Add returns false for a
		/// class that was already swizzled, which skips the second swizzle.
		/// </summary>
		static void SwizzleViewController (Type viewControllerType)
		{
			Type t = viewControllerType;
			while (t != null && t != typeof (object) && !t.IsDeclaredInMonoTouch ())
				t = t.BaseType;
			if (t != null && t.IsDeclaredInMonoTouch () && SwizzledViewControllers.Add (t)) {
				var cls = new Class (t);
				// The replacement delegate is created lazily and kept in a static field, so every
				// swizzled class receives the same delegate instance.
				if (_swizzledLoadView == null)
					_swizzledLoadView = SwizzledLoadView;
				cls.SwizzleInstanceMethod (Selector.GetHandle ("loadView"), _swizzledLoadView);
			}
		}

		static NativeExtensions.ReplacementMethod0 _swizzledLoadView;

		/// <summary>
		/// Stands in for the native loadView of swizzled classes. Controllers registered with a
		/// view get that view. Controllers registered with null get a labelled placeholder built
		/// from the type name: "UIPageViewController" loses its "UI" prefix and "ViewController"
		/// suffix and becomes "Page View Controller". Split-view and table controllers are labelled
		/// "Detail" and "Table". A name lacking either affix is kept whole, so
		/// "UINavigationController" becomes "UINavigationController View Controller".
		/// </summary>
		static void SwizzledLoadView (NativeExtensions.IMP0 originalLoadView, IntPtr id, IntPtr sel)
		{
			UIView view;
			var controller = (UIViewController)Runtime.GetNSObject (id);
			if (SwizzledViews.TryGetValue (controller, out view)) {
				if (view == null) {
					if (controller is GLKViewController)
						view = new GLKPlaceholderView ("GLKit View Controller", PlaceholderStyle.ViewController);
					else {
						var name = controller.GetType ().Name;
						if (name.StartsWith ("UI", StringComparison.Ordinal) && name.EndsWith ("ViewController", StringComparison.Ordinal)) {
							name = name.Substring (2);
							name = name.Substring (0, name.Length - "ViewController".Length);
						}
						if (controller is UISplitViewController)
							name = "Detail";
						if (controller is UITableViewController)
							name = "Table";
						name += " View Controller";
						view = new PlaceholderView (name, PlaceholderStyle.ViewController, null, null);
					}
				}
				if (view == null)
					originalLoadView (id, sel);
				else
					controller.View = view;
			} else {
				// Controllers absent from the map, such as ones created outside the static
				// InstantiateNativeObject or before the map was last cleared, keep the native
				// loadView behaviour.
				originalLoadView (id, sel);
			}
		}

		/// <summary>
		/// Compiles each qualifying method into a Func so that later calls avoid reflection Invoke.
		/// Expression.Convert boxes value-type results into object. Two qualifying methods with the
		/// same return type would make Dictionary.Add throw while the static fields are being
		/// initialised.
		/// </summary>
		static Dictionary<Type, Func<ParseContext, object>> CreateInstantiateObjectMethods ()
		{
			var ret = new Dictionary<Type, Func<ParseContext, object>> ();
			foreach (var method in typeof (TypeInstantiators).GetMethods (BindingFlags.Public|BindingFlags.Static)) {
				ParameterInfo[] pinfos = method.GetParameters ();
				if (pinfos.Length == 1 && pinfos [0].ParameterType == typeof (ParseContext)) {
					var parameter = Expression.Parameter (typeof (ParseContext), "a");
					var callExpression = Expression.Convert(Expression.Call (null, method, parameter), typeof(object));
					var methodToRun = Expression.Lambda <Func<ParseContext, object>> (callExpression,
					                                                parameter).Compile ();
					ret.Add (method.ReturnType, methodToRun);
				}
			}
			return ret;
		}

		static Dictionary<Type, Func<ParseContext, object>> CreateXmlTypeConverters ()
		{
			var ret = new Dictionary<Type, Func<ParseContext, object>> ();
			foreach (var method in typeof (TypeParser).GetMethods (BindingFlags.Public|BindingFlags.Static)) {
				ParameterInfo[] pinfos = method.GetParameters ();
				if (pinfos.Length == 1 && pinfos [0].ParameterType == typeof (ParseContext)) {
					var parameter = Expression.Parameter (typeof (ParseContext), "a");
					var callExpression = Expression.Convert(Expression.Call (null, method, parameter), typeof(object));
					var methodToRun = Expression.Lambda <Func<ParseContext, object>> (callExpression,
					                                                parameter).Compile ();
					ret.Add (method.ReturnType, methodToRun);
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns true for null so that callers skip gathering, and true for any type already
		/// present in defaultValueCache.
		/// </summary>
		protected bool HasGatheredPropertyValues (object value)
		{
			return value == null || defaultValueCache.ContainsKey (value.GetType ());
		}

		/// <summary>
		/// Returns an empty, uncached dictionary for null. Otherwise the first instance of each
		/// runtime type fills the cache through the matching PropertyGatherer overload: view,
		/// controller, gesture recognizer or bar item, checked in that order. A type that matches
		/// none of these still caches an empty dictionary, so it is never gathered again.
		/// </summary>
		protected override SerializableDictionary<string> GatherPropertyValues (object value)
		{
			if (value == null)
				return new SerializableDictionary<string> ();
			SerializableDictionary<string> ret;
			if (!defaultValueCache.TryGetValue (value.GetType (), out ret)) {
				ret = new SerializableDictionary<string> ();
				if (value is UIView)
					PropertyGatherer.Gather ((UIView)value, ret);
				else if (value is UIViewController)
					PropertyGatherer.Gather ((UIViewController)value, ret);
				else if (value is UIGestureRecognizer)
					PropertyGatherer.Gather ((UIGestureRecognizer)value, ret);
				else if (value is UIBarItem)
					PropertyGatherer.Gather ((UIBarItem)value, ret);
				defaultValueCache [value.GetType ()] = ret;
			}
			return ret;
		}

		protected override PropertyInfo XmlPropertyToClrProperty (object target, string xmlProperty)
		{
			return ServerTypeSystem.XmlPropertyToClrProperty (target.GetType (), xmlProperty);
		}

		protected override object XmlToEnum (Type enumType, string value)
		{
			return ServerTypeSystem.XmlToEnum (enumType, value);
		}
		
		/// <summary>
		/// Resolves the customClass attribute first. The element's own local name must still map to
		/// a CLR type, or the parse fails before the custom class is used. When the custom class
		/// resolves to null or is absent, the element type is used instead.
		/// </summary>
		protected override bool ParseFromXml (ParseContext context, out object result)
		{
			Type customClass = null;
			string customClassAttribute = context.AsXElement.AttributeOrDefault ("customClass", null);
			if (!String.IsNullOrWhiteSpace (customClassAttribute))
				customClass = ((CustomClassManager)context.CustomClassManager).ToType (customClassAttribute);

			Type type;
			if (!ServerTypeSystem.XmlTypeToClrType (context.LocalName, out type)) {
				result = null;
				return false;
			}
			if (customClass == null)
				customClass = type;

			return ParseFromXml (context, customClass, out result);
		}

		/// <summary>
		/// Lets the base parser try first, then falls back to a TypeParser converter keyed by the
		/// exact type. Converter exceptions are logged with the type and then rethrown to the
		/// caller.
		/// </summary>
		protected override bool ParseFromXml (ParseContext context, Type type, out object result)
		{
			if (base.ParseFromXml (context, type, out result))
				return true;
			
			Func<ParseContext, object> instantiate = null;
			try {
				if (XmlTypeConverters.TryGetValue (type, out instantiate)) {
					result = instantiate (context);
					return true;
				}
			} catch (Exception e) {
				LoggingService.LogError ("Error in type parser for: {0}{1}{2}", type, Environment.NewLine, e);
				throw;
			}
			
			result = null;
			return false;
		}

		public override object Parse (ParseContext context)
		{
			// Cleared before base.Parse because InstantiateNativeObject registers every new
			// controller during that call. Clearing afterwards would drop the current
			// registrations, and not clearing would keep controllers from the previous parse.
			SwizzledViews.Clear ();
			var stopwatch = Stopwatch.StartNew ();
			// Creates the native objects and runs the ParseElement hooks. This sets
			// context.ModelObject and fills SwizzledViews, and the branches below depend on both.
			object result = base.Parse (context);
			var xib = context.ModelObject as Xib;
			var story = context.ModelObject as Storyboard;
			var scene = context.ModelObject as Scene;
			var proxiedView = context.ModelObject as ProxiedView;
			var vc = context.ModelObject as ProxiedViewController;
			var uiObject = context.ModelObject as ProxiedUiKitObject;
			var matcher = new ConstraintModelMatcher ();

			// Outlets are wired for the first matching model kind only. A storyboard wires each
			// scene's controller, and a xib wires every UIKit-backed top-level object.
			if (xib != null) {
				foreach (var model in xib.Objects.OfType<ProxiedUiKitObject>())
					AttachOutlets (model, context);
			} else if (story != null) {
				foreach (var s in story.Scenes)
					AttachOutlets (s.ViewController, context);
			} else if (scene != null) {
				AttachOutlets (scene.ViewController, context);
			} else if (vc != null) {
				AttachOutlets (vc, context);
			} else if (uiObject != null) {
				AttachOutlets (uiObject, context);
			}
			
			// On iOS 7 and later the window tint follows the storyboard's tintColor element.
			// Documents that are not storyboards reset the tint to null, so a tint from an earlier
			// parse does not carry over.
			var window = (UIWindow)context.Window;
			if (AtLeastiOS7)
				window.TintColor = context.Storyboard is Storyboard ? (UIColor)((Storyboard)context.Storyboard).GlobalTintColor : null;
			// The window is made key and visible only while rendering. The finally block resigns
			// and hides it even when rendering throws.
			try {
				window.MakeKeyAndVisible ();
				
				// For a xib, top-level controllers are rendered before top-level views. The chain
				// below is independent of this block and handles the other model kinds.
				if (xib != null) {
					foreach (var model in xib.Objects.OfType<ProxiedViewController>())
						RenderTheViewController (model, context);
					foreach (var model in xib.Objects.OfType<ProxiedView>())
						RenderTheView (model, context);
				}
				if (story != null) {
					foreach (var s in story.Scenes)
						RenderTheScene (s, context);
				} else if (scene != null) {
					RenderTheScene (scene, context);
				} else if (vc != null) {
					RenderTheViewController (vc, context);
				} else if (proxiedView != null) {
					RenderTheView (proxiedView, context);
				} else if (uiObject != null) {
					// A plain UIKit object that is neither a view nor a controller receives only
					// the preflight step, with no layout or frame refresh.
					Renderer.Preflight (uiObject, true);
				}
			} finally {
				window.ResignKeyWindow ();
				window.Hidden = true;
			}

			// Conflict matching runs only for the root parse, and only when there is no storyboard
			// or the storyboard uses Auto Layout. The matcher is used only after rendering has
			// finished.
			if (context.IsRoot && (context.Storyboard == null || context.Storyboard.UseAutolayout)) {
				matcher.ParseLogsIfNecessary ();
				if (xib != null) {
					foreach (var model in xib.Objects) {
						var view = model as ProxiedView;
						if (view != null)
							matcher.MatchConflictsWithModel (view);
						var controller = model as ProxiedViewController;
						if (controller != null)
							matcher.MatchConflictsWithModel (controller.View);
					}
				} else if (story != null) {
					foreach (var s in story.Scenes) {
						if (s.ViewController != null) {
							matcher.MatchConflictsWithModel (s.ViewController.View);
						}
					}
				} else if (scene != null && scene.ViewController != null) {
					matcher.MatchConflictsWithModel (scene.ViewController.View);
				} else if (proxiedView != null) {
					matcher.MatchConflictsWithModel (proxiedView);
				} else {
					var controller = context.ModelObject as ProxiedViewController;
					if (controller != null)
						matcher.MatchConflictsWithModel (controller.View);
				}
			}
			
			stopwatch.Stop ();
			LoggingService.LogInfo ("Server parse took {0}ms", stopwatch.ElapsedMilliseconds);
			return result;
		}

		/// <summary>
		/// Records a rendering failure on the model instead of propagating it, so one failing
		/// top-level view does not stop the rest of Parse.
		/// </summary>
		void RenderTheView (ProxiedView view, ParseContext context)
		{
			try {
				RenderTheViewCore (view, context);
			} catch (Exception e) {
				view.SetError (e);
			}
		}
		
		/// <summary>
		/// Renders a standalone view. Its origin is saved before metrics and layout run, and the
		/// end of the method restores that origin on both Frame and ConstrainedFrame while keeping
		/// the sizes that layout produced. Frames are refreshed three times: after initial layout,
		/// after RecursiveRender, and after constraints are attached and laid out inside the
		/// constraint update phase.
		/// </summary>
		void RenderTheViewCore (ProxiedView view, ParseContext context)
		{
			var window = (UIWindow)context.Window;
			var uiview = view.ProxiedObject as UIView;
			var originalLocation = view.Frame.Location;
			if (uiview != null)
				originalLocation = uiview.Frame.Location;

			// Preflight application of simulated metrics to the context and view.
			// This is important for metrics stored in the view, as opposed to the
			// controller, during inter-scene rendering with segues. The main
			// controller for the segue needs to have a view with proper metrics
			// set before the rendering process begins so that UIStoryboardSegue
			// instances can render correctly.
			Renderer.Preflight (view);
			Renderer.ApplyMetrics (view.SimulatedMetrics, window, view, view.ProxiedObject);
			
			if (uiview != null) {
				try {
					// The root controller's view is laid out before the rendered view itself, and
					// a layout failure is recorded on the model rather than aborting the
					// rendering.
					window.RootViewController.View.SetNeedsLayout ();
					window.RootViewController.View.LayoutIfNeeded ();
					uiview.SetNeedsLayout ();
					uiview.LayoutIfNeeded ();
				} catch (Exception e) {
					view.SetError (e);
				}
			}
			RefreshFrames (view, context);

			RecursiveRender (window, view);
			RefreshFrames (view, context);

			// Passes no locked flag, so both locked and unlocked constraints are attached in a
			// single pass here, unlike the two passes used for controllers.
			AttachConstraints (view, context);
			using (ProxiedView.StartConstraintUpdatePhase ()) {
				try {
					if (uiview != null)
						uiview.LayoutIfNeeded ();
					RefreshFrames (view, context);
				} catch (Exception e) {
					view.SetError (e);
				}
			}
			RefreshIntrinsicContentSize (view);
			view.Frame = new RectangleF (originalLocation, view.Frame.Size);
			view.ConstrainedFrame = new RectangleF (originalLocation, view.ConstrainedFrame.Size);
		}

		/// <summary>
		/// For each outlet, scans every public and non-public instance property carrying an Export
		/// attribute. A property matches when its selector, or its name if no selector is set,
		/// equals the outlet's property. The destination id is looked up in context.Cache,
		/// placeholders are unwrapped to their ActualObject, and the first matching property whose
		/// destination is cached wins. Placeholder sources are skipped. Any exception stops the
		/// remaining outlets and is recorded on the model.
		/// </summary>
		static void AttachOutlets (ProxiedUiKitObject model, ParseContext context)
		{
			if (model == null || model.ProxiedObject == null)
				return;

			object val = model.ProxiedObject;
			if (val is IPlaceholder)
				return;
			var type = val.GetType ();
			try {
				foreach (var outlet in model.Outlets) {
					foreach (var prop in type.GetProperties (BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance)) {
						var exportAttr = prop.GetCustomAttribute<ExportAttribute> (true);
						if (exportAttr != null)
							if (outlet.Property == (exportAttr.Selector ?? prop.Name)) {
								object v;
								if (context.Cache.TryGetValue (outlet.Destination, out v)) {
									var placeholder = v as IPlaceholder;
									if (placeholder != null)
										v = placeholder.ActualObject;
									prop.SetValue (val, v);
									break;
								}
							}
					}
				}
			} catch (Exception e) {
				model.SetError (e);
			}
		}

		/// <summary>
		/// The scene and controller overloads forward to the view overload, passing the controller
		/// so that layout-guide constraints can be created against it.
		/// </summary>
		static void AttachConstraints (Scene scene, ParseContext context, bool locked)
		{
			if (scene != null)
				AttachConstraints (scene.ViewController, context, locked);
		}

		static void AttachConstraints (ProxiedViewController controller, ParseContext context, bool locked)
		{
			if (controller != null)
				AttachConstraints (controller.View, context, locked: locked, parentController: (UIViewController)controller.ProxiedObject);
		}

		/// <summary>
		/// Selects the model's constraints that involve no layout guide, match the locked filter
		/// (null accepts both), and already have a native constraint. With a controller,
		/// layout-guide constraints are appended and created on demand. The query is lazy, so
		/// ToArray is the point where that creation happens. Subviews recurse first, with this
		/// view's constraints passed as their parentConstraints, and the constraints are added to
		/// this view afterwards.
		/// </summary>
		static void AttachConstraints (ProxiedView view, ParseContext context, bool? locked = null, UIViewController parentController = null, NSLayoutConstraint[] parentConstraints = null)
		{
			if (view == null)
				return;
			var uiview = view.ProxiedObject as UIView;
			if (uiview == null)
				return;

			var s = view.Constraints.Where (c => !IsLayoutGuideInvolvedIn (context, c) && (!locked.HasValue || locked.Value == c.IsLocked));
			var selected = from c in s
				let nsConstraint = c.ProxiedObject as NSLayoutConstraint
				where nsConstraint != null
				select new { Constraint = c, NsConstraint = nsConstraint };
			var constraints = selected.Select (a => a.NsConstraint);
			
			if (parentController != null) {
				constraints = constraints.Concat (from c in view.Constraints
					where IsLayoutGuideInvolvedIn (context, c)
					where !locked.HasValue || locked.Value == c.IsLocked
					select CreateLayoutGuideConstraintIfNecessary (context, parentController, c));
			}

			var nsConstraints = constraints.ToArray ();
			// Autoresizing translation is turned off only when the model asks for that and some
			// constraint names this view. For example, a label constrained only by a constraint
			// stored on its superview still qualifies through parentConstraints. Only the
			// immediate parent's constraints are considered.
			if (!view.TranslatesAutoresizingMaskIntoConstraints && IsConstrained (uiview, nsConstraints, parentConstraints))
				uiview.TranslatesAutoresizingMaskIntoConstraints = false;

			foreach (var subview in view.Subviews)
				AttachConstraints (subview, context, locked, parentController, nsConstraints);

			if (nsConstraints.Length > 0)
				uiview.AddConstraints (nsConstraints);
		}

		static bool IsConstrained (UIView view, NSLayoutConstraint[] newConstraints, IEnumerable<NSLayoutConstraint> parentConstraints)
		{
			return newConstraints.Concat(parentConstraints ?? Enumerable.Empty<NSLayoutConstraint>())
			              .Any (c => c.FirstItem == view || c.SecondItem == view);
		}

		/// <summary>
		/// True when either item id resolves in the cache to an IUILayoutSupport object, that is a
		/// top or bottom layout guide.
		/// </summary>
		static bool IsLayoutGuideInvolvedIn (ParseContext context, Constraint c)
		{
			object layoutGuide;
			return ((c.FirstItem != null && context.Cache.TryGetValue (c.FirstItem, out layoutGuide) && layoutGuide is IUILayoutSupport)
			       || (c.SecondItem != null && context.Cache.TryGetValue (c.SecondItem, out layoutGuide) && layoutGuide is IUILayoutSupport));
		}

		/// <summary>
		/// Returns the existing native constraint when one is set. Otherwise it builds one from the
		/// cached items and the model's attribute, relation, multiplier and constant, then stores
		/// it on the model so that later passes reuse the same instance. An item id that is missing
		/// from the cache leaves that item null.
		/// </summary>
		static NSLayoutConstraint CreateLayoutGuideConstraintIfNecessary (ParseContext context, UIViewController controller, Constraint constraint)
		{
			if (constraint.ProxiedObject != null)
				return (NSLayoutConstraint)constraint.ProxiedObject;

			object firstLayoutGuide, secondLayoutGuide;
			context.Cache.TryGetValue (constraint.FirstItem, out firstLayoutGuide);
			context.Cache.TryGetValue (constraint.SecondItem, out secondLayoutGuide);
			var nsConstraint = NSLayoutConstraint.Create ((INativeObject)firstLayoutGuide, (NSLayoutAttribute)constraint.FirstAttribute,
				(NSLayoutRelation)constraint.Relation, (INativeObject)secondLayoutGuide, (NSLayoutAttribute)constraint.SecondAttribute, constraint.Multiplier, constraint.Constant);

			constraint.ProxiedObject = nsConstraint;
			return nsConstraint;
		}

		/// <summary>
		/// After the base class, it resolves the element type and a custom class. The custom class
		/// applies only when it needs no opt-in, or the element has renderAsXamCustomControl="YES".
		/// It must also derive from the element type; otherwise an InvalidCastException is recorded
		/// and cci is cleared, so the element type is built instead.
		/// </summary>
		protected override object InstantiateNativeObject (ParseContext context, out ProxiedException error)
		{
			var ret = base.InstantiateNativeObject (context, out error);
			if (ret != null)
				return ret;

			Type t = null;
			if (!ServerTypeSystem.XmlTypeToClrType (context.LocalName, out t) || t == null)
				return null;
			Type effectiveType = t;
			string customClass = context.AsXElement.AttributeOrDefault ("customClass", null);
			var manager = (CustomClassManager)context.CustomClassManager;
			var cci = manager.TryGetCustomClassInfo (customClass);
			if (cci != null)
				if (!cci.RequiresAttribute || context.AsXElement.AttributeOrDefault ("renderAsXamCustomControl", null) == "YES")
				{
					if (t.IsAssignableFrom (cci.Type))
					{
						effectiveType = cci.Type;
					}
					else
					{
						error = new ProxiedException(new InvalidCastException (string.Format ("Custom class of type '{0}' is not a subclass of '{1}'",
						                                                                      cci.Type.FullName, effectiveType.FullName)));
						cci = null;
					}
				}

			// The abstract collection-view layout base is replaced by the concrete flow layout so
			// that an instance can be created.
			if (effectiveType == typeof (UICollectionViewLayout))
				effectiveType = typeof (UICollectionViewFlowLayout);

			// The class is swizzled before any instance exists, so loadView is already replaced
			// when the new controller's view is first requested.
			if (typeof (UIViewController).IsAssignableFrom (effectiveType))
				SwizzleViewController (effectiveType);

			Func<ParseContext, object> instantiate;

			string id = context.AsXElement.GetId ();
			// An object already cached under this element's id is reused as is. TryGetValue resets
			// ret to null on a miss, so a new object is created only then.
			if (string.IsNullOrEmpty (id) || !context.Cache.TryGetValue (id, out ret)) {
				if (InstantiateObjectMethods.TryGetValue (effectiveType, out instantiate)) {
					try {
						ret = instantiate (context);
						// When the type has no cached defaults yet, a second, separate instance is
						// created only to feed GatherPropertyValues, so the object returned to the
						// parser is not the one inspected.
						if (!HasGatheredPropertyValues (ret))
							GatherPropertyValues (instantiate (context));
					} catch (Exception e) {
						LoggingService.LogError ("Could not create: {0}{1}{2}", effectiveType, Environment.NewLine, e);
						throw;
					}
				} else {
					try {
						// A static-constructor failure stored on the custom class info is rethrown
						// so that the catch block below turns it into the recorded error and a
						// fallback object.
						if (cci != null && cci.StaticCtorException != null)
							throw cci.StaticCtorException;

						ret = InstantiateNativeObject (context, effectiveType, cci);
						if (!HasGatheredPropertyValues (ret))
							GatherPropertyValues (InstantiateNativeObject (context, effectiveType, cci));

						var comp = ret as IComponent;
						if (comp != null)
							comp.Site = new DesignerSite ();
					} catch (Exception e) {
						// On failure the error is recorded and a fallback is built from the
						// element type t rather than the custom type. A plain UIView element
						// becomes an error placeholder labelled with the custom type name, and
						// other types use their instantiator or plain construction.
						error = new ProxiedException(e);
						if (t == typeof (UIView)) {
							ret = new PlaceholderView(effectiveType.Name, PlaceholderStyle.Error|PlaceholderStyle.CenterView, effectiveType);
						} else if (InstantiateObjectMethods.TryGetValue (t, out instantiate)) {
							ret = instantiate (context);
						} else {
							ret = InstantiateNativeObject (context, t, null);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Without custom class info, the type's parameterless constructor is used. With it, the
		/// native class must be registered in the Objective-C runtime; a zero handle raises
		/// NotSupportedException. UIButton subclasses whose element carries buttonType are created
		/// through buttonWithType:, other classes through alloc/init, and the managed wrapper is
		/// then built around that native handle. Every controller created here is registered in
		/// SwizzledViews with a null view.
		/// </summary>
		static object InstantiateNativeObject (ParseContext context, Type type, CustomClassInfo cci = null)
		{
			object ret;

			if (cci == null) {
				ret = Activator.CreateInstance (type);
			} else {
				var cls = new Class (type);
				if (cls.Handle == IntPtr.Zero)
					throw new NotSupportedException ("The designer does not support loading third-party Objective-C libraries.");

				IntPtr inst;
				type.RemoveOverride (NativeExtensions.Selectors.init);
				var buttonType = context.AsXElement.AttributeOrDefault ("buttonType", null);
				if (buttonType != null && type.IsSubclassOf (typeof (UIButton)))
					inst = cls.ButtonWithType (ServerTypeSystem.XmlToEnum<UIButtonType> (buttonType));
				else
					inst = cls.AllocInit ();
				ret = Activator.CreateInstance (type, inst);
			}
			if (ret is UIViewController)
				SwizzledViews.Add ((UIViewController)ret, null);

			return ret;
		}

		/// <summary>
		/// Map, web, GL and ad-banner views are shown as labelled placeholders instead of
		/// themselves. A window is replaced by an empty UIView, and every other view is returned
		/// unchanged.
		/// </summary>
		protected override object WrapViewForRendering (object view)
		{
			if (view is MKMapView)
				return new PlaceholderView ("Map View", PlaceholderStyle.CenterView, view.GetType (), view);
			else if (view is UIWebView)
				return new PlaceholderView ("Web View", PlaceholderStyle.CenterView, view.GetType (), view);
			else if (view is GLKView)
				return new GLKPlaceholderView ("GL View", PlaceholderStyle.CenterView);
			else if (view is ADBannerView)
				return new PlaceholderView ("Ad Banner View", PlaceholderStyle.CenterView, view.GetType (), view);
			else if (view is UIWindow)
				return new UIView ();

			return view;

		}

		/// <summary>
		/// Only logs the unknown property, so parsing of the element continues.
		/// </summary>
		protected override void ParseUnknownProperty (object result, ParseContext context)
		{
			LoggingService.LogError ("Could not find {0}.{1}", result.GetType (),
			                         context.LocalName);
		}

		/// <summary>
		/// Unlike unknown properties, an unknown element or attribute aborts the parse. The message
		/// names the element, then the attribute, and otherwise falls back to the raw XML object.
		/// </summary>
		protected override void ParseUnknownElement(ParseContext context)
		{
			if (context.AsXElement != null)
				throw new NotSupportedException(string.Format("Could not parse element '{0}'", context.AsXElement.Name.LocalName));
			if (context.AsXAttribute != null)
				throw new NotSupportedException(string.Format("Could not parse attribute '{0}'", context.AsXAttribute.Name.LocalName));
			throw new NotSupportedException(string.Format("Could not parse: {0}{1}", Environment.NewLine, context.XObject));
		}

		/// <summary>
		/// Treats the last models.Length subviews of the bar as the items, in order. The first pass
		/// sizes fixed spaces from their model widths. The second pass handles each run of space
		/// views: the available width is the left edge of the next item (or the bar width) minus
		/// the previous item's right edge and the run's fixed widths, split evenly and truncated to
		/// whole points. For example, with the previous item's right edge at 50, one fixed space of
		/// 10, two flexible spaces and the next item at 200, each flexible space gets 70.
		/// </summary>
		static void RefreshFramesForBarSubviews (UIView bar, ProxiedView[] models)
		{
			bar.LayoutIfNeeded ();
			var subviews = bar.Subviews.Skip (bar.Subviews.Length - models.Length).ToArray ();
			for (int i = 0; i < models.Length; i++) {
				if (subviews [i] is FixedSpaceView)
					subviews [i].Frame = new RectangleF (0, 0, ((ProxiedBarItem)models [i]).Width.GetValueOrDefault (), 0);
			}
			for (int i = 0; i < models.Length;) {
				if (subviews [i] is ProxiedBarSpaceView) {
					int j = i, flexible = 0;
					float fixedWidth = (i != 0 ? subviews [i - 1].Frame.Right : 0);
					for (; j < subviews.Length && subviews [j] is ProxiedBarSpaceView; j++)
						if (subviews [j] is FixedSpaceView)
							fixedWidth += subviews [j].Frame.Width;
						else if (subviews [j] is FlexibleSpaceView)
							flexible++;
					float availableWidth = (j != subviews.Length ? subviews [j].Frame.Left : bar.Frame.Width) - fixedWidth;
					for (int k = i; k < j; k++)
						if (subviews [k] is FlexibleSpaceView)
							subviews [k].Frame = new RectangleF (0, 0, (int)(availableWidth / flexible), 0);
					i = j;
				} else {
					i++;
				}
			}
			// Space views are placed right after the preceding subview and take the bar's height.
			// Continuing the example, they land at 50, 60 and 130, ending at 200. Each model takes
			// its subview's frame and adopts the subview as its native object when it has none.
			for (int i = 0; i < models.Length; i++) {
				UIView view = subviews [i];
				if (view is ProxiedBarSpaceView)
					view.Frame = new RectangleF (i != 0 ? subviews [i - 1].Frame.Right : 0, 0, view.Frame.Width, bar.Frame.Height);
				models [i].Frame = subviews [i].Frame;
				models [i].ProxiedObject = models [i].ProxiedObject ?? view;
			}
		}

		/// <summary>
		/// Gives collection-view cells, headers and footers a 1-point white layer border and
		/// returns the same view.
		/// </summary>
		static UIView AddWhiteBorder (object viewObject)
		{
			var view = (UIView) viewObject;
			view.Layer.BorderColor = UIColor.White.CGColor;
			view.Layer.BorderWidth = 1.0f;
			return view;
		}
		
		static void RenderTheScene (Scene scene, ParseContext context)
		{
			if (scene.ViewController != null)
				RenderTheViewController (scene.ViewController, context);
		}
		
		/// <summary>
		/// Records a controller rendering failure on its model, so the other scenes still render.
		/// </summary>
		static void RenderTheViewController (ProxiedViewController model, ParseContext context)
		{
			try {
				RenderTheViewControllerCore (model, context);
			} catch (Exception e) {
				model.SetError (e);
			}
		}

		/// <summary>
		/// Rendering sequence for a controller. First it loads the view through the swizzled
		/// loadView and shifts the frame on iOS 7. Then it attaches locked constraints, applies
		/// metrics (recomputed by the storyboard when there is one) and refreshes frames. Next come
		/// recursive rendering of the model tree, a controller render, another frame refresh,
		/// unlocked constraints, and a layout inside the constraint update phase. Intrinsic sizes
		/// are read last.
		/// </summary>
		static void RenderTheViewControllerCore (ProxiedViewController model, ParseContext context)
		{
			var metrics = model.SimulatedMetrics;
			var window = (UIWindow)context.Window;
			var viewController = (UIViewController)model.ProxiedObject;

			Renderer.Preflight (model);

			// viewController.View might throw an UnauthorizedAccessException. Push a dummy view if so
			try {
				// Reading View forces loadView to run. If it throws, a placeholder takes over as
				// the view and the native views of the model's subviews are moved onto it, so they
				// can still be rendered.
				GC.KeepAlive (viewController.View);
			} catch (Exception e) {
				model.SetError (e);
				viewController.View = new PlaceholderView (viewController.GetType ().Name, PlaceholderStyle.ViewController);
				if (model.View != null) {
					foreach (var subview in model.View.Subviews) {
						var uiSubview = (UIView) subview.ProxiedObject;
						if (uiSubview != null) {
							uiSubview.RemoveFromSuperview ();
							viewController.View.AddSubview (uiSubview);
						}
					}
				}
			}

			// On iOS 7 a view pushed down 20 points is moved back to the top and made 20 points
			// taller. For example, (0, 20, 320, 460) becomes (0, 0, 320, 480).
			if (AtLeastiOS7 && viewController.View != null) {
				RectangleF frame = viewController.View.Frame;
				if (frame.Y == 20) {
					frame.Y = 0;
					frame.Height += 20;
					viewController.View.Frame = frame;
				}
			}

			AttachConstraints (model, context, locked: true);

			if (context.Storyboard is Storyboard)
				metrics = ((Storyboard)context.Storyboard).CalculateMetrics (model);

			// Tab bar frames are refreshed before metrics are applied. Each "tab" segue's
			// destination controller that has a native object is added as a child controller.
			if (viewController is UITabBarController) {
				RefreshFrames (((ProxiedTabBarController)model).TabBar, context);
				if (context.Storyboard != null)
					foreach (var s in model.Segues.Where (s2 => s2.RichKind == "tab"))
					{
						var c = context.Storyboard.FindById (s.Destination) as ProxiedViewController;
						if (c != null && c.ProxiedObject is UIViewController)
							viewController.AddChildViewController ((UIViewController)c.ProxiedObject);
					}
			}

			Renderer.ApplyMetrics (metrics, window, model, viewController);
			RefreshFrames (model, context, metrics);
			if (model.View != null)
				RecursiveRender (window, model.View);
			Renderer.Render (metrics, window, model, viewController);

			RefreshFrames (model, context, metrics);

			AttachConstraints (model, context, locked: false);

			using (ProxiedView.StartConstraintUpdatePhase ()) {
				viewController.View.SetNeedsLayout ();
				viewController.View.LayoutIfNeeded ();
				RefreshFrames (model, context, metrics);
			}
			RefreshIntrinsicContentSize (model.View);
		}

		/// <summary>
		/// Copies controller-level frames into the model. The metrics argument must not be null,
		/// because its status bar entry is read directly. Layout-guide lengths are read only once
		/// the view is loaded. The view, the visible navigation bar and toolbar, the tab bar item
		/// and the navigation item all receive scene-relative frames from their native
		/// counterparts.
		/// </summary>
		static void RefreshFrames (ProxiedViewController model, ParseContext context, SimulatedMetricsContainer metrics)
		{
			if (model == null)
				return;

			model.StatusBarFrame = metrics.StatusBar == null ? RectangleF.Empty : UIApplication.SharedApplication.StatusBarFrame;

			var controller = (UIViewController)model.ProxiedObject;
			if (model.LayoutGuides != null && controller.IsViewLoaded) {
				foreach (var g in model.LayoutGuides)
					g.Length = ((IUILayoutSupport)g.ProxiedObject).Length;
			}
			if (model.View != null)
				FixFrameRelativeToScene (model.View, (UIView)model.View.ProxiedObject, context);

			if (model is ProxiedNavigationController) {
				var m = (ProxiedNavigationController)model;
				var c = (UINavigationController)controller;
				if (m.NavigationBar != null && !m.NavigationBarHidden)
					FixFrameRelativeToScene (m.NavigationBar, c.NavigationBar, context);
				if (m.Toolbar != null && !m.ToolbarHidden)
					FixFrameRelativeToScene (m.Toolbar, c.Toolbar, context);
			}
			if (model.TabBarItem != null && controller.TabBarController != null)
				FixFrameRelativeToScene (model.TabBarItem, controller.TabBarController.TabBar, context);
			if (model.NavigationItem != null && controller.NavigationController != null)
				FixFrameRelativeToScene (model.NavigationItem, controller.NavigationController.NavigationBar, context);
			// Toolbar items are taken from the controller's own navigation controller, or from the
			// controller itself when it is one. The items are pushed into the native toolbar
			// before their frames are computed, and each is then placed relative to the scene.
			var n = controller.NavigationController ?? controller as UINavigationController;
			if (n != null)
			{
				if (model.ToolbarItems != null && model.ToolbarItems.Count > 0) {
					n.Toolbar.SetItems ((from s in model.ToolbarItems select (UIBarButtonItem)s.ProxiedObject).ToArray (), animated: false);
					RefreshFramesForBarSubviews (n.Toolbar, model.ToolbarItems.ToArray ());
					foreach (ProxiedBarItem subview in model.ToolbarItems)
						FixFrameRelativeToScene (subview, n.Toolbar, context);
				}
			}		
		}

		/// <summary>
		/// Chooses the native view for the model: bar and tab items through GetView, a navigation
		/// item inside a navigation bar through the bar itself, or the UIView directly. It copies
		/// the frame and, when available, the baseline view's frame after laying it out. A non-zero
		/// contentOffset shifts the model's Y; for a scroll view with content offset 100, a subview
		/// at Y 150 is recorded at Y 50.
		/// </summary>
		static void RefreshFrames (ProxiedView view, ParseContext context, int contentOffset = 0)
		{
			UIView uiView = null;
			if (view == null)
				return;
			if (view.ProxiedObject is UITabBarItem) {
				uiView = ((UITabBarItem)view.ProxiedObject).GetView ();
			} else if (view.ProxiedObject is UINavigationItem && view.Parent is ProxiedNavigationBar) {
				uiView = (UIView)((ProxiedNavigationBar)view.Parent).ProxiedObject;
			} else if (view.ProxiedObject is UIBarButtonItem) {
				uiView = ((UIBarButtonItem)view.ProxiedObject).GetView ();
			} else if (view.ProxiedObject is UIView) {
				uiView = (UIView)view.ProxiedObject;
			}
			if (uiView != null) {
				view.Frame = uiView.Frame;
				if (uiView.ViewForBaselineLayout != null) {
					try {
						uiView.ViewForBaselineLayout.LayoutIfNeeded ();
						view.BaselineFrame = uiView.ViewForBaselineLayout.Frame;
					} catch (Exception e) {
						view.SetError (e);
					}
				}
			}
			if (contentOffset != 0) {
				RectangleF frame = view.Frame;
				frame.Offset (0, contentOffset);
				view.Frame = frame;
			}
			// A placeholder footer is stretched to the table's bottom: with a table 600 high and
			// the footer at Y 400, its height becomes 200. Any other footer keeps its height, is
			// pinned to the bottom and moved to X 0, so a 44-high footer lands at Y 556.
			if (view is ProxiedTableView) {
				var m = (UITableView)view.ProxiedObject;
				if (m.TableFooterView is PlaceholderView) {
					RectangleF frame = m.TableFooterView.Frame;
					frame = new RectangleF (frame.X, frame.Y, frame.Width, m.Frame.Height - frame.Y);
					m.TableFooterView.Frame = frame;
				} else if (m.TableFooterView != null) {
					RectangleF frame = m.TableFooterView.Frame;
					frame.X = 0;
					frame.Y = m.Frame.Height - m.TableFooterView.Frame.Height;
					m.TableFooterView.Frame = frame;
				}
			}
			if (view is ProxiedToolbar) {
				RefreshFramesForBarSubviews ((UIToolbar)view.ProxiedObject, view.Subviews);
			}
			if (view is ProxiedSegmentedControl) {
				var p = (UISegmentedControl)view.ProxiedObject;
				for (int i = 0; i < view.Subviews.Length; i++) {
					// Each segment model is bound to the ancestor of that segment's info view that
					// is a direct child of the control. Segments without such an ancestor keep
					// their previous object and frame.
					UIView v = GetParentUntil (p.GetInfoViewForSegment (i), j => j.Superview == p);
					if (v != null) {
						view.Subviews [i].ProxiedObject = v;
						view.Subviews [i].Frame = v.Frame;
					}
				}
			} else {
				// Subviews of scroll and table views are offset by the negated vertical content
				// offset, so the models show positions as currently scrolled.
				int offset = 0;
				if (uiView is UIScrollView)
					offset = -(int)((UIScrollView)uiView).ContentOffset.Y;
				if (uiView is UITableView)
					offset = -(int)((UITableView)uiView).ContentOffset.Y;

				foreach (var subview in view.Subviews) {
					RefreshFrames (subview, context, offset);
					if (subview is ProxiedNavigationItem && view is ProxiedNavigationBar)
						subview.Frame = new RectangleF (PointF.Empty, view.Frame.Size);
					if (view is ProxiedBarItem)
						subview.Frame = new RectangleF (PointF.Empty, subview.Frame.Size);
				}
				var tableView = view as ProxiedTableView;
				// For non-prototype tables, cell frames are made relative to their section. For
				// example, with a section at Y 300 and a row at Y 344, the cell gets Y 44 and a
				// delta of 300. The section frame is shifted by the scroll offset, while cells are
				// not. Sections are matched to table section indexes in model order.
				if (tableView != null && !tableView.IsPrototype) {
					var tv = (UITableView)uiView;
					int sectionIndex = 0;
					foreach (ProxiedTableViewSection section in tableView.Subviews.OfType<ProxiedTableViewSection>()) {
						RectangleF sectionFrame = tv.RectForSection (sectionIndex);
						int row = 0;
						foreach (ProxiedTableViewCell cell in section.Subviews.OfType<ProxiedTableViewCell>()) {
							RectangleF realFrame = tv.RectForRowAtIndexPath (NSIndexPath.FromItemSection (row, sectionIndex));
							RectangleF frame = realFrame;
							frame.Y -= sectionFrame.Y;
							if (!AtLeastiOS7 && row == 0 && tv.Style == UITableViewStyle.Grouped)
								// I don't know where this one pixel offset is coming from
								frame.Height -= 1;
							cell.DocumentFrameDelta = new RectangleF(0, realFrame.Y - frame.Y, 0, 0);
							cell.Frame = frame;
							row++;
						}
						sectionFrame.Y += offset;
						section.Frame = sectionFrame;
						sectionIndex++;
					}
				}
			}
		}
		
		/// <summary>
		/// Refreshes the model, then sets its Y to the sum of the frame Y values of the given
		/// native view and all its ancestors except the window, keeping the model's own X. For
		/// example, a toolbar at Y 436 inside a view at Y 20 gets Y 456. The native view may differ
		/// from the model's own view, as with a tab bar item placed at its tab bar.
		/// </summary>
		static void FixFrameRelativeToScene (ProxiedView model, UIView uiView, ParseContext context)
		{
			RefreshFrames (model, context);

			if (model == null || uiView == null)
				return;
			float offset = 0;
			UIView v = uiView;
			do {
				if (!(v is UIWindow))
					offset += v.Frame.Y;
				v = v.Superview;
			} while (v != null);
			model.Frame = new RectangleF (new PointF (model.Frame.X, offset), model.Frame.Size);
		}

		/// <summary>
		/// Tests the starting view first, then each ancestor in turn, and returns the first match
		/// or null when the chain runs out. The predicate is called on the starting view before any
		/// null check.
		/// </summary>
		static UIView GetParentUntil (UIView view, Predicate<UIView> predicate)
		{
			do {
				if (predicate (view))
					return view;
				view = view.Superview;
			} while (view != null);
			return null;
		}

		/// <summary>
		/// Recursion stops at any model whose native object is not a UIView, so subviews below such
		/// a model are not visited.
		/// </summary>
		static void RefreshIntrinsicContentSize (ProxiedView view)
		{
			if (view == null)
				return;
			var uiView = view.ProxiedObject as UIView;
			if (uiView != null) {
				view.IntrinsicSize = uiView.IntrinsicContentSize;
				if (view.Subviews != null) {
					foreach (var subview in view.Subviews)
						RefreshIntrinsicContentSize (subview);
				}
			}
		}

		/// <summary>
		/// Depth-first, pre-order pass that calls Renderer.Render with no metrics on every model in
		/// the tree. Bar button items and tab bar items are rendered through their views, and
		/// navigation items through their title views.
		/// </summary>
		static void RecursiveRender (UIWindow window, ProxiedView view)
		{
			var val = view.ProxiedObject;
			if (val is UIBarButtonItem) {
				val = ((UIBarButtonItem)val).GetView ();
			} else if (val is UINavigationItem) {
				val = ((UINavigationItem)val).GetTitleView ();
			} else if (val is UITabBarItem) {
				val = ((UITabBarItem)val).GetView ();
			}
			Renderer.Render (null, window, view, val);
			foreach (var subview in view.Subviews)
				RecursiveRender (window, subview);
		}

		/// <summary>
		/// Runs after the base parsing, so alpha and opaque are overwritten by the attribute values
		/// or the defaults 1 and true. Views listed in ViewsToHide get alpha 0 after that, and
		/// hidden changes only when the attribute is present.
		/// </summary>
		protected override void ParseElementsAndAttributes (ParseContext context, object result)
		{
			var uiView = result as UIView;
			base.ParseElementsAndAttributes (context, result);
			
			var element = context.AsXElement;
			if (uiView != null) {
				uiView.Alpha = context.AsXElement.AttributeOrDefault<float> ("alpha", 1);
				uiView.Opaque = context.AsXElement.AttributeOrDefault<bool> ("opaque", true);
				
				if (context.ViewsToHide.Contains (context.ModelObject.Id))
					uiView.Alpha = 0;
				
				if (element.Attribute ("hidden") != null)
					uiView.Hidden = TypeParser.ParseBool (element.Attribute ("hidden"));
			}
			
			ParseCustomProperties (context, result);
		}

		/// <summary>
		/// Maps each exported selector, or the property name when the selector is null, to a public
		/// property; a later export with the same key replaces an earlier one. Each runtime
		/// attribute's keyPath must equal a key exactly, or it is skipped. A boolean value is
		/// parsed directly, a plain value is read from the attribute, and otherwise a child keyed
		/// "value" is parsed. Conversion uses Enum.ToObject for enum properties and
		/// Convert.ChangeType otherwise, so a "3" string set on an int property becomes 3. A
		/// failure is logged and recorded, and the next attribute is still processed.
		/// </summary>
		void ParseCustomProperties(ParseContext context, object result)
		{
			var attrs = context.AsXElement.Element ("userDefinedRuntimeAttributes");
			if (attrs != null) {
				var props = new Dictionary<string, PropertyInfo> ();
				foreach (var prop in result.GetType ().GetProperties ()) {
					var exports = prop.GetCustomAttributes (typeof (ExportAttribute), true);
					foreach (var export in exports)
						props [((ExportAttribute)export).Selector ?? prop.Name] = prop;
				}
				foreach (var attr in attrs.Elements ("userDefinedRuntimeAttribute")) {
					PropertyInfo pi;
					var keyPath = attr.AttributeOrDefault ("keyPath", null);
					if (string.IsNullOrEmpty (keyPath) || !props.TryGetValue (keyPath, out pi))
						continue;
					try {
						object val;
						var type = attr.AttributeOrDefault ("type", null);
						if (type == "boolean") {
							val = TypeParser.ParseBool (attr.Attribute ("value"));
						} else {
							val = attr.AttributeOrDefault ("value", null);
							if (val == null) {
								var elem = attr.ElementByKey ("value");
								if (elem == null)
									continue;
								val = ParseCore (new ParseContext (context, elem));
							}
						}
						LoggingService.LogInfo ("Setting custom property `{0}' to `{1}'", keyPath, val);
						if (pi.PropertyType.IsEnum) {
							val = Enum.ToObject (pi.PropertyType, val);
							pi.SetValue (result, val, null);
						} else {
							pi.SetValue (result, Convert.ChangeType (val, pi.PropertyType), null);
						}
					} catch (Exception ex) {
						LoggingService.LogError ("Exception setting custom property:", ex);
						context.ModelObject.SetError (ex);
					}
				}
			}
		}
		
		/// <summary>
		/// Each fragment is appended as one attributed run. Every child of attributes is parsed
		/// into an NSObject under its key attribute, and the content comes from the attribute, then
		/// from a child keyed content, then falls back to an empty string.
		/// </summary>
		protected virtual bool ParseElement (NSMutableAttributedString value, ParseContext context)
		{
			if (context.LocalName == "fragment") {
				var element = context.AsXElement;
				var dict = new NSMutableDictionary ();
				if (element.Element ("attributes") != null) {
					foreach (var attrElem in element.Element ("attributes").Elements ()) {
						dict [attrElem.Attribute ("key").Value] = (NSObject)ParseCore (new ParseContext (context, attrElem));
					}
				}
				var str = element.AttributeOrDefault ("content", null);
				if (String.IsNullOrEmpty (str)) {
					var elem = element.ElementByKey ("content");
					if (elem != null)
						str = elem.Value;
				}
				value.Append (new NSAttributedString (str ?? "", dict));
			} else {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Consumes only an empty tabStops element; a tabStops element with children is left
		/// unhandled.
		/// </summary>
		protected virtual bool ParseElement (NSMutableParagraphStyle value, ParseContext context)
		{
			if (context.LocalName == "tabStops" && context.AsXElement != null && !context.AsXElement.Elements ().Any ())
				return true;
			return false;
		}

		/// <summary>
		/// Consumes the animating attribute whether it is true or false, and starts the indicator
		/// only when it is true.
		/// </summary>
		protected virtual bool ParseElement(UIActivityIndicatorView view, ParseContext context)
		{
			if (context.LocalName == "animating") {
				if (TypeParser.ParseBool(context.AsXAttribute))
					view.StartAnimating();
				return true;
			}
			
			return false;
		}

		protected virtual bool ParseElement (PlaceholderView view, ParseContext context)
		{
			// Need to prevent the original PlaceholderView from being overwritten
			// by the real view that would have been here.
			if (context.LocalName == "connections" || context.LocalName == "constraints" || context.ElementKey == "frame")
				return false;
			return true;
		}
		
		protected virtual bool ParseElement (NSDate date, ParseContext context)
		{
			if (context.LocalName == "timeIntervalSinceReferenceDate") {
				// Whatever we do, we can't save NSDate.Now.
			} else {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Reports every element of a time zone as handled, so none of them is applied.
		/// </summary>
		protected virtual bool ParseElement (NSTimeZone timezone, ParseContext context)
		{
			return true;
		}
		
		protected virtual bool ParseElement (NSLocale locale, ParseContext context)
		{
			// The locale identifier is consumed without being applied; other elements are left
			// unhandled.
			if (context.LocalName == "localeIdentifier") {
			} else {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Image resources register their named sizes with the session's image resource manager.
		/// The storyboard tintColor becomes GlobalTintColor, which Parse later applies to the
		/// window. Both cases report true even when the base did not handle them.
		/// </summary>
		protected override bool ParseElement (Storyboard sb, ParseContext context)
		{
			bool ret = base.ParseElement (sb, context);
			if (context.LocalName == "resources") {
				foreach (var resourceElement in context.AsXElement.Elements ("image")) {
					if (resourceElement.Attribute ("name") != null) {
						float width = resourceElement.AttributeOrDefault ("width", null).ToDesignerFloat ();
						float height = resourceElement.AttributeOrDefault ("height", null).ToDesignerFloat ();
						((SessionController)context.Controller).ImageResources.RegisterResource (resourceElement.Attribute ("name").Value, new SizeF (width, height));
					}
				}
			} else if (context.LocalName == "color" && context.ElementKey == "tintColor") {
				sb.GlobalTintColor = TypeParser.ParseColor (context);
			} else {
				return ret;
			}
			return true;
		}
		
		/// <summary>
		/// Acts only after the base handled the element. It then copies the left or right bar
		/// button item the base placed on the model into the native navigation item.
		/// </summary>
		protected override bool ParseElement (ProxiedNavigationItem model, ParseContext context)
		{
			if (base.ParseElement (model, context)) {
				var uiItem = (UINavigationItem)model.ProxiedObject;
				if (context.ElementKey == "leftBarButtonItem") {
					uiItem.LeftBarButtonItem = (UIBarButtonItem)model.LeftBarButtonItem.ProxiedObject;
				} else if (context.ElementKey == "rightBarButtonItem") {
					uiItem.RightBarButtonItem = (UIBarButtonItem)model.RightBarButtonItem.ProxiedObject;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Items are set on the native bar in model order without animation. Title text attributes
		/// are applied only when the subcontext parses to UITextAttributes, but the element counts
		/// as handled either way.
		/// </summary>
		protected override bool ParseElement (ProxiedNavigationBar model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			if (context.LocalName == "items") {
				var uiBar = (UINavigationBar)model.ProxiedObject;
				uiBar.SetItems (model.Subviews.Select (s => (UINavigationItem)s.ProxiedObject).ToArray (), animated: false);
			} else if (context.ElementKey == "titleTextAttributes") {
				var uiBar = (UINavigationBar)model.ProxiedObject;
				var attribs = ParseCore (context.CreateSubcontext ()) as UITextAttributes;
				if (attribs != null)
					uiBar.SetTitleTextAttributes (attribs);
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedTabBar model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			if (context.LocalName == "items") {
				var m = (UITabBar)model.ProxiedObject;
				// The native items are updated for the items element, but the result is still
				// whatever the base returned.
				m.SetItems (model.Subviews.Select (s => (UITabBarItem)s.ProxiedObject).ToArray (), animated: false);
			}
			return ret;
		}
		
		/// <summary>
		/// The bars are parsed into the controller's existing native navigation bar and toolbar
		/// instead of new objects, and the resulting models are stored. The hidden flags are
		/// written to both the native controller and the model.
		/// </summary>
		protected override bool ParseElement (ProxiedNavigationController model, ParseContext context)
		{
			var controller = (UINavigationController)model.ProxiedObject;
			if (context.ElementKey == "navigationBar") {
				var ctx = context.CreateSubcontext ();
				ParseCore (ctx, controller.NavigationBar);
				model.NavigationBar = (ProxiedNavigationBar)ctx.ModelObject;
				return true;
			} else if (context.ElementKey == "toolbar") {
				var ctx = context.CreateSubcontext ();
				ParseCore (ctx, controller.Toolbar);
				model.Toolbar = (ProxiedToolbar)ctx.ModelObject;
				return true;
			} else if (context.AttributeName == "navigationBarHidden") {
				controller.NavigationBarHidden = model.NavigationBarHidden = TypeParser.ParseBool (context);
				return true;
			} else if (context.AttributeName == "toolbarHidden") {
				controller.ToolbarHidden = model.ToolbarHidden = TypeParser.ParseBool (context);
				return true;
			}
			return base.ParseElement (model, context);
		}
		
		protected override bool ParseElement (ProxiedSearchBar model, ParseContext context)
		{
			var searchBar = (UISearchBar)model.ProxiedObject;
			if (context.LocalName == "scopeButtonTitles") {
				var list = new List<string> ();
				// Each child element's text becomes one scope title, in document order.
				foreach (var button in context.AsXElement.Elements ()) {
					list.Add (button.Value);
				}
				searchBar.ScopeButtonTitles = list.ToArray ();
			} else {
				return base.ParseElement (model, context);
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedTextView model, ParseContext context)
		{
			var m = (UITextView)model.ProxiedObject;
			if (context.ElementKey == "fontDescription") {
				m.Font = (UIFont)ParseCore (context.CreateSubcontext ());
			} else {
				return base.ParseElement (model, context);
			}
			return true;
		}
		
		/// <summary>
		/// The source is read at the start of every call. The dataMode element, which installs a
		/// fresh DesignTableViewSource, must therefore come before prototypes or sections.
		/// Prototypes form one section with a blank five-space title. A RowHeight of -1 means no
		/// custom height for the cell.
		/// </summary>
		protected override bool ParseElement (ProxiedTableView model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var tableView = (UITableView)model.ProxiedObject;
			var source = (DesignTableViewSource)tableView.Source;
			if (context.ElementKey == "tableHeaderView") {
				tableView.TableHeaderView = (UIView)model.TableHeaderView.ProxiedObject;
			} else if (context.ElementKey == "tableFooterView") {
				tableView.TableFooterView = (UIView)model.TableFooterView.ProxiedObject;
			} else if (context.LocalName == "dataMode") {
				tableView.Source = new DesignTableViewSource ();
			} else if (context.LocalName == "prototypes") {
				source.SectionNames.Add (Tuple.Create ("     ", (string)null));
				var list = new List<UITableViewCell> ();
				foreach (var cell in model.Subviews.OfType<ProxiedTableViewCell>()) {
					var uiCell = (UITableViewCell)cell.ProxiedObject;
					list.Add (uiCell);
					if (cell.RowHeight != -1)
						source.CustomRowHeight [uiCell] = cell.RowHeight;
				}
				source.Sections.Add (list);
				tableView.ReloadData ();
			} else if (context.LocalName == "sections") {
				// Every subview of a section must be a cell, because Cast throws otherwise. After
				// reload and layout, the native header and footer views are captured for each
				// section.
				foreach (ProxiedTableViewSection section in model.Subviews.OfType<ProxiedTableViewSection>()) {
					source.SectionNames.Add (Tuple.Create (section.HeaderTitle, section.FooterTitle));
					List<UITableViewCell> cells = new List<UITableViewCell> ();
					foreach (ProxiedTableViewCell cell in section.Subviews.Cast<ProxiedTableViewCell>()) {
						var uiCell = (UITableViewCell)cell.ProxiedObject;
						cells.Add (uiCell);
						if (cell.RowHeight != -1)
							source.CustomRowHeight [uiCell] = cell.RowHeight;
					}
					source.Sections.Add (cells);
				}
				tableView.ReloadData ();
				tableView.LayoutIfNeeded ();
				// The index i counts all subviews, the section index only the sections.
				for (int i = 0, sectionIndex = 0; i < model.Subviews.Length; i++) {
					var headerFooter = model.Subviews [i] as ProxiedTableViewSection;
					if (headerFooter != null) {
						headerFooter.ProxiedHeaderView = tableView.GetHeaderView (sectionIndex);
						headerFooter.ProxiedFooterView = tableView.GetFooterView (sectionIndex++);
					}
				}
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedTableViewCell model, ParseContext context)
		{
			var cell = (UITableViewCell)model.ProxiedObject;
			// The content view is parsed into the cell's existing ContentView, and the model's
			// subviews are replaced by that single model.
			if (context.ElementKey == "contentView") {
				var ctx = context.CreateSubcontext ();
				ParseCore (ctx, cell.ContentView);
				model.Subviews = new[] { (ProxiedView)ctx.ModelObject };
			} else {
				bool ret = base.ParseElement (model, context);
				if (context.LocalName == "hidesAccessoryWhenEditing") {
					cell.SetHidesAccessoryWhenEditing (TypeParser.ParseBool (context.AsXAttribute));
				} else if (context.AttributeName == "textLabel") {
					// The id named by this attribute is cached as the cell's built-in label, so
					// later references to that id resolve to the native label.
					context.Cache [context.AsXAttribute.Value] = cell.TextLabel;
				} else if (context.AttributeName == "detailTextLabel") {
					context.Cache [context.AsXAttribute.Value] = cell.DetailTextLabel;
				} else if (context.AttributeName == "imageView") {
					context.Cache [context.AsXAttribute.Value] = cell.ImageView;
				} else if (context.LocalName == "style") {
					// Don't allow the model style to interfere with the displayed style here.
				} else {
					return ret;
				}
			}
			return true;
		}

		protected override bool ParseElement (ProxiedTabBarController model, ParseContext context)
		{
			var controller = (UITabBarController)model.ProxiedObject;
			// The tab bar element is parsed into the controller's existing native tab bar, and its
			// model is stored on the controller model.
			if (context.LocalName == "tabBar") {
				var ctx = context.CreateSubcontext ();
				ParseCore (ctx, controller.TabBar);
				((ProxiedTabBarController)context.ModelObject).TabBar = (ProxiedView)ctx.ModelObject;
				return true;
			}
			return base.ParseElement (model, context);
		}


		protected override bool ParseElement (ProxiedCollectionView model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var collectionView = (UICollectionView)model.ProxiedObject;
			if (context.LocalName == "cells") {
				// Cells, header and footer are added directly as bordered subviews of the
				// collection view, without going through a data source.
				collectionView.AddSubviews (model.Subviews.Select (s => AddWhiteBorder(s.ProxiedObject)).ToArray ());
			} else if (context.ElementKey == ProxiedCollectionView.HeaderViewKey) {
				collectionView.AddSubview (AddWhiteBorder (model.HeaderView.ProxiedObject));
			} else if (context.ElementKey == ProxiedCollectionView.FooterViewKey) {
				collectionView.AddSubview (AddWhiteBorder (model.FooterView.ProxiedObject));
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedCollectionViewCell model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var cell = (UICollectionViewCell)model.ProxiedObject;
			if (context.ElementKey == "contentView") {
				// Subviews are added to the cell's content view in model order.
				cell.ContentView.AddSubviews (model.Subviews.Select (s => (UIView)s.ProxiedObject).ToArray ());
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedToolbar model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			if (context.LocalName == "items") {
				var toolbar = (UIToolbar)model.ProxiedObject;
				// Items are set on the native toolbar in model order without animation.
				toolbar.SetItems (model.Subviews.Select (s => (UIBarButtonItem)s.ProxiedObject).ToArray (), animated: false);
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedViewController model, ParseContext context)
		{
			var controller = (UIViewController)model.ProxiedObject;
			// The navigation item is parsed into the controller's own native NavigationItem before
			// the base sees the element.
			if (context.LocalName == "navigationItem") {
				var ctx = context.CreateSubcontext ();
				ParseCore (ctx, controller.NavigationItem);
				model.NavigationItem = (ProxiedNavigationItem)ctx.ModelObject;
				return true;
			}
			bool ret = base.ParseElement (model, context);
			if (context.ElementKey == "tabBarItem") {
				controller.TabBarItem = (UITabBarItem)model.TabBarItem.ProxiedObject;
			} else if (context.LocalName == "toolbarItems") {
				// this should be handled by the view controller itself
			} else if (context.ElementKey == "view") {
				// Registers the parsed view, so the swizzled loadView installs it instead of a
				// placeholder.
				SwizzledViews [controller] = (UIView)model.View.ProxiedObject;
			} else if (context.ElementKey == "contentSizeForViewInPopover") {
				// Only a value element of type size is accepted, with a missing width or height
				// read as 0. Anything else is logged and reported as unhandled.
				if (context.LocalName == "value" && context.AsXElement.AttributeOrDefault ("type", null) == "size") {
					controller.ContentSizeForViewInPopover = new SizeF (context.AsXElement.AttributeOrDefault ("width", 0f),
						context.AsXElement.AttributeOrDefault ("height", 0f));
				} else {
					LoggingService.LogError (string.Format("Could not parse property 'contentSizeForViewInPopover' with value '{0}'", context.AsXElement.ToString ()));
					return false;
				}
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedPageViewController model, ParseContext context)
		{
			// These page-controller attributes are consumed without being applied.
			switch (context.AttributeName) {
				case "transitionStyle":
				case "navigationOrientation":
				case "spineLocation":
					return true;
			}
			return base.ParseElement (model, context);
		}
		
		protected override bool ParseElement (ProxiedSegmentedControl model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var segmentedControl = (UISegmentedControl)model.ProxiedObject;
			var rm = ((SessionController)context.Controller).ImageResources;
			// Segments are inserted at their model index. Image segments use the registered image
			// or a 40 by 40 placeholder. A width attribute is applied only when it parses as a
			// number.
			if (context.LocalName == "segments") {
				for (int i = 0; i < model.Subviews.Length; i++) {
					var segment = (Segment)model.Subviews [i];
					if (String.IsNullOrEmpty (segment.Image))
						segmentedControl.InsertSegment (segment.Title, i, animated: false);
					else {
						var img = rm.GetImage (segment.Image) ?? ImageResourceManager.DrawPlaceholder (new SizeF (40, 40));
						segmentedControl.InsertSegment (img, i, animated: false);
					}
					var width = segment.Element.AttributeOrDefault ("width", null);
					float fw;
					if (!String.IsNullOrEmpty (width) && width.ToDesignerFloatIfPossible (out fw))
						segmentedControl.SetWidth (fw, i);
				}
				
				// The selected index lives on the control element, the parent of segments.
				// int.Parse throws when the value is not an integer.
				var selectedSegment = context.XObject.Parent.AttributeOrDefault ("selectedSegmentIndex", null);
				if (selectedSegment != null)
					segmentedControl.SelectedSegment = int.Parse (selectedSegment);
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedButton model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var button = (UIButton)model.ProxiedObject;
			if (context.LocalName == "state") {
				// A state element is parsed into a State, given the control state named by its key
				// attribute, and applied to the native button.
				var state = ParseCore (context) as State;
				state.ControlState = context.AsXElement.AttributeOrDefault ("key", null).XmlToEnum<UIControlState> ();
				state.ApplyTo (button);
			} else if (context.LocalName == "buttonType") {
				// this is only applicable to init, but we don't call it, really
			} else {
				return ret;
			}
			return true;
		}

		protected override bool ParseElement (ProxiedView model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var ourUiView = model.ProxiedObject as UIView;
			if (ourUiView == null)
				return ret;

			// Native subviews are added in model order.
			if (context.LocalName == "subviews") {
				ourUiView.AddSubviews (model.Subviews.Select (s => (UIView)s.ProxiedObject).ToArray ());
			} else if (context.LocalName == "translatesAutoresizingMaskIntoConstraints") {
				// just don't save this value
			} else if (context.ElementKey == "frame") {
				// The frame is read from the parent element. Before iOS 7, insetFor6xAndEarlier is
				// added, and its negation is stored as DocumentFrameDelta. For example, a frame of
				// (0, 64, 320, 416) with an inset of (0, -44, 0, 44) becomes (0, 20, 320, 460),
				// with a delta of (0, 44, 0, -44).
				var xml = context.AsXElement.Parent;
				var xmlFrame = xml.GetRect ("frame");
				if (!xmlFrame.HasValue)
					return ret;
				RectangleF f = xmlFrame.Value;
				if (!AtLeastiOS7) {
					var inset = xml.GetInset ("insetFor6xAndEarlier");
					if (inset.HasValue) {
						f.X += inset.Value.X;
						f.Y += inset.Value.Y;
						f.Width += inset.Value.Width;
						f.Height += inset.Value.Height;
						model.DocumentFrameDelta = new RectangleF (-inset.Value.X, -inset.Value.Y, -inset.Value.Width, -inset.Value.Height);
					}
				}
				var bar = model as ProxiedBar;
				// Bars owned by a controller only record the frame on the model, and the native
				// bar's frame is left alone.
				if (bar != null && bar.IsOwnedByController)
					model.Frame = f;
				else
					ourUiView.Frame = f;
			} else if (context.ElementKey == "insetFor6xAndEarlier") {
				// we covered this already in the parent element
			} else {
				return ret;
			}
			return true;
		}

		protected override bool ParseElement (ProxiedDatePicker model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var datePicker = (UIDatePicker)model.ProxiedObject;
			// When the element is not skipped on iOS 7, date pickers in modes other than countdown
			// report the date element as unhandled. Countdown pickers consume it.
			if (context.ElementKey == "date") {
				// in iOS 7 Apple ignores the <date> element by default
				if (AtLeastiOS7 && !model.DontUseCurrentDate)
					return true;
				if (datePicker.Mode != UIDatePickerMode.CountDownTimer)
					return false;
			} else if (context.AttributeName == "useCurrentDate") {
				// Any value other than "NO" means the current date is used. The flag affects only
				// date elements parsed after it.
				model.DontUseCurrentDate = context.AsXAttribute.Value == "NO";
				return true;
			} else {
				return ret;
			}
			return true;
		}
		
		protected override bool ParseElement (ProxiedBarButtonItem model, ParseContext context)
		{
			bool ret = base.ParseElement (model, context);
			var item = (UIBarButtonItem)model.ProxiedObject;
			// The custom view is taken from the model's first subview.
			if (context.ElementKey == "customView") {
				item.CustomView = (UIView)model.Subviews[0].ProxiedObject;
			} else {
				return ret;
			}
			return true;
		}
		
		protected virtual bool ParseElement (ProxiedBar model, ParseContext context)
		{
			if (context.ElementKey == "autoresizingMask" && model.IsOwnedByController) {
				// iOS will complain if this is set to anything other than UIViewAutoresizing.None
			} else {
				return false;
			}
			return true;
		}
	}
}
