using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// Extensions for easier use of the XLinq API
	/// </summary>
	public static class XLinqExtensions
	{
		public static bool IsStoryboard(this XDocument document)
		{
			// A document without a root gives false, because AttributeOrDefault returns null for a
			// null element.
			return document.Root.AttributeOrDefault("type") == "com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB";
		}

		public static bool IsXib(this XDocument document)
		{
			return document.Root.AttributeOrDefault("type") == "com.apple.InterfaceBuilder3.CocoaTouch.XIB";
		}

		#region XElement extensions

		/// <summary>
		/// An existing attribute keeps its value. defaultValue applies only when the attribute is
		/// created.
		/// </summary>
		public static XAttribute AttributeOrCreate(this XElement elem, string attribute, string defaultValue = "")
		{
			XAttribute attr = elem.Attribute(attribute);
			if (attr == null)
			{
				attr = new XAttribute(attribute, defaultValue);
				elem.Add(attr);
			}
			return attr;
		}

		public static XElement ElementOrCreate(this XElement element, string elementName)
		{
			var elem = element.Element(elementName);
			if (elem == null)
			{
				elem = new XElement(elementName);
				element.Add(elem);
			}
			return elem;
		}

		public static void ReplaceChildWithKey(this XElement element, string key, XElement newChild)
		{
			var oldChild = element.ElementByKey(key);
			if (oldChild == null)
				element.Add(newChild);
			else
			{
				// The new child goes in before the old one is removed, so it takes the old one's
				// position among its siblings. The key is set afterwards, so the result carries
				// the key even when newChild was built without one.
				oldChild.AddAfterSelf(newChild);
				oldChild.Remove();
			}
			newChild.SetAttributeValue("key", key);
		}

		public static string GetId(this XElement elem)
		{
			// ib3 has an id property
			return elem.AttributeOrDefault("id") ?? elem.AttributeOrDefault("sceneID");
		}

		public static SizeF? GetSize(this XElement parent, string key)
		{
			XElement elem = parent.ElementByKey(key);
			if (elem == null)
				return null;
			return new SizeF(
				elem.AttributeOrDefault("width", 0.0f),
				elem.AttributeOrDefault("height", 0.0f));
		}

		public static void SetSize(this XElement parent, string key, SizeF size, bool createIfAbsent = true)
		{
			// Only size elements are searched, so a child of another tag with this key is left
			// alone and a new size element is added beside it.
			XElement sizeElem = parent.Elements("size").FirstWithAttributeValue("key", key);
			if (sizeElem == null)
			{
				if (!createIfAbsent)
					return;
				sizeElem = new XElement("size", new XAttribute("key", key));
				parent.Add(sizeElem);
			}

			sizeElem.SetAttributeValue("width", size.Width.ToDesignerString());
			sizeElem.SetAttributeValue("height", size.Height.ToDesignerString());
		}

		public static RectangleF? GetInset(this XElement parent, string key)
		{
			XElement insetElem = parent.Elements("inset").FirstWithAttributeValue("key", key);
			if (insetElem == null)
				return null;

			float l = insetElem.AttributeOrDefault("minX", 0.0f);
			float t = insetElem.AttributeOrDefault("minY", 0.0f);
			return new RectangleF(
				-l,
				-t,
				insetElem.AttributeOrDefault("maxX", 0.0f) + l,
				insetElem.AttributeOrDefault("maxY", 0.0f) + t);
		}

		public static RectangleF? GetRect(this XElement parent, string key)
		{
			XElement elem = parent.Elements("rect").FirstWithAttributeValue("key", key);
			if (elem == null)
				return null;

			return new RectangleF(
				elem.AttributeOrDefault("x", 0.0f),
				elem.AttributeOrDefault("y", 0.0f),
				elem.AttributeOrDefault("width", 0.0f),
				elem.AttributeOrDefault("height", 0.0f));
		}

		public static void SetRect(this XElement parent, string key, RectangleF value, bool createIfAbsent = true)
		{
			XElement rectElem = parent.Elements("rect").FirstWithAttributeValue("key", key);
			if (rectElem == null)
			{
				if (!createIfAbsent)
					return;
				rectElem = new XElement("rect", new XAttribute("key", key));
				parent.Add(rectElem);
			}

			rectElem.SetAttributeValue("x", value.X.ToDesignerString());
			rectElem.SetAttributeValue("y", value.Y.ToDesignerString());
			rectElem.SetAttributeValue("width", value.Width.ToDesignerString());
			rectElem.SetAttributeValue("height", value.Height.ToDesignerString());
		}

		public static void SetPoint(this XElement parent, string key, PointF value)
		{
			var pointElem = parent.Elements("point").FirstWithAttributeValue("key", key);
			if (pointElem == null)
			{
				pointElem = new XElement("point", new XAttribute("key", key));
				parent.Add(pointElem);
			}
			pointElem.SetAttributeValue("x", value.X.ToDesignerString());
			pointElem.SetAttributeValue("y", value.Y.ToDesignerString());
		}

		public static bool RemoveByKey(this XElement element, string key)
		{
			// SafeRemove tolerates a missing child. The return value tells whether anything was
			// removed.
			var child = element.ElementByKey(key);
			child.SafeRemove();
			return child != null;
		}

		public static XElement ElementByKey(this XElement parent, string key)
		{
			// other elements are 'key' with an attribute 'key'
			return parent.Elements().
				FirstOrDefault(n => ((string)n.Attribute("key")) == key);
		}

		/// <summary>
		/// Retrieve attribute value of elem or default if not available.
		/// </summary>
		public static string AttributeOrDefault(this XElement elem, string attribute, string defaultValue = null)
		{
			if (elem == null)
				return defaultValue;

			XAttribute attr = elem.Attribute(attribute);
			if (attr == null)
				return defaultValue;
			return attr.Value;
		}

		/// <summary>
		/// Retrieve attribute value of elem or default if not available.
		/// Try to perform type conversion.
		/// </summary>
		public static TVal AttributeOrDefault<TVal>(this XElement elem, string attribute, [Optional] TVal defaultValue)
		{
			// Unlike the string overload, elem is dereferenced here, so it must not be null.
			XAttribute attr = elem.Attribute(attribute);
			if (attr != null)
			{
				try
				{
					// Every present bool attribute yields true or false, never the default. "YES"
					// and "true" match in any case, but "1" must match exactly.
					if (typeof(TVal) == typeof(bool))
					{
						return (TVal)(object)(string.Equals("YES", attr.Value, StringComparison.OrdinalIgnoreCase) ||
							string.Equals("true", attr.Value, StringComparison.OrdinalIgnoreCase) ||
							string.Equals("1", attr.Value));
					}
					// InvariantCulture makes "1.5" parse the same on every machine. A text that
					// cannot convert falls back to the default instead of throwing.
					return (TVal)Convert.ChangeType(attr.Value, typeof(TVal), CultureInfo.InvariantCulture);
				}
				catch (InvalidCastException) { }
				catch (FormatException) { }
				catch (OverflowException) { }
				catch (ArgumentNullException) { }
			}
			return defaultValue;
		}

		/// <summary>
		/// Sets the attribute value, or removes the attribute if the new value equals the default value
		/// </summary>
		public static void SetAttributeValueOrDefault(this XElement elem, string attribute, object value, object defaultValue)
		{
			// Boxed values are compared with Equals, so a boxed 0 matches another boxed 0. A null
			// value with a non-null default reaches SetAttributeValue, which removes the
			// attribute.
			if (defaultValue == value || (value != null && value.Equals(defaultValue)))
			{
				XAttribute attr = elem.Attribute(attribute);
				if (attr != null)
					attr.Remove();
			}
			else
				elem.SetAttributeValue(attribute, value);
		}

		/// <summary>
		/// Finds the first element that has an attribute match with a given value
		/// </summary>
		public static XElement FirstWithAttributeValue(this IEnumerable<XElement> elements, string attributeName, string value)
		{
			foreach (var child in elements)
			{
				var attribute = child.Attribute(attributeName);
				if (attribute != null && attribute.Value == value)
					return child;
			}
			return null;
		}

		public static string FirstAttributeValue(this IEnumerable<XElement> elements, string attributeName)
		{
			foreach (var child in elements)
			{
				var attribute = child.Attribute(attributeName);
				if (attribute != null)
					return attribute.Value;
			}
			return null;
		}

		/// <summary>
		/// Get the index of an element in a reference equal enumeration. -1 is returned, if no match was found.
		/// </summary>
		public static int IndexOf(this IEnumerable<XElement> elements, XElement child)
		{
			// Positions count elements only and match by reference, so an equal copy is not found.
			int i = -1;
			foreach (var elem in elements)
			{
				i++;
				if (object.ReferenceEquals(elem, child))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Whether the element can be moved one step back in the child sequence
		/// </summary>
		public static bool CanMoveUp(this XElement element, XElement child)
		{
			var elements = element.Elements();
			int index = elements.IndexOf(child);
			return index != -1 && index < (elements.Count() - 1);
		}

		/// <summary>
		/// Whether the element can be moved one step forward in the child sequence
		/// </summary>
		public static bool CanMoveDown(this XElement element, XElement child)
		{
			var elements = element.Elements();
			int index = elements.IndexOf(child);
			return index > 0;
		}

		public static void MoveUp(this XElement element, XElement child)
		{
			// "Up" here means one step toward the end of the child list: the child is re-inserted
			// after its following sibling. CanMoveUp rules out the last element, so a following
			// sibling exists.
			if (!CanMoveUp(element, child))
				return;
			var next = child.ElementsAfterSelf().First();
			child.Remove();
			next.AddAfterSelf(child);
		}

		public static void MoveDown(this XElement element, XElement child)
		{
			if (!CanMoveDown(element, child))
				return;
			var prev = child.ElementsBeforeSelf().Last();
			child.Remove();
			prev.AddBeforeSelf(child);
		}

		public static void MoveTop(this XElement element, XElement child)
		{
			if (!CanMoveUp(element, child))
				return;
			// The anchor is read before the child is detached. Because the child is never the last
			// element here, it ends up after every other node.
			var last = element.LastNode;
			child.Remove();
			last.AddAfterSelf(child);
		}

		public static void MoveBottom(this XElement element, XElement child)
		{
			if (!CanMoveDown(element, child))
				return;
			var first = element.FirstNode;
			child.Remove();
			first.AddBeforeSelf(child);
		}

		public static void InsertAt(this XElement element, int index, XElement child)
		{
			// An index that is negative or past the last element appends the child at the end.
			var indexElem = element.Elements().ElementAtOrDefault(index);
			if (indexElem == null)
				element.Add(child);
			else
				indexElem.AddBeforeSelf(child);
		}

		/// <summary>
		/// Execute an action in case that the given propertyKey is present as the key of a child
		/// </summary>
		public static void IfHasProperty(this XElement parent, string propertyKey, Action<XElement> ifTrue, Action ifFalse = null)
		{
			if (propertyKey == null)
				throw new ArgumentNullException("propertyKey");

			// Only the first child with a matching key is passed on, so ifTrue runs at most once.
			// A null key would match every child without a key attribute, so it is rejected.
			using (var match = parent.Elements().Where((child) => child.AttributeOrDefault("key") == propertyKey).GetEnumerator())
			{
				if (!match.MoveNext())
				{
					if (ifFalse != null)
						ifFalse();
					return;
				}

				ifTrue(match.Current);
			}
		}

		/// <summary>
		/// Execute an action in case that the given propertyKey is present as the string name of an attribute
		/// </summary>
		public static void IfHasProperty(this XElement parent, string propertyKey, Action<XAttribute> ifTrue, Action ifFalse = null)
		{
			if (propertyKey == null)
				throw new ArgumentNullException("propertyKey");

			var attr = parent.Attribute(propertyKey);
			if (attr == null)
			{
				if (ifFalse != null)
					ifFalse();
				return;
			}

			ifTrue(attr);
		}

		/// <summary>
		/// Finds the first element in a xib/storyboard with a xib 'id' attribute that matches a given id
		/// </summary>
		public static XElement FindById(this XDocument document, string id)
		{
			// Descendants of a document includes the root element. A null id matches the first
			// element without an id attribute.
			return document.Descendants().FirstOrDefault(delegate(XElement e) {
				return e.AttributeOrDefault("id") == id;
			});
		}

		/// <summary>
		/// Finds an element in a xib/storyboard with a xib 'id' attribute that matches a given id, searching from a given reference
		/// </summary>
		public static XElement FindById(this XElement elem, string id)
		{
			// The search climbs to the topmost ancestor, so it covers the whole tree and not just
			// the subtree below elem. Descendants excludes that top element itself.
			var root = elem;
			while (root.Parent != null)
				root = root.Parent;

			return root.Descendants().FirstOrDefault(delegate(XElement e) {
				return e.AttributeOrDefault("id") == id;
			});
		}

		/// <summary>
		/// Obtains or creates a new attribute if the attribute is not present.
		/// </summary>
		public static XAttribute GetOrCreateAttribute(this XElement parent, XName name, Func<XAttribute> factory = null)
		{
			XAttribute attr = parent.Attribute(name);
			if(attr == null)
			{
				attr = factory != null ?
					factory() :
					new XAttribute(name,string.Empty);
				parent.Add(attr);
			}
			return attr;
		}

		/// <summary>
		/// Obtains or creates a child element with the given name.
		/// </summary>
		public static XElement GetOrCreate(this XElement parent, XName name, Func<XElement> factory = null)
		{
			XElement child = parent.Element(name);
			if (child == null)
			{
				child = factory != null ?
					factory() :
					new XElement(name);
				parent.Add(child);
			}
			return child;
		}

		/// <summary>
		/// Obtains or creates a child element with the given key.
		/// </summary>
		public static XElement GetOrCreateWithKey(this XElement parent, string key, string tagNameToCreate)
		{
			return GetOrCreateWithKey(parent, key, () => new XElement(tagNameToCreate, new XAttribute("key", key)));
		}

		/// <summary>
		/// Obtains or creates a child element with the given key.
		/// </summary>
		public static XElement GetOrCreateWithKey(this XElement parent, string key, Func<XElement> factory)
		{
			XElement child = parent.ElementByKey(key);
			if (child == null)
			{
				child = factory();
				parent.Add(child);
			}
			return child;
		}

		/// <summary>
		/// Obtains or creates a collection of elements with the given name in a parent element
		/// </summary>
		public static IEnumerable<XElement> GetAllOrCreate(this XElement parent, XName name, Func<XElement> factory = null)
		{
			// When elements already exist, the result is a live query that reflects later changes.
			// When one is created, the result is a fixed one-element array.
			var elements = parent.Elements(name);
			if (elements == null || !elements.Any())
			{
				elements = new[] { factory != null ? factory() : new XElement(name) };
				parent.Add(elements.First());
			}
			return elements;
		}

		/// <summary>
		/// Ensures that the given element has a certain number of elements of a certain tag name, adding or removing elements as necessary.
		/// </summary>
		public static void EnsureChildNumbers(this XElement parent, XName name, int expectedCount, Func<XElement> factory = null)
		{
			// Missing elements are appended at the end, calling the factory once for each. Excess
			// ones are removed from the tail, and a negative count removes them all.
			int count = parent.Elements(name).Count();
			int delta = Math.Abs(expectedCount - count);
			if (count < expectedCount)
				parent.Add(Enumerable.Range(0, delta).Select(i => factory != null ? factory() : new XElement(name)));
			else if (count > expectedCount)
				parent.Elements(name).Skip(expectedCount).Remove();
		}

		/// <summary>
		/// Removes the element from the document, if it not null
		/// </summary>
		public static void SafeRemove(this XElement element)
		{
			if (element != null)
				element.Remove();
		}

		/// <summary>
		/// Creates a deep copy of the given element
		/// </summary>
		public static XElement Clone(this XElement element)
		{
			// The copy is deep and has no parent.
			return new XElement(element);
		}
		#endregion

		#region Things with Type-Switching

		public static TResult TypeSwitchedOperation<TResult, TA, TB>(
			object operand, 
			Func<TA, TResult> ifTypeA, 
			Func<TB, TResult> ifTypeB)
			where TA : class
			where TB : class
		{
			// TA is tried first, so an operand of both types goes to ifTypeA. A null operand
			// matches neither type and fails inside GetType.
			TA resA;
			if ((resA = operand as TA) != null)
				return ifTypeA(resA);
			TB resB;
			if ((resB = operand as TB) != null)
				return ifTypeB(resB);
			throw new NotSupportedException(operand.GetType().ToString());
		}

		public static void TypeSwitchedOperation<TA, TB>(
			object operand,
			Action<TA> ifTypeA,
			Action<TB> ifTypeB
			) where TA : class where TB : class
		{
			TA resA;
			if ((resA = operand as TA) != null)
				ifTypeA(resA);
			else
			{
				TB resB;
				if ((resB = operand as TB) != null)
					ifTypeB(resB);
				else
					throw new NotSupportedException(operand.GetType().ToString());
			}
		}

		#endregion

		#region XObject extensions
		public static void Remove(this XObject obj)
		{
			TypeSwitchedOperation<XNode, XAttribute>(obj, node => node.Remove(), attr => attr.Remove());
		}

		public static string GetValue(this XObject obj)
		{
			return TypeSwitchedOperation(obj, (XElement elem) => elem.Value, (XAttribute attr) => attr.Value);
		}

		public static void SetValue(this XObject obj, string value)
		{
			TypeSwitchedOperation(obj, (XElement elem) => elem.Value = value, (XAttribute attr) => attr.Value = value);
		}

		public static XObject GetPrevious(this XObject obj)
		{
			return TypeSwitchedOperation<XObject, XNode, XAttribute>(obj, node => node.PreviousNode, attr => attr.PreviousAttribute);
		}

		public static XObject GetNext(this XObject obj)
		{
			return TypeSwitchedOperation<XObject, XNode, XAttribute>(obj, node => node.NextNode, attr => attr.NextAttribute);
		}

		public static XElement GetElement(this XObject obj)
		{
			// Objects that are neither element nor attribute, such as text nodes, yield null here.
			try
			{
				return TypeSwitchedOperation(obj, (XElement elem) => elem, (XAttribute attr) => attr.Parent);
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}

		public static void AddAt(this XObject obj, XObject anchor, AnchorRelation relation)
		{
			TypeSwitchedOperation<XNode, XAttribute>(obj, node => node.AddAt(anchor, relation), attr => attr.AddAt(anchor, relation));
		}

		public static void AddAt(this XAttribute obj, XObject anchor, AnchorRelation relation)
		{
			// Parent appends to the anchor. Otherwise the anchor must be an attribute, and the
			// whole attribute list is rebuilt, because XLinq has no positional insert for
			// attributes.
			if (relation == AnchorRelation.Parent)
				((XContainer)anchor).Add(obj);
			else
			{
				var parent = anchor.Parent;
				if (parent == null)
					throw new ArgumentException("Anchor is not parented", "existing");
				var attributes = parent.Attributes().ToList();
				int index = attributes.IndexOf((XAttribute)anchor);
				// Previous means the anchor comes before obj, so obj goes one slot after it. Next
				// keeps the anchor's index, which places obj just before it.
				if (relation == AnchorRelation.Previous)
					index++;

				attributes.Insert(index, obj);
				parent.ReplaceAttributes(attributes.ToArray());
			}
		}

		public static void AddAt(this XNode obj, XObject anchor, AnchorRelation relation)
		{
			switch (relation)
			{
				case AnchorRelation.Parent:
					((XContainer)anchor).Add(obj);
					break;
				case AnchorRelation.Next:
					((XNode)anchor).AddBeforeSelf(obj);
					break;
				case AnchorRelation.Previous:
					((XNode)anchor).AddAfterSelf(obj);
					break;
				// Root replaces the document's root element. Any other relation value adds
				// nothing.
				case AnchorRelation.Root:
					((XDocument)anchor).Root.ReplaceWith(obj);
					break;
			}
		}

		#endregion
	}
}
