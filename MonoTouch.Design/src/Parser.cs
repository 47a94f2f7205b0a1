/*
 * Builds a model tree from document XML, one node at a time. ParseCore asks TypeSystem whether an
 * element is a model element or a plain value, creates the model and any native object, and then
 * ParseElementsAndAttributes walks every attribute and child element through Dispatch. Nodes that
 * no handler claims fall back to SetProperty, but only when a native object exists. Child contexts
 * share the root's cache and Storyboard, so ids and the document become visible across the whole
 * parse. The handler cache is static and locked, so reflection runs once per parser type and
 * argument type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// Turns document XML into the model. The base makes no native objects (Instance parses the
	/// model alone); a derived parser makes them through the protected hooks, and its own
	/// ParseElement overloads are found by reflection, so each node is offered first to the
	/// overloads for the native object's types, then to those for the model's types, most derived
	/// first, until one claims it. An unclaimed node is set on the native object as a property.
	/// An error while parsing a node is kept on the model that owns it, and parsing goes on.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Nodes with these local names are skipped by ParseElementsAndAttributes, so neither
		/// handlers nor SetProperty see them. Models read such values from their element instead,
		/// as Id and the Scene handler's sceneMemberID check do.
		/// </summary>
		static readonly HashSet<string> StructuralNames = new HashSet<string> { "id", "key", "customClass", "sceneMemberID", "userLabel", "userDefinedRuntimeAttributes" };
		/// <summary>
		/// Shared by all parser instances and keyed by parser type and argument type. A null value
		/// is cached too, marking an argument type that has no overload.
		/// </summary>
		static readonly Dictionary<Tuple<Type, Type>, MethodInfo> handlers = new Dictionary<Tuple<Type, Type>, MethodInfo> ();

		public static Parser Instance { get; } = new Parser ();

		public virtual object Parse (ParseContext context)
		{
			// Only the first Parse on a context sets the parser. Child contexts copy Parser from
			// their parent, so every node of one parse dispatches to the same parser.
			if (context.Parser == null)
				context.Parser = this;
			return ParseCore (context);
		}

		/// <summary>
		/// Parses the node into a new object: the native object, a value, or the model when there
		/// is no native object. Afterwards context.ModelObject is the node's model, null for a value.
		/// </summary>
		public object ParseCore (ParseContext context)
		{
			return ParseCore (context, null, false);
		}

		/// <summary>
		/// Parses the node into an existing native object.
		/// </summary>
		public object ParseCore (ParseContext context, object nativeObject)
		{
			// Existing set to true skips InstantiateNativeObject and WrapViewForRendering, and the
			// given object is used as the target even when it is null.
			return ParseCore (context, nativeObject, true);
		}

		object ParseCore (ParseContext context, object native, bool existing)
		{
			// Attributes have no model type, so they always take the value path below.
			var modelType = context.AsXElement == null ? null : TypeSystem.XmlTypeToModelType (context.AsXElement);
			if (modelType == null) {
				// A value node owns no model. As a result Dispatch tries only native handlers for
				// its children, their errors are rethrown to the enclosing model, and callers
				// reading context.ModelObject afterwards get null.
				context.ModelObject = null;
				if (!existing) {
					ProxiedException error;
					// With the base hooks both attempts fail, so a value element ends at
					// ParseUnknownElement and yields null.
					if (ParseFromXml (context, out native))
						return native;
					native = InstantiateNativeObject (context, out error);
					if (native == null) {
						ParseUnknownElement (context);
						return null;
					}
				}
				// Value-type results get no attribute or child parsing; only reference objects are
				// filled in.
				if (!native.GetType ().IsValueType)
					ParseElementsAndAttributes (context, native);
				return native;
			}

			var model = modelType == typeof (ProxiedUiKitObject) ? new ProxiedUiKitObject () : (ModelObject)Activator.CreateInstance (modelType);
			model.Element = context.AsXElement;
			model.Parent = context.ParentModel;
			// From here the new model is both owner and parent for the children. Nested models
			// parsed under this context get it as Parent, and the caller finds it in
			// context.ModelObject after return.
			context.ModelObject = context.ParentModel = model;
			// A Document model becomes the Storyboard for every context of this parse, through the
			// root.
			if (model is Document)
				context.Storyboard = (Document)model;
			// Any exception from here on lands on the model as its Error, and the model or native
			// object is still returned.
			try {
				if (!existing) {
					ProxiedException error;
					native = InstantiateNativeObject (context, out error);
					// A creation error is recorded, not thrown, and parsing continues with
					// whatever native object came back, possibly null.
					if (error != null)
						model.SetError (error);
					if (native != null)
						native = WrapViewForRendering (native);
				}
				var proxied = model as ProxiedUiKitObject;
				if (proxied != null && native != null) {
					proxied.ProxiedObject = native;
					// Gathered before the children are parsed, so these are the native object's
					// values before the document sets any.
					proxied.DefaultPropertyValues = GatherPropertyValues (native);
					// The shared cache maps ids to native objects; a repeated id keeps only the
					// last object.
					if (model.Id != null)
						context.Cache [model.Id] = native;
				}
				// When native is null, only model handlers run and unclaimed nodes are dropped
				// rather than set as properties.
				ParseElementsAndAttributes (context, native);
			} catch (Exception e) {
				model.SetError (e);
			}
			// Callers that need the model, not the native object, read context.ModelObject
			// instead.
			return native ?? model;
		}

		/// <summary>
		/// Parses the attributes, then the child elements, of the context's element into result
		/// (null when only the model is made).
		/// </summary>
		protected virtual void ParseElementsAndAttributes (ParseContext context, object result)
		{
			var element = context.AsXElement;
			// Attributes are walked before child elements. ToList takes a snapshot, so changes to
			// the element during the walk don't disturb the loop.
			foreach (var node in element.Attributes ().Cast<XObject> ().Concat (element.Elements ()).ToList ()) {
				var nodeContext = new ParseContext (context, node);
				if (StructuralNames.Contains (nodeContext.LocalName))
					continue;
				// Captured before dispatch because SetProperty passes nodeContext to ParseCore,
				// which overwrites nodeContext.ModelObject with the nested model or null.
				var owner = nodeContext.ModelObject;
				try {
					if (!Dispatch (result, nodeContext) && result != null)
						SetProperty (result, nodeContext);
				} catch (Exception e) {
					// Errors under a value node propagate up to the nearest model. Errors under a
					// model stay on it, and the loop goes on with the next node.
					if (owner == null)
						throw;
					owner.SetError (e);
				}
			}
		}

		bool Dispatch (object native, ParseContext context)
		{
			var model = context.ModelObject;
			// When the result is the model itself, it is tried only in the model pass, so its
			// handlers don't run twice.
			if (native is ModelObject)
				native = null;
			// Native handlers run first, then model handlers; within each pass the runtime type
			// comes first, then each base type, and the walk stops at the first handler returning
			// true. For example, a ProxiedTabBarItem has no overload of its own, and neither does
			// ProxiedBarItem, so the walk reaches the ProxiedView handler.
			foreach (var arg in new[] { native, model }) {
				for (var type = arg == null ? null : arg.GetType (); type != null; type = type.BaseType) {
					var handler = FindHandler (type);
					if (handler == null)
						continue;
					try {
						if ((bool)handler.Invoke (this, new[] { arg, context }))
							return true;
					} catch (TargetInvocationException e) {
						// Rethrows the handler's own exception with its stack trace, so catch
						// blocks see the real error rather than the reflection wrapper.
						ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
					}
				}
			}
			return false;
		}

		MethodInfo FindHandler (Type argumentType)
		{
			// Keyed by the runtime parser type because a derived parser exposes a different set of
			// ParseElement overloads.
			var key = Tuple.Create (GetType (), argumentType);
			MethodInfo handler;
			// The lock guards the static dictionary against parses running at the same time.
			lock (handlers) {
				if (!handlers.TryGetValue (key, out handler)) {
					// Only an exact match on the first parameter type counts here; base types are
					// reached by Dispatch's walk.
					handler = GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault (m => {
						var parameters = m.GetParameters ();
						return m.Name == "ParseElement" && parameters.Length == 2 && parameters [0].ParameterType == argumentType && parameters [1].ParameterType == typeof (ParseContext);
					});
					handlers [key] = handler;
				}
			}
			return handler;
		}

		void SetProperty (object result, ParseContext context)
		{
			// An element's key attribute names the property when present, otherwise the node's
			// local name is used. For example, a rect keyed frame targets a property named Frame.
			var property = XmlPropertyToClrProperty (result, context.ElementKey ?? context.LocalName);
			// Unknown or read-only properties go to the ParseUnknownProperty hook instead.
			if (property == null || !property.CanWrite) {
				ParseUnknownProperty (result, context);
				return;
			}
			object value;
			// Element values are parsed recursively, which may build a model; attribute values
			// take the enum path or the ParseFromXml path.
			if (context.AsXElement != null)
				value = ParseCore (context);
			else if (property.PropertyType.IsEnum)
				value = XmlToEnum (property.PropertyType, context.AsXAttribute.Value);
			else if (!ParseFromXml (context, property.PropertyType, out value)) {
				// The property keeps its current value when the attribute can't be parsed.
				ParseUnknownElement (context);
				return;
			}
			// No conversion happens here: a value of the wrong type makes SetValue throw, and the
			// error lands on the owning model.
			property.SetValue (result, value, null);
		}

		/// <summary>
		/// The base records no defaults; a derived parser receives the native object before the
		/// document's settings are applied.
		/// </summary>
		protected virtual SerializableDictionary<string> GatherPropertyValues (object value)
		{
			return new SerializableDictionary<string> ();
		}

		protected virtual PropertyInfo XmlPropertyToClrProperty (object target, string xmlProperty)
		{
			// The first public property whose name matches ignoring case wins.
			return target.GetType ().GetProperties ().FirstOrDefault (p => p.Name.Equals (xmlProperty, StringComparison.OrdinalIgnoreCase));
		}

		protected virtual object XmlToEnum (Type enumType, string value)
		{
			// Ignores case; an unknown name throws, and the owning model keeps that as its error.
			return Enum.Parse (enumType, value, true);
		}

		/// <summary>
		/// The base knows no value element by its name alone.
		/// </summary>
		protected virtual bool ParseFromXml (ParseContext context, out object result)
		{
			result = null;
			return false;
		}

		/// <summary>
		/// Parses a value of the given type: nil (a null type), a float, and the geometry of
		/// rect, size and point elements.
		/// </summary>
		protected virtual bool ParseFromXml (ParseContext context, Type type, out object result)
		{
			// Missing geometry attributes default to 0. For example, an element with only width 10
			// and height 5 gives the rectangle (0, 0, 10, 5).
			var element = context.AsXElement;
			result = null;
			if (type == null)
				return true;
			// An attribute width="20" and an element with value="20" both pass the string 20 to
			// ToDesignerFloat; every other type needs an element.
			if (type == typeof (float))
				result = (element == null ? context.AsXAttribute.Value : element.AttributeOrDefault ("value")).ToDesignerFloat ();
			else if (element == null)
				return false;
			else if (type == typeof (RectangleF))
				result = new RectangleF (element.AttributeOrDefault ("x", 0f), element.AttributeOrDefault ("y", 0f), element.AttributeOrDefault ("width", 0f), element.AttributeOrDefault ("height", 0f));
			else if (type == typeof (SizeF))
				result = new SizeF (element.AttributeOrDefault ("width", 0f), element.AttributeOrDefault ("height", 0f));
			else if (type == typeof (PointF))
				result = new PointF (element.AttributeOrDefault ("x", 0f), element.AttributeOrDefault ("y", 0f));
			else
				return false;
			return true;
		}

		/// <summary>
		/// The base creates nothing and reports no error, so ParseCore yields only models and null
		/// values.
		/// </summary>
		protected virtual object InstantiateNativeObject (ParseContext context, out ProxiedException error)
		{
			error = null;
			return null;
		}

		/// <summary>
		/// ParseCore stores whatever this returns in place of the view; the base returns the view
		/// unchanged.
		/// </summary>
		protected virtual object WrapViewForRendering (object view)
		{
			return view;
		}

		/// <summary>
		/// Receives nodes that no writable property takes; the base drops them silently.
		/// </summary>
		protected virtual void ParseUnknownProperty (object result, ParseContext context)
		{
		}

		/// <summary>
		/// Receives nodes nothing could parse; with the base hook they leave no trace in the model.
		/// </summary>
		protected virtual void ParseUnknownElement (ParseContext context)
		{
		}

		// Models of the model elements among the container's children (others, such as
		// placeholders, are left out), each with the context's model as Parent.
		List<T> ParseModels<T> (ParseContext context, XElement container) where T : ModelObject
		{
			var models = new List<T> ();
			// A missing container yields an empty list, so handlers may pass a child element that
			// is absent.
			if (container != null)
				foreach (var element in container.Elements ().Where (e => TypeSystem.XmlTypeToModelType (e) != null)) {
					// The cast drops models of other types without error.
					var model = ParseModel (context, element) as T;
					if (model != null)
						models.Add (model);
				}
			return models;
		}

		ModelObject ParseModel (ParseContext context, XElement element)
		{
			var child = new ParseContext (context, element);
			ParseCore (child);
			// The child context holds the new model after ParseCore, whether ParseCore returned
			// the native object or the model.
			return child.ModelObject;
		}

		T ParseModel<T> (ParseContext context) where T : ModelObject
		{
			// Parses the handler's own node as a model; the result is null when the element maps
			// to another model type.
			return ParseModel (context, context.AsXElement) as T;
		}

		ProxiedView[] ParseViews (ParseContext context, XElement container)
		{
			return ParseModels<ProxiedView> (context, container).ToArray ();
		}

		protected virtual bool ParseElement (ProxiedUiKitObject model, ParseContext context)
		{
			// Claiming connections here keeps them from every later handler and from the property
			// setter.
			if (context.LocalName == "connections")
				return true;
			var metrics = model.SimulatedMetrics;
			// Read reports whether it recognised the element; only then is the metrics value
			// assigned back to the model.
			if (context.AsXElement == null || !metrics.Read (context.AsXElement))
				return false;
			model.SimulatedMetrics = metrics;
			return true;
		}

		protected virtual bool ParseElement (ProxiedView model, ParseContext context)
		{
			// Subviews match only the exact element that SubviewsElement names for the model's
			// type; for a table section that is its cells element.
			object frame;
			// A frame is read only from a keyed rect; other rects fall through to later handlers
			// or to properties.
			if (context.ElementKey == "frame" && context.LocalName == "rect" && ParseFromXml (context, typeof (RectangleF), out frame))
				model.ReadFrame ((RectangleF)frame);
			else if (context.LocalName == "constraints")
				model.Constraints = ParseModels<Constraint> (context, context.AsXElement).ToArray ();
			else if (context.AsXElement != null && context.AsXElement == model.SubviewsElement)
				model.Subviews = ParseViews (context, context.AsXElement);
			else
				return false;
			return true;
		}

		// The attributes of constraints and layout guides went into the native object when that
		// was made, and the model reads them from its element.
		protected virtual bool ParseElement (Constraint model, ParseContext context)
		{
			// Child elements are not claimed and fall through to the general handlers.
			return context.AsXAttribute != null;
		}

		protected virtual bool ParseElement (LayoutGuide model, ParseContext context)
		{
			return context.AsXAttribute != null;
		}

		protected virtual bool ParseElement (ProxiedTableViewSection model, ParseContext context)
		{
			// Claimed so the titles never reach the native section; the model reads both from its
			// element.
			return context.AttributeName == "headerTitle" || context.AttributeName == "footerTitle";
		}

		protected virtual bool ParseElement (Document model, ParseContext context)
		{
			if (context.AttributeName != "useAutolayout")
				return false;
			// Only the exact string YES turns autolayout on; any other value, such as yes, turns
			// it off.
			model.UseAutolayout = context.AsXAttribute.Value == "YES";
			return true;
		}

		protected virtual bool ParseElement (Storyboard model, ParseContext context)
		{
			if (context.LocalName == "scenes") {
				foreach (var scene in ParseModels<Scene> (context, context.AsXElement))
					model.AddScene (scene);
			} else if (context.LocalName == "simulatedMetricsContainer") {
				// A fresh container replaces any earlier defaults, and Read decides which child
				// elements it recognises.
				model.DefaultMetrics = new SimulatedMetricsContainer ();
				foreach (var element in context.AsXElement.Elements ())
					model.DefaultMetrics.Read (element);
			} else {
				return false;
			}
			return true;
		}

		protected virtual bool ParseElement (Xib model, ParseContext context)
		{
			if (context.LocalName != "objects")
				return false;
			// Every model among the objects is added, including ones that are not views.
			foreach (var o in ParseModels<ModelObject> (context, context.AsXElement))
				model.AddObject (o);
			return true;
		}

		protected virtual bool ParseElement (Scene model, ParseContext context)
		{
			if (context.LocalName != "objects")
				return false;
			// Only the object marked viewController becomes the scene's controller. If it is not a
			// ProxiedViewController, ViewController becomes null, and a later match overwrites an
			// earlier one.
			foreach (var o in ParseModels<ModelObject> (context, context.AsXElement))
				if (o.Element.AttributeOrDefault ("sceneMemberID") == "viewController")
					model.ViewController = o as ProxiedViewController;
			return true;
		}

		protected virtual bool ParseElement (ProxiedViewController model, ParseContext context)
		{
			// Keyed children are matched by key, the rest by local name; toolbarItems gets a fresh
			// collection each time it appears.
			if (context.ElementKey == "view")
				model.View = ParseModel<ProxiedView> (context);
			else if (context.LocalName == "navigationItem")
				model.NavigationItem = ParseModel<ProxiedNavigationItem> (context);
			else if (context.ElementKey == "tabBarItem")
				model.TabBarItem = ParseModel<ProxiedTabBarItem> (context);
			else if (context.LocalName == "toolbarItems") {
				model.ToolbarItems = new ToolbarItems ();
				model.ToolbarItems.AddRange (ParseModels<ProxiedBarButtonItem> (context, context.AsXElement));
			} else if (context.LocalName == "layoutGuides")
				model.LayoutGuides = ParseModels<LayoutGuide> (context, context.AsXElement).ToArray ();
			else
				return false;
			return true;
		}

		protected virtual bool ParseElement (ProxiedNavigationController model, ParseContext context)
		{
			if (context.ElementKey == "navigationBar")
				model.NavigationBar = ParseModel<ProxiedNavigationBar> (context);
			else if (context.ElementKey == "toolbar")
				model.Toolbar = ParseModel<ProxiedToolbar> (context);
			else if (context.AttributeName == "navigationBarHidden")
				model.NavigationBarHidden = context.AsXAttribute.Value == "YES";
			else if (context.AttributeName == "toolbarHidden")
				model.ToolbarHidden = context.AsXAttribute.Value == "YES";
			else
				return false;
			return true;
		}

		protected virtual bool ParseElement (ProxiedTabBarController model, ParseContext context)
		{
			if (context.ElementKey != "tabBar")
				return false;
			model.TabBar = ParseModel<ProxiedView> (context);
			return true;
		}

		protected virtual bool ParseElement (ProxiedPageViewController model, ParseContext context)
		{
			// Claims nothing, so every node goes on to the more general handlers and then to
			// properties.
			return false;
		}

		protected virtual bool ParseElement (ProxiedNavigationItem model, ParseContext context)
		{
			if (context.ElementKey == "leftBarButtonItem")
				model.LeftBarButtonItem = ParseModel<ProxiedBarButtonItem> (context);
			else if (context.ElementKey == "rightBarButtonItem")
				model.RightBarButtonItem = ParseModel<ProxiedBarButtonItem> (context);
			else
				return false;
			return true;
		}

		bool ParseItems (ProxiedBar model, ParseContext context)
		{
			// Shared by the navigation bar, toolbar and tab bar handlers: the items element
			// becomes the bar's subviews.
			if (context.LocalName != "items")
				return false;
			model.Subviews = ParseViews (context, context.AsXElement);
			return true;
		}

		protected virtual bool ParseElement (ProxiedNavigationBar model, ParseContext context)
		{
			return ParseItems (model, context);
		}

		protected virtual bool ParseElement (ProxiedToolbar model, ParseContext context)
		{
			return ParseItems (model, context);
		}

		protected virtual bool ParseElement (ProxiedTabBar model, ParseContext context)
		{
			return ParseItems (model, context);
		}

		protected virtual bool ParseElement (ProxiedSearchBar model, ParseContext context)
		{
			return false;
		}

		protected virtual bool ParseElement (ProxiedTextView model, ParseContext context)
		{
			return false;
		}

		protected virtual bool ParseElement (ProxiedTableView model, ParseContext context)
		{
			// Prototypes and sections both replace Subviews, so if both appear, the later element
			// wins.
			if (context.LocalName == "prototypes" || context.LocalName == "sections")
				model.Subviews = ParseViews (context, context.AsXElement);
			else if (context.ElementKey == "tableHeaderView")
				model.TableHeaderView = ParseModel<ProxiedView> (context);
			else if (context.ElementKey == "tableFooterView")
				model.TableFooterView = ParseModel<ProxiedView> (context);
			else
				return false;
			return true;
		}

		protected virtual bool ParseElement (ProxiedTableViewCell model, ParseContext context)
		{
			// The content view becomes the only subview. The rowHeight attribute is claimed and
			// left on the element, where RowHeight reads it.
			if (context.ElementKey == "contentView")
				model.Subviews = new[] { ParseModel<ProxiedView> (context) };
			else if (context.AttributeName != "rowHeight")
				return false;
			return true;
		}

		protected virtual bool ParseElement (ProxiedCollectionView model, ParseContext context)
		{
			if (context.LocalName == "cells")
				model.Subviews = ParseViews (context, context.AsXElement);
			else if (context.ElementKey == ProxiedCollectionView.HeaderViewKey)
				model.HeaderView = ParseModel<ProxiedCollectionReusableView> (context);
			else if (context.ElementKey == ProxiedCollectionView.FooterViewKey)
				model.FooterView = ParseModel<ProxiedCollectionReusableView> (context);
			else
				return false;
			return true;
		}

		protected virtual bool ParseElement (ProxiedCollectionViewCell model, ParseContext context)
		{
			if (context.ElementKey != "contentView")
				return false;
			// Unlike a table cell, the subviews come from the content view's subviews child, and
			// the content view itself gets no model. With no such child, the list is empty.
			model.Subviews = ParseViews (context, context.AsXElement.Element ("subviews"));
			return true;
		}

		protected virtual bool ParseElement (ProxiedSegmentedControl model, ParseContext context)
		{
			if (context.LocalName != "segments")
				return false;
			model.Subviews = ParseViews (context, context.AsXElement);
			return true;
		}

		protected virtual bool ParseElement (ProxiedButton model, ParseContext context)
		{
			return false;
		}

		protected virtual bool ParseElement (ProxiedDatePicker model, ParseContext context)
		{
			return false;
		}

		protected virtual bool ParseElement (ProxiedBarButtonItem model, ParseContext context)
		{
			if (context.ElementKey != "customView")
				return false;
			// The custom view becomes the item's only subview.
			model.Subviews = new[] { ParseModel<ProxiedView> (context) };
			return true;
		}
	}
}
