using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// A model with a place on the canvas. Setting Frame writes the element's own frame rect when it
	/// has one; inside a constraint update phase an assignment records the constrained frame instead.
	/// </summary>
	[Serializable]
	public abstract class VisualObject : ModelObject
	{
		RectangleF frame;

		public virtual RectangleF Frame {
			get { return frame; }
			set {
				if (ProxiedView.InConstraintUpdatePhase) {
					ConstrainedFrame = value;
					return;
				}
				frame = value;
				if (Element != null)
					Element.SetRect ("frame", value, false);
			}
		}

		public RectangleF ConstrainedFrame { get; set; }
		public RectangleF DocumentFrameDelta { get; set; }
		public byte[] RenderedImage { get; set; }

		public IEnumerable<Outlet> Outlets {
			get { return Connections ("outlet").Select (e => new Outlet (e)); }
		}

		internal IEnumerable<XElement> Connections (string kind)
		{
			var connections = Element.Element ("connections");
			return connections == null ? Enumerable.Empty<XElement> () : connections.Elements (kind);
		}

		// The document's frame, taken as it is without writing it back.
		internal void ReadFrame (RectangleF value)
		{
			frame = ConstrainedFrame = value;
		}
	}

	[Serializable]
	public class Outlet
	{
		public string Property { get; private set; }
		public string Destination { get; private set; }

		internal Outlet (XElement element)
		{
			Property = element.AttributeOrDefault ("property");
			Destination = element.AttributeOrDefault ("destination");
		}
	}

	/// <summary>
	/// RichKind is the segue's kind, or for a relationship the relationship's name, with the
	/// children of a tab bar controller called "tab".
	/// </summary>
	[Serializable]
	public class Segue
	{
		public string Destination { get; private set; }
		public string RichKind { get; private set; }

		internal Segue (XElement element)
		{
			Destination = element.AttributeOrDefault ("destination");
			RichKind = element.AttributeOrDefault ("kind");
			if (RichKind == "relationship")
				RichKind = element.AttributeOrDefault ("relationship") == "viewControllers" ? "tab" : element.AttributeOrDefault ("relationship");
		}
	}
}
