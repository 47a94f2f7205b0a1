/*
 * Reads simulated-metrics child elements into a container of typed settings. The element name
 * picks one class, and Read fills the status bar, top bar, bottom bar, orientation or destination
 * slot. Tab bars and toolbars share the bottom-bar slot, and every screen or size kind shares the
 * destination slot, so a later element for the same slot replaces an earlier one. The metrics
 * classes copy the attributes they need when constructed and expose them with setters that are
 * private or internal.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// The simulated bars, screen and orientation a controller or view is shown with. TopBarSet
	/// tells that a top bar was assigned, even a null one.
	/// </summary>
	[Serializable]
	public class SimulatedMetricsContainer
	{
		SimulatedNavigationBarMetrics topBar;

		public SimulatedBottomBarMetrics BottomBar { get; set; }
		public SimulatedDestinationMetrics Destination { get; set; }
		public SimulatedOrientationMetrics Orientation { get; set; }
		public SimulatedStatusBarMetrics StatusBar { get; set; }
		public bool TopBarSet { get; private set; }

		public SimulatedNavigationBarMetrics TopBar {
			get { return topBar; }
			set { topBar = value; TopBarSet = true; }
		}

		/// <summary>
		/// Puts one metrics element into its slot, by the element's name; false for other elements.
		/// </summary>
		internal bool Read (XElement element)
		{
			// Dispatches on the local name only, so the element's namespace plays no part.
			switch (element.Name.LocalName) {
			case "simulatedStatusBarMetrics":
				StatusBar = new SimulatedStatusBarMetrics { StatusBarStyle = element.AttributeOrDefault ("statusBarStyle") };
				break;
			case "simulatedNavigationBarMetrics":
				TopBar = new SimulatedNavigationBarMetrics (element);
				break;
			case "simulatedTabBarMetrics":
				BottomBar = new SimulatedTabBarMetrics (element);
				break;
			case "simulatedToolbarMetrics":
				BottomBar = new SimulatedToolbarMetrics (element);
				break;
			case "simulatedOrientationMetrics":
				// Any orientation text that starts with "landscape" makes IsPortrait false, and an
				// absent attribute defaults to portrait.
				Orientation = new SimulatedOrientationMetrics { IsPortrait = !element.AttributeOrDefault ("orientation", "portrait").StartsWith ("landscape", StringComparison.Ordinal) };
				break;
			case "simulatedScreenMetrics":
				Destination = new SimulatedScreenMetrics { Type = element.AttributeOrDefault ("type") };
				break;
			case "freeformSimulatedSizeMetrics":
				Destination = new SimulatedFreeformSizeMetrics ();
				break;
			case "splitViewDetailSimulatedSizeMetrics":
				Destination = new SimulatedSplitViewDetailSizeMetrics ();
				break;
			case "splitViewMasterSimulatedSizeMetrics":
				Destination = new SimulatedSplitViewMasterSizeMetrics ();
				break;
			case "modalPageSheetSimulatedSizeMetrics":
				Destination = new SimulatedModalPageSheetMetrics ();
				break;
			case "modalFormSheetSimulatedSizeMetrics":
				Destination = new SimulatedModalFormSheetMetrics ();
				break;
			// Unknown names leave every slot untouched and return false, so the caller can tell
			// the element was not a metrics element.
			default:
				return false;
			}
			return true;
		}
	}

	[Serializable]
	public class SimulatedStatusBarMetrics
	{
		public string StatusBarStyle { get; internal set; }
	}

	/// <summary>
	/// The bar tint and title attributes are the document's elements, or native values on the
	/// server; they stay on the side that made them.
	/// </summary>
	[Serializable]
	public class SimulatedNavigationBarMetrics
	{
		/// <summary>
		/// Because these fields are marked NonSerialized, they are null after serialization, so
		/// BarTintColor and TitleTextAttributes read null on the receiving side.
		/// </summary>
		[NonSerialized]
		object barTintColor, titleTextAttributes;
		/// <summary>
		/// Kept as the raw attribute text, so an absent attribute (null) can fall back to the
		/// default given to IsTranslucent.
		/// </summary>
		readonly string translucent;

		public SimulatedNavigationBarMetrics ()
		{
		}

		internal SimulatedNavigationBarMetrics (XElement element)
		{
			// An absent barStyle becomes an empty string, not null.
			BarStyle = element.AttributeOrDefault ("barStyle", "");
			Prompted = element.AttributeOrDefault<bool> ("prompted", false);
			translucent = element.AttributeOrDefault ("translucent");
			barTintColor = element.ElementByKey ("barTintColor");
			titleTextAttributes = element.ElementByKey ("titleTextAttributes");
		}

		public string BarStyle { get; private set; }
		public bool Prompted { get; private set; }
		public ProxiedNavigationItem ParentNavigationItem { get; internal set; }
		public object BarTintColor { get { return barTintColor; } }
		public object TitleTextAttributes { get { return titleTextAttributes; } }

		public bool IsTranslucent (bool defaultValue)
		{
			// Only the exact text "YES" is translucent, and any other present value gives false.
			// Example: with no attribute, IsTranslucent (true) returns true.
			return translucent == null ? defaultValue : translucent == "YES";
		}
	}

	[Serializable]
	public abstract class SimulatedBottomBarMetrics
	{
		protected SimulatedBottomBarMetrics ()
		{
			// Assumes translucent, which matches what the element constructor gives for an absent
			// attribute.
			IsTranslucent = true;
		}

		protected SimulatedBottomBarMetrics (XElement element)
		{
			// Every value except the exact text "NO", including an absent attribute, counts as
			// translucent. The navigation bar differs: there an absent attribute takes the
			// caller's default and only "YES" is true.
			IsTranslucent = element.AttributeOrDefault ("translucent") != "NO";
		}

		public bool IsTranslucent { get; private set; }
	}

	[Serializable]
	public class SimulatedTabBarMetrics : SimulatedBottomBarMetrics
	{
		public SimulatedTabBarMetrics ()
		{
		}

		internal SimulatedTabBarMetrics (XElement element) : base (element)
		{
		}
	}

	[Serializable]
	public class SimulatedToolbarMetrics : SimulatedBottomBarMetrics
	{
		public SimulatedToolbarMetrics ()
		{
			BarStyle = "default";
		}

		internal SimulatedToolbarMetrics (XElement element) : base (element)
		{
			// An absent barStyle becomes "default", as in the parameterless constructor.
			BarStyle = element.AttributeOrDefault ("barStyle", "default");
		}

		public string BarStyle { get; private set; }
	}

	[Serializable]
	public abstract class SimulatedDestinationMetrics
	{
	}

	/// <summary>
	/// An empty Type is the 3.5-inch phone screen; any other type the 4-inch one.
	/// </summary>
	[Serializable]
	public class SimulatedScreenMetrics : SimulatedDestinationMetrics
	{
		public string Type { get; internal set; }
	}

	/// <summary>
	/// An empty Size means the view's own size.
	/// </summary>
	[Serializable]
	public class SimulatedFreeformSizeMetrics : SimulatedDestinationMetrics
	{
		public SizeF Size { get; private set; }
	}

	[Serializable]
	public class SimulatedSplitViewDetailSizeMetrics : SimulatedDestinationMetrics
	{
	}

	[Serializable]
	public class SimulatedSplitViewMasterSizeMetrics : SimulatedDestinationMetrics
	{
	}

	[Serializable]
	public class SimulatedModalPageSheetMetrics : SimulatedDestinationMetrics
	{
	}

	[Serializable]
	public class SimulatedModalFormSheetMetrics : SimulatedDestinationMetrics
	{
	}

	[Serializable]
	public class SimulatedOrientationMetrics
	{
		public bool IsPortrait { get; internal set; }
	}
}
