using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// One node under parse. The contexts of one parse share the root's cache, document, controller,
	/// custom class manager and window; the server's objects are typed object here and cast there.
	/// ModelObject is the owning model while the node's children are parsed, and the node's own model
	/// (or null for a value) once Parse or ParseCore has run on it.
	/// </summary>
	public class ParseContext
	{
		readonly ParseContext root;
		readonly object controller, customClassManager, window;
		readonly Dictionary<string, object> cache;
		Document storyboard;

		public ParseContext (object controller, object customClassManager, XObject node, ModelObject parentModel, object window)
		{
			root = this;
			this.controller = controller;
			this.customClassManager = customClassManager;
			this.window = window;
			cache = new Dictionary<string, object> ();
			XObject = node;
			ParentModel = parentModel;
			ViewsToHide = new string [0];
		}

		public ParseContext (ParseContext parent, XObject node, ModelObject parentModel = null, string[] viewsToHide = null)
		{
			root = parent.root;
			Parser = parent.Parser;
			XObject = node;
			ModelObject = parent.ModelObject;
			ParentModel = parentModel ?? parent.ModelObject;
			ViewsToHide = viewsToHide ?? parent.ViewsToHide;
		}

		public Parser Parser { get; set; }
		public bool IsRoot { get; set; }
		public XObject XObject { get; private set; }
		public XElement AsXElement { get { return XObject as XElement; } }
		public XAttribute AsXAttribute { get { return XObject as XAttribute; } }
		public string[] ViewsToHide { get; private set; }
		public ModelObject ModelObject { get; set; }

		/// <summary>
		/// The model the node hangs from, and the node's own model once that is made: a model
		/// parsed here gets it as Parent, and a layout guide finds its controller as ParentModel.Parent.
		/// </summary>
		public ModelObject ParentModel { get; internal set; }

		public string LocalName {
			get { return AsXElement != null ? AsXElement.Name.LocalName : AsXAttribute.Name.LocalName; }
		}

		public string ElementKey {
			get { return AsXElement.AttributeOrDefault ("key"); }
		}

		public string AttributeName {
			get { return AsXAttribute == null ? null : AsXAttribute.Name.LocalName; }
		}

		public IDictionary<string, object> Cache { get { return root.cache; } }
		public Document Storyboard { get { return root.storyboard; } set { root.storyboard = value; } }
		public object Controller { get { return root.controller; } }
		public object CustomClassManager { get { return root.customClassManager; } }
		public object Window { get { return root.window; } }

		/// <summary>
		/// A context for the same node whose model is still to be made, under the current model.
		/// </summary>
		public ParseContext CreateSubcontext ()
		{
			return new ParseContext (this, XObject) { ModelObject = null };
		}
	}
}
