using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// The root of every model. Element is the object's node in the document; it travels through
	/// serialization as text, so a copy holds its own XML until Match binds it to the document again.
	/// </summary>
	[Serializable]
	public abstract class ModelObject
	{
		// Attributes whose value is the id of another object; ResetIds carries them over to the new ids.
		static readonly string[] ReferenceAttributes = { "destination", "firstItem", "secondItem", "textLabel", "detailTextLabel", "imageView" };

		[NonSerialized]
		XElement element;
		string elementText;
		[NonSerialized]
		IIdProvider idProvider;

		public XElement Element { get { return element; } internal set { element = value; } }
		public ModelObject Parent { get; internal set; }
		public IIdProvider IdProvider { get { return idProvider; } }
		public ProxiedException Error { get; private set; }

		public string Id {
			get { return element == null ? null : element.GetId (); }
		}

		public string CustomClass {
			get { return element.AttributeOrDefault ("customClass"); }
		}

		/// <summary>
		/// The document that owns this object, found up the Parent chain.
		/// </summary>
		public Document Storyboard {
			get {
				var m = this;
				while (m != null && !(m is Document))
					m = m.Parent;
				return (Document)m;
			}
		}

		public void SetError (Exception e)
		{
			Error = e as ProxiedException ?? new ProxiedException (e);
		}

		public void AddChild (ModelObject child)
		{
			AddChild (child, -1);
		}

		/// <summary>
		/// A negative or too large index appends. The child becomes this object's child unless
		/// AddChildCore handed it to another parent (a wrapper, a section).
		/// </summary>
		public void AddChild (ModelObject child, int index)
		{
			var parent = child.Parent;
			AddChildCore (child, index);
			if (child.Parent == parent)
				child.Parent = this;
			ChildAdded (child);
		}

		protected virtual void AddChildCore (ModelObject child, int index)
		{
			ThrowChildNotSupportException (child);
		}

		internal virtual void ChildAdded (ModelObject child)
		{
		}

		public virtual bool CanAddChild (ModelObject child)
		{
			return false;
		}

		protected void ThrowChildNotSupportException (ModelObject child)
		{
			throw new NotSupportedException (string.Format ("A {0} cannot be added to a {1}", child.GetType ().Name, GetType ().Name));
		}

		public void Remove ()
		{
			var view = Parent as ProxiedView;
			if (view != null)
				view.Subviews = view.Subviews.Where (v => v != this).ToArray ();
			Parent = null;
			if (element.Parent != null)
				element.Remove ();
		}

		/// <summary>
		/// Binds this object to the given element; the overrides bind their children to its sub-elements.
		/// </summary>
		public virtual void Match (XElement element, IIdProvider idProvider)
		{
			this.element = element;
			this.idProvider = idProvider;
		}

		/// <summary>
		/// Gives the objects new ids from their IdProvider, then points the references among them
		/// (outlets, segues, constraint items) at the new ids.
		/// </summary>
		public static void ResetIds (IEnumerable<ModelObject> objects)
		{
			var list = objects.ToList ();
			var idMap = new Dictionary<string, string> ();
			foreach (var o in list)
				o.ResetIds (idMap);
			string newId;
			foreach (var o in list)
				foreach (var attr in o.Element.DescendantsAndSelf ().Attributes ())
					if (ReferenceAttributes.Contains (attr.Name.LocalName) && idMap.TryGetValue (attr.Value, out newId))
						attr.Value = newId;
		}

		/// <summary>
		/// Every id in the element and below gets a new one; ids already given in this pass are kept.
		/// </summary>
		public virtual void ResetIds (IDictionary<string, string> idMap)
		{
			var given = new HashSet<string> (idMap.Values);
			foreach (var attr in IdAttributes ().ToList ())
				if (!given.Contains (attr.Value))
					SetNewId (attr, idMap);
		}

		protected void SetNewId (XAttribute idAttribute, IDictionary<string, string> idMap)
		{
			var newId = idProvider.CreateId ();
			if (idAttribute.Value.Length > 0)
				idMap [idAttribute.Value] = newId;
			idAttribute.Value = newId;
		}

		public virtual IEnumerable<string> WalkUsedIds ()
		{
			return IdAttributes ().Select (a => a.Value);
		}

		IEnumerable<XAttribute> IdAttributes ()
		{
			return element.DescendantsAndSelf ().Attributes ().Where (a => a.Name == "id" || a.Name == "sceneID");
		}

		[OnSerializing]
		void OnSerializing (StreamingContext context)
		{
			elementText = element == null ? null : element.ToString (SaveOptions.DisableFormatting);
		}

		[OnSerialized]
		void OnSerialized (StreamingContext context)
		{
			elementText = null;
		}

		[OnDeserialized]
		void OnDeserialized (StreamingContext context)
		{
			element = elementText == null ? null : XElement.Parse (elementText);
			elementText = null;
		}
	}
}
