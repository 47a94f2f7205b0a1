using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// The items that can be placed in a document, each an XML snippet, keyed by class name. The data
	/// (CatalogData) names the base class of each class it knows, and an item may be limited to system
	/// versions from its "ios" attribute on. The utility catalog holds the parts that are not offered on
	/// their own, such as a table view section.
	/// </summary>
	public class Catalog
	{
		static Dictionary<string, string> baseClasses;
		static Catalog main, utility;

		readonly Dictionary<string, CatalogItem> items = new Dictionary<string, CatalogItem> ();

		public static Catalog MainCatalog {
			get {
				if (main == null)
					SelectVersion (null);
				return main;
			}
		}

		public static Catalog UtilityCatalog {
			get {
				if (utility == null)
					SelectVersion (null);
				return utility;
			}
		}

		/// <summary>
		/// Keeps the items available on the given system version; null keeps them all.
		/// </summary>
		public static void SelectVersion (Version osVersion)
		{
			var data = XElement.Parse (CatalogData.Xml);
			baseClasses = data.Elements ("class").Where (c => c.Attribute ("base") != null)
				.ToDictionary (c => c.Attribute ("name").Value, c => c.Attribute ("base").Value);
			var newMain = new Catalog ();
			var newUtility = new Catalog ();
			foreach (var c in data.Elements ("class").Where (c => c.HasElements)) {
				var since = c.AttributeOrDefault ("ios");
				if (osVersion != null && since != null && osVersion < Version.Parse (since))
					continue;
				var item = new CatalogItem {
					Class = c.Attribute ("name").Value,
					Name = c.AttributeOrDefault ("title"),
					Snippet = new Snippet (c.Elements ().ToArray ()),
				};
				(c.AttributeOrDefault ("catalog") == "utility" ? newUtility : newMain).items [item.Class] = item;
			}
			main = newMain;
			utility = newUtility;
		}

		/// <summary>
		/// The item of the class, or else of its nearest base class that has one; null when none has.
		/// </summary>
		public CatalogItem GetItemForClass (string className)
		{
			for (var name = className; name != null; baseClasses.TryGetValue (name, out name)) {
				CatalogItem item;
				if (items.TryGetValue (name, out item))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Builds the models of the class's snippet, with ids fresh from the provider. The first is the
		/// object itself.
		/// </summary>
		public IEnumerable<ModelObject> CreateInstanceForClass (string className, IIdProvider idProvider)
		{
			var item = GetItemForClass (className);
			if (item == null)
				throw new ArgumentException (string.Format ("The catalog has no item for '{0}'", className), "className");
			var models = new List<ModelObject> ();
			foreach (var element in item.Snippet.CreateFragmentElements ()) {
				var context = new ParseContext (null, null, element, null, null);
				Parser.Instance.Parse (context);
				context.ModelObject.Match (element, idProvider);
				models.Add (context.ModelObject);
			}
			ModelObject.ResetIds (models);
			return models;
		}
	}

	[Serializable]
	public class CatalogItem
	{
		public string Class { get; set; }
		public string Name { get; set; }
		public bool IconDragImage { get; set; }
		public Snippet Snippet { get; set; }
	}

	/// <summary>
	/// The XML of a catalog item, kept as text so that it travels through serialization.
	/// </summary>
	[Serializable]
	public class Snippet
	{
		readonly string[] elements;

		public Snippet (XElement[] elements)
		{
			this.elements = elements.Select (e => e.ToString (SaveOptions.DisableFormatting)).ToArray ();
		}

		/// <summary>
		/// Fresh copies on every call, so that callers may edit them.
		/// </summary>
		public XElement[] CreateFragmentElements ()
		{
			return elements.Select (e => XElement.Parse (e)).ToArray ();
		}
	}
}
