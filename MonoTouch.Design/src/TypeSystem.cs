/*
 * Maps document element names to the model classes that represent them and to the Objective-C
 * class names they stand for. Model lookup uses the element's local name in a fixed table. The
 * root document element is the exception: its class depends on whether its type attribute marks a
 * storyboard. A class name comes from a short exception table or, failing that, from the element
 * name with its first letter capitalized and "UI" in front.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// The model class of each document element that has one, and the class name an element stands for.
	/// </summary>
	public static class TypeSystem
	{
		/// <summary>
		/// Several names share one class. Controllers without extra parts use
		/// ProxiedViewController, and leaf views such as labels and image views use plain
		/// ProxiedView, whose CanAddChild needs IContainer. "collectionViewLayout" also maps to the
		/// flow layout class, and gesture recognizers map to the generic ProxiedUiKitObject.
		/// </summary>
		static readonly Dictionary<string, Type> ModelTypes = new Dictionary<string, Type> {
			{ "scene", typeof (Scene) },
			{ "viewController", typeof (ProxiedViewController) },
			{ "tableViewController", typeof (ProxiedViewController) },
			{ "collectionViewController", typeof (ProxiedViewController) },
			{ "glkViewController", typeof (ProxiedViewController) },
			{ "splitViewController", typeof (ProxiedViewController) },
			{ "navigationController", typeof (ProxiedNavigationController) },
			{ "tabBarController", typeof (ProxiedTabBarController) },
			{ "pageViewController", typeof (ProxiedPageViewController) },
			{ "view", typeof (ProxiedViewWithChildren) },
			{ "tableViewCellContentView", typeof (ProxiedViewWithChildren) },
			{ "containerView", typeof (ProxiedContainerView) },
			{ "scrollView", typeof (ProxiedScrollView) },
			{ "textView", typeof (ProxiedTextView) },
			{ "tableView", typeof (ProxiedTableView) },
			{ "tableViewCell", typeof (ProxiedTableViewCell) },
			{ "tableViewSection", typeof (ProxiedTableViewSection) },
			{ "collectionView", typeof (ProxiedCollectionView) },
			{ "collectionViewCell", typeof (ProxiedCollectionViewCell) },
			{ "collectionReusableView", typeof (ProxiedCollectionReusableView) },
			{ "collectionViewFlowLayout", typeof (ProxiedCollectionViewFlowLayout) },
			{ "collectionViewLayout", typeof (ProxiedCollectionViewFlowLayout) },
			{ "navigationBar", typeof (ProxiedNavigationBar) },
			{ "navigationItem", typeof (ProxiedNavigationItem) },
			{ "toolbar", typeof (ProxiedToolbar) },
			{ "tabBar", typeof (ProxiedTabBar) },
			{ "tabBarItem", typeof (ProxiedTabBarItem) },
			{ "barButtonItem", typeof (ProxiedBarButtonItem) },
			{ "searchBar", typeof (ProxiedSearchBar) },
			{ "segmentedControl", typeof (ProxiedSegmentedControl) },
			{ "segment", typeof (Segment) },
			{ "button", typeof (ProxiedButton) },
			{ "datePicker", typeof (ProxiedDatePicker) },
			{ "pageControl", typeof (ProxiedPageControl) },
			{ "progressView", typeof (ProxiedProgressView) },
			{ "slider", typeof (ProxiedSlider) },
			{ "stepper", typeof (ProxiedStepper) },
			{ "switch", typeof (ProxiedSwitch) },
			{ "textField", typeof (ProxiedTextField) },
			{ "control", typeof (ProxiedControl) },
			{ "window", typeof (ProxiedWindow) },
			{ "glkView", typeof (ProxiedGLKView) },
			{ "adBannerView", typeof (ProxiedADBannerView) },
			{ "label", typeof (ProxiedView) },
			{ "imageView", typeof (ProxiedView) },
			{ "activityIndicatorView", typeof (ProxiedView) },
			{ "pickerView", typeof (ProxiedView) },
			{ "mapView", typeof (ProxiedView) },
			{ "webView", typeof (ProxiedView) },
			{ "constraint", typeof (Constraint) },
			{ "viewControllerLayoutGuide", typeof (LayoutGuide) },
			{ "customObject", typeof (ProxiedUiKitObject) },
			{ "searchDisplayController", typeof (ProxiedUiKitObject) },
			{ "tapGestureRecognizer", typeof (ProxiedUiKitObject) },
			{ "panGestureRecognizer", typeof (ProxiedUiKitObject) },
			{ "pinchGestureRecognizer", typeof (ProxiedUiKitObject) },
			{ "swipeGestureRecognizer", typeof (ProxiedUiKitObject) },
			{ "rotationGestureRecognizer", typeof (ProxiedUiKitObject) },
			{ "longPressGestureRecognizer", typeof (ProxiedUiKitObject) },
		};

		// Element names whose class is not "UI" and the capitalized name.
		static readonly Dictionary<string, string> ObjCTypes = new Dictionary<string, string> {
			{ "customObject", "NSObject" },
			{ "constraint", "NSLayoutConstraint" },
			{ "glkView", "GLKView" },
			{ "glkViewController", "GLKViewController" },
			{ "mapView", "MKMapView" },
			{ "adBannerView", "ADBannerView" },
		};

		/// <summary>
		/// Example: "tableViewCell" gives "UITableViewCell", while "mapView" takes "MKMapView" from
		/// the table. An empty name throws on the first-character index, and a null name throws in
		/// the dictionary lookup.
		/// </summary>
		public static string XmlTypeToObjCType (string xmlElementName)
		{
			string name;
			if (ObjCTypes.TryGetValue (xmlElementName, out name))
				return name;
			return "UI" + char.ToUpperInvariant (xmlElementName [0]) + xmlElementName.Substring (1);
		}

		/// <summary>
		/// Null for elements that hold values, not objects of the model.
		/// </summary>
		internal static Type XmlTypeToModelType (XElement element)
		{
			Type type;
			// Builds a throwaway document holding only the type attribute, so IsStoryboard judges
			// the root by that attribute alone. If the attribute is absent, Attribute returns null
			// and the element is built without it.
			if (element.Name.LocalName == "document")
				return new XDocument (new XElement ("document", element.Attribute ("type"))).IsStoryboard () ? typeof (Storyboard) : typeof (Xib);
			// The lookup is case-sensitive on the local name, and any name not in the table gives
			// null.
			return ModelTypes.TryGetValue (element.Name.LocalName, out type) ? type : null;
		}
	}
}
