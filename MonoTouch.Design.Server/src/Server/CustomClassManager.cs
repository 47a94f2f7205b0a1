/*
 * Registers user-defined Objective-C classes found by reflection, so the designer can offer them
 * in the toolbox and edit their properties. Add filters a type to concrete registered UIKit-side
 * classes, builds a CatalogItem from the nearest catalog entry of a base class with the
 * customClass attribute set, and gathers its browsable exported read/write properties. The type's
 * static constructor runs during Add, and any failure is stored on the info rather than thrown.
 * Entries are keyed by Objective-C name, which TryGetCustomClassInfo and ToType look up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using MonoTouch;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server
{
	public class CustomClassManager
	{
		/// <summary>
		/// Keyed by Objective-C type name. Adding a second type with the same name replaces the
		/// first entry.
		/// </summary>
		public SerializableDictionary<CustomClassInfo> Classes { get; set; }
		
		public CustomClassManager ()
		{
			Classes = new SerializableDictionary<CustomClassInfo> ();
		}
		
		/// <summary>
		/// Adds a type to the Classes dictionary and also tries to load it
		/// </summary>
		/// <param name="type">The type of the class to add</param>
		/// <returns>The deserialized CustomClassInfo for the type, or null</returns>
		public CustomClassInfo Add (System.Type type)
		{
			var ci = GetCustomClassInfo (type);
			if (ci != null) {
				try {
					// This throws if the class fails to initialize
					RuntimeHelpers.RunClassConstructor(ci.Type.TypeHandle);
				} catch (Exception ex) {
					ci.StaticCtorException = ex is TypeInitializationException ? ex.InnerException : ex;
				}
				Classes[ci.ObjCTypeName] = ci;
			}
			return ci;
		}
		
		public CustomClassInfo TryGetCustomClassInfo (string objcName)
		{
			CustomClassInfo info;
			// A null, empty or whitespace name returns null without a lookup.
			if (!string.IsNullOrWhiteSpace (objcName) && Classes.TryGetValue (objcName, out info))
				return info;
			return null;
		}
		
		public System.Type ToType (string objcName)
		{
			var info = TryGetCustomClassInfo (objcName);
			return info == null ? null : info.Type;
		}

		static CustomClassInfo GetCustomClassInfo (System.Type type)
		{
			// A candidate must be a concrete class with an IntPtr constructor, must not be
			// declared in MonoTouch itself, and must carry its own Register attribute; inherit is
			// false, so an attribute on a base class alone does not count.
			if (!type.IsClass)
				return null;
			if (type.IsAbstract)
				return null;
			if (type.GetConstructor (new System.Type[] { typeof(IntPtr) }) == null)
				return null;
			if (type.IsDeclaredInMonoTouch ())
				return null;
			
			var registerAttr = (RegisterAttribute)Attribute.GetCustomAttribute (type, typeof(RegisterAttribute), false);
			if (registerAttr == null)
				return null;
			// A Register attribute with no name falls back to the .NET full name.
			var exportedTypeName = registerAttr.Name ?? type.FullName;
			
			var catalogItem = GetCatalogItem (type, exportedTypeName);
			if (catalogItem == null)
				return null;
			
			var categoryAttr = (CategoryAttribute)Attribute.GetCustomAttribute (type, typeof(CategoryAttribute), false);
			// Subclasses of the table and collection view types and their controllers are flagged
			// with RequiresAttribute.
			var requires = type.IsSubclassOf (typeof(UITableView)) || type.IsSubclassOf (typeof(UITableViewController))
				|| type.IsSubclassOf (typeof(UICollectionView)) || type.IsSubclassOf (typeof(UICollectionViewController));
			
			return new CustomClassInfo {
				Type = type,
				ObjCTypeName = exportedTypeName,
				CustomProperties = GetCustomProperties (type),
				CatalogItem = catalogItem,
				ToolboxCategory = categoryAttr == null ? null : categoryAttr.Category,
				RequiresAttribute = requires,
			};
		}

		static CatalogItem GetCatalogItem (Type type, string objCTypeName)
		{
			var info = new CatalogItem ();
			
			var nameAttr = (DisplayNameAttribute)Attribute.GetCustomAttribute (type, typeof(DisplayNameAttribute), false);
			
			// Views, controllers and collection view layouts are always accepted. Any other type
			// must be both an NSObject and an IComponent, and it is then listed as an NSObject
			// shown by its icon.
			if (!typeof(UIView).IsAssignableFrom (type) && !typeof(UIViewController).IsAssignableFrom (type) && !typeof(UICollectionViewLayout).IsAssignableFrom (type)) {
				if (typeof(NSObject).IsAssignableFrom (type) && typeof(System.ComponentModel.IComponent).IsAssignableFrom (type)) {
					info.Class = "NSObject";
					info.IconDragImage = true;
				} else {
					return null;
				}
			}
			
			info.Name = nameAttr == null ? type.Name.ToHumanString() : nameAttr.DisplayName;
			
			var curType = type;
			CatalogItem item = null;
			// Walks up the base type chain and stops at the first class name found in the main
			// catalog, then the utility catalog. A custom subclass of a table view controller, for
			// example, borrows the table view controller's snippet.
			do {
				item = Catalog.MainCatalog.GetItemForClass (curType.Name) ?? Catalog.UtilityCatalog.GetItemForClass (curType.Name);
				curType = curType.BaseType;
			} while (item == null && curType != null);
			var snippet = item.Snippet;
			
			if (snippet == null)
				return null;
			
			var xelements = snippet.CreateFragmentElements ();
			if (xelements == null || xelements.Length < 1)
				return null;
			
			// Only the root class element of the first fragment is retargeted to the custom class
			// name.
			var xclassElement = GetRootClassElement (xelements[0]);
			xclassElement.SetAttributeValue ("customClass", objCTypeName);
			info.Snippet = new Snippet (xelements);
			
			return info;
		}

		static CustomPropertyInfo[] GetCustomProperties (Type type)
		{
			// Keyed by selector or property name, so a later property with the same name replaces
			// an earlier one.
			var items = new Dictionary<string,CustomPropertyInfo> ();
			foreach (var prop in type.GetProperties ()) {
				// Must be read/write
				if (!prop.CanRead || !prop.CanWrite)
					continue;
				
				// Must be able to show in property view
				var browsable = prop.GetCustomAttribute<BrowsableAttribute>(true);
				if (browsable == null || !browsable.Browsable)
					continue;
				
				// Must have an Export attribute
				var exportAttr = prop.GetCustomAttribute<ExportAttribute> (true);
				if (exportAttr == null)
					continue;
				
				var info = new CustomPropertyInfo {
					Name = exportAttr.Selector ?? prop.Name,
					DisplayName = prop.GetCustomAttributes<DisplayNameAttribute>().Select(dn => dn.DisplayName).FirstOrDefault() ?? prop.Name.ToHumanString(),
				};
				
				if (!TrySetupForType (info, prop.PropertyType)) {
					// Not serializable, ignore
					continue;
				}
				
				items[info.Name] = info;
			}
			
			// Only properties whose type TrySetupForType accepts remain.
			return items.Values.ToArray ();
		}
		
		static XElement GetRootClassElement (XElement element)
		{
			if (element.Name.LocalName == "scene") {
				// For a storyboard scene, the view controller element inside it is the one
				// retargeted. Its view child is removed from the snippet.
				element = element.Descendants().FirstWithAttributeValue ("sceneMemberID", "viewController");
				
				// Prevent the pesky view auto-creation go go
				var viewElement = element.Elements().FirstWithAttributeValue ("key", "view");
				if (viewElement != null)
					viewElement.Remove();
			}
			return element;
		}

		/// <summary>
		/// Maps supported .NET property types to the designer's editor format names. Enums are
		/// matched through their underlying type.
		/// </summary>
		static readonly Dictionary<System.Type, string> typeToFormat = new Dictionary<System.Type, string> {
			{ typeof(bool), "boolean" },
			{ typeof(int), "number" },
			{ typeof(short), "number" },
			{ typeof(long), "number" },
			{ typeof(string), "string" },
			{ typeof(SizeF), "size" },
			{ typeof(UIColor), "color" },
		};
		
		private static bool TrySetupForType (CustomPropertyInfo info, System.Type propertyType)
		{
			// Floats always get custom UI editing
			if (propertyType == typeof(float) || propertyType == typeof(double)) {
				info.Format = "number";
				info.FormatHint = "float";
				return true;
			}
			
			// Simple format types
			string format;
			
			// An enum is accepted only if its underlying type is mapped, so an int-backed enum
			// becomes number while a byte-backed one is rejected. Each name is paired with its
			// value converted to the underlying type.
			if (propertyType.IsEnum) {
				var underlyingType = System.Enum.GetUnderlyingType (propertyType);
				if (!typeToFormat.TryGetValue (underlyingType, out format))
					return false;
				var names = Enum.GetNames (propertyType);
				var values = Enum.GetValues (propertyType);
				info.Format = format;
				info.Values = new Tuple<string, object>[names.Length];
				// Names and values are paired by index from GetNames and GetValues.
				for (int i = 0; i < names.Length; i++)
					((Tuple<string, object>[]) info.Values) [i] = Tuple.Create (names [i], Convert.ChangeType (values.GetValue (i), underlyingType));
				return true;
			} else if (typeToFormat.TryGetValue (propertyType, out format)) {
				info.Format = format;
				return true;
			}

			// Everything else is not supported
			return false;
		}
	}
}
