/*
 * Base proxy for UIKit objects. It holds the class hierarchy, default property values, a reference
 * to the live proxied object and five simulated metric slots. SimulatedMetrics packs the five
 * slots into a new container on every read and unpacks a container on write, so changing a
 * returned container does not change this object. The proxied object field is NonSerialized and is
 * not carried through serialization.
 */
using System;
using System.Linq;
using System.Xml.XPath;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedUiKitObject : VisualObject
	{
		[NonSerialized]
		object proxiedObject;
		
		public string[] ClassHierarchy { get; set; }
		/// <summary>
		/// The first hierarchy entry is used; when the hierarchy is empty the name is derived from
		/// the XML element's local name.
		/// </summary>
		public string ClassName { get { return ClassHierarchy.FirstOrDefault () ?? TypeSystem.XmlTypeToObjCType (Element.Name.LocalName); } }
		/// <summary>
		/// A CustomClass that has been set takes precedence over the built-in class name.
		/// </summary>
		public string DisplayClassName { get { return CustomClass ?? ClassName; } }
		public SerializableDictionary<string> DefaultPropertyValues { get; set; }
 		public object ProxiedObject { get { return proxiedObject; } set { proxiedObject = value; } }
		public bool HasTargetAction { get; set; }
		public SimulatedBottomBarMetrics SimulatedBottomBarMetrics { get; set; }
		public SimulatedDestinationMetrics SimulatedDestinationMetrics { get; set; }
		public SimulatedOrientationMetrics SimulatedOrientationMetrics { get; set; }
		public SimulatedStatusBarMetrics SimulatedStatusBarMetrics { get; set; }
		public SimulatedNavigationBarMetrics SimulatedTopBarMetrics { get; set; }
		public SimulatedMetricsContainer SimulatedMetrics
		{
			get
			{
				var container = new SimulatedMetricsContainer ();
				container.BottomBar = SimulatedBottomBarMetrics;
				container.Destination = SimulatedDestinationMetrics;
				container.Orientation = SimulatedOrientationMetrics;
				container.StatusBar = SimulatedStatusBarMetrics;
				container.TopBar = SimulatedTopBarMetrics;
				return container;
			}
			set
			{
				// The value must not be null, because its fields are read without a check.
				SimulatedBottomBarMetrics = value.BottomBar;
				SimulatedDestinationMetrics = value.Destination;
				SimulatedOrientationMetrics = value.Orientation;
				SimulatedStatusBarMetrics = value.StatusBar;
				SimulatedTopBarMetrics = value.TopBar;
			}
		}
		
		public ProxiedUiKitObject (params string[] classHierarchy)
		{
			ClassHierarchy = classHierarchy;
			// Every slot starts from the values of a fresh container.
			SimulatedMetrics = new SimulatedMetricsContainer();
		}
		
		public SimulatedMetricsContainer ReparseSimulatedMetrics ()
		{
			// This parses the object's own element again and casts the result to a view controller
			// proxy; any other result type throws InvalidCastException.
			ProxiedViewController vc = (ProxiedViewController)Parser.Instance.Parse (new ParseContext (null, null, Element, null, null));
			return vc.SimulatedMetrics;
		}
	}
}
