/*
 * Static factories each build one UIKit or Foundation object from the XML element in a
 * ParseContext, reading attributes and falling back to fixed defaults when they are absent. The
 * collection view factory parses its frame and layout child elements by calling
 * context.Parser.ParseCore with a child context, so those results come from other factories.
 * Controllers, tables and container views get PlaceholderView content so that empty items still
 * show a caption on the design surface. Constraint creation looks up its items by id in
 * context.Cache, so it only yields a constraint once the referenced objects have been parsed and
 * cached. The static Delegates list is the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using System.Xml.Linq;
using System.Globalization;

namespace MonoTouch.Design
{
	static class TypeInstantiators
	{
		/// <summary>
		/// The root controller's view is a placeholder whose hint text tells the user how to
		/// connect a real root view controller.
		/// </summary>
		public static UINavigationController CreateNavigationController (ParseContext context)
		{
			return new UINavigationController (new UIViewController {
				View = new PlaceholderView ("Navigation Controller", "Ctrl+drag from here to set root view controller.", PlaceholderStyle.ViewController)
			});
		}

		public class PageViewControllerDelegate : UIPageViewControllerDelegate
		{
			/// <summary>
			/// Returns the spine location the controller already has, so rotation keeps whatever
			/// was set at construction.
			/// </summary>
			public override UIPageViewControllerSpineLocation GetSpineLocation (UIPageViewController pageViewController, UIInterfaceOrientation orientation)
			{
				return pageViewController.SpineLocation;
			}
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Large switch statements okay here.")]
		public static UIPageViewController CreatePageViewController (ParseContext context)
		{
			// Each of the three settings keeps its default (PageCurl, Horizontal, Min) unless its
			// attribute is present; the default stays in force whenever the attribute is missing.
			var transitionStyle = UIPageViewControllerTransitionStyle.PageCurl;
			if (context.AsXElement.Attribute ("transitionStyle") != null)
				transitionStyle = ServerTypeSystem.XmlToEnum<UIPageViewControllerTransitionStyle> (context.AsXElement.AttributeOrDefault ("transitionStyle", null));

			var navigationOrientation = UIPageViewControllerNavigationOrientation.Horizontal;
			if (context.AsXElement.Attribute ("navigationOrientation") != null)
				navigationOrientation = ServerTypeSystem.XmlToEnum<UIPageViewControllerNavigationOrientation> (context.AsXElement.AttributeOrDefault ("navigationOrientation", null));

			var spineLocation = UIPageViewControllerSpineLocation.Min;
			if (context.AsXElement.Attribute ("spineLocation") != null)
				spineLocation = ServerTypeSystem.XmlToEnum<UIPageViewControllerSpineLocation> (context.AsXElement.AttributeOrDefault ("spineLocation", null));
				
			var pageViewController = new UIPageViewController (transitionStyle, navigationOrientation, spineLocation);
			// A Mid spine shows two pages side by side and needs two view controllers; any other
			// spine takes one, e.g. spineLocation="mid" gives an array of 2.
			int numViewControllers = pageViewController.SpineLocation != UIPageViewControllerSpineLocation.Mid ? 1 : 2;
			var viewControllers = new UIViewController[numViewControllers];
			for (int i = 0; i < viewControllers.Length; i++) {
			    viewControllers[i] = new UIViewController { View = new PlaceholderView ("Page View Controller", PlaceholderStyle.ViewController) };
			}
			pageViewController.SetViewControllers (viewControllers, UIPageViewControllerNavigationDirection.Forward, false, null);
			
			// The delegate answers spine queries with the controller's current spine location.
			var d = new PageViewControllerDelegate ();
			pageViewController.Delegate = d;
			// The static list holds a managed reference to each delegate for as long as the
			// process runs, since the Delegate property alone does not keep the wrapper alive.
			Delegates.Add (d); // Need to keep a reference around for the life of the controller.
			
			// Reading View makes UIKit load the controller's view now, before the controller is
			// returned.
			GC.KeepAlive (pageViewController.View);// HACK: Need to keep things attached so the outlets get connected.
			
			return pageViewController;
		}
		/// <summary>
		/// Shared by every call to CreatePageViewController; entries are added and never removed in
		/// this class.
		/// </summary>
		static List<PageViewControllerDelegate> Delegates = new List<PageViewControllerDelegate> ();

		public static UITabBarController CreateTabBarController (ParseContext context)
		{
			var emptyTabbar = new PlaceholderView ("Tab Bar Controller", "Ctrl+drag from here to add a tab.", PlaceholderStyle.ViewController);
			var tbc = new UITabBarController ();
			// The placeholder goes below the tab bar so the bar stays drawn on top of it.
			tbc.View.InsertSubviewBelow (emptyTabbar, tbc.TabBar);
			return tbc;
		}

		/// <summary>
		/// Reports zero sections and zero items, so the collection view renders empty and the cell
		/// methods have nothing to build.
		/// </summary>
		class CustomCollectionViewDataSource : UICollectionViewDataSource
		{
			public override UICollectionViewCell GetCell (UICollectionView collectionView, NSIndexPath indexPath)
			{
				return null;
			}

			public override UICollectionReusableView GetViewForSupplementaryElement (UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath)
			{
				return null;
			}

			public override int NumberOfSections (UICollectionView collectionView)
			{
				return 0;
			}

			public override int GetItemsCount (UICollectionView collectionView, int section)
			{
				return 0;
			}
		}

		public static UICollectionView CreateCollectionView (ParseContext context)
		{
			var frameElement = context.AsXElement.ElementByKey ("frame");
			var layoutElement = context.AsXElement.ElementByKey ("collectionViewLayout");
			// With no frame element the view starts with an empty rectangle; otherwise the frame
			// element is parsed recursively by the shared parser.
			RectangleF frame = frameElement == null ? RectangleF.Empty : (RectangleF)context.Parser.ParseCore (new ParseContext (context, frameElement));
			UICollectionViewLayout layout = new UICollectionViewFlowLayout ();
			// A plain flow layout is used unless the layout element has another tag name or names
			// a custom class, in which case the parser builds it.
			if (layoutElement.Name.LocalName != "collectionViewLayout" || layoutElement.AttributeOrDefault("customClass") != null)
				layout = (UICollectionViewLayout)context.Parser.ParseCore (new ParseContext (context, layoutElement));
			var collectionView = new UICollectionView (frame, layout);
			// Cell, header and footer classes are registered under fixed reuse identifiers so the
			// view can dequeue them if asked.
			collectionView.RegisterClassForCell (typeof (UICollectionViewCell), new NSString ("cell"));
			collectionView.RegisterClassForSupplementaryView (typeof (UICollectionReusableView), UICollectionElementKindSection.Header, new NSString ("header"));
			collectionView.RegisterClassForSupplementaryView (typeof (UICollectionReusableView), UICollectionElementKindSection.Footer, new NSString ("footer"));
			collectionView.DataSource = new CustomCollectionViewDataSource ();
			return collectionView;
		}
		
		public static UICollectionViewFlowLayout CreateCollectionViewFlowLayout (ParseContext context)
		{
			var layout = new UICollectionViewFlowLayout ();
			// Missing sizes fall back to a zero SizeF.
			layout.HeaderReferenceSize = context.AsXElement.GetSize ("headerReferenceSize") ?? default (SizeF);
			layout.FooterReferenceSize = context.AsXElement.GetSize ("footerReferenceSize") ?? default (SizeF);;
			layout.ItemSize = context.AsXElement.GetSize ("itemSize") ?? default (SizeF);
			var inset = context.AsXElement.ElementByKey ("sectionInset") ?? new XElement("inset");
			// UIEdgeInsets takes top, left, bottom, right, so minY→top, minX→left, maxY→bottom,
			// maxX→right; minY="10" minX="5" gives insets (10, 5, 0, 0).
			layout.SectionInset = new UIEdgeInsets (inset.AttributeOrDefault ("minY", 0f), inset.AttributeOrDefault ("minX", 0f), inset.AttributeOrDefault ("maxY", 0f), inset.AttributeOrDefault ("maxX", 0f));
			layout.MinimumInteritemSpacing = context.AsXElement.AttributeOrDefault ("minimumInteritemSpacing", 0f);
			layout.MinimumLineSpacing = context.AsXElement.AttributeOrDefault ("minimumLineSpacing", 0f);
			// Without the attribute the scroll direction is parsed from "vertical".
			layout.ScrollDirection = ServerTypeSystem.XmlToEnum<UICollectionViewScrollDirection> (context.AsXElement.AttributeOrDefault ("scrollDirection", "vertical"));
			return layout;
		}

		public static UIBarButtonItem CreateBarButtonItem (ParseContext context)
		{
			var systemItemAttribute = context.AsXElement.Attribute ("systemItem");
			// Without a systemItem attribute a blank item is returned and no custom view is set.
			if (systemItemAttribute == null)
				return new UIBarButtonItem ();
			
			UIView customView = null;
			UIBarButtonSystemItem systemItem = ServerTypeSystem.XmlToEnum<UIBarButtonSystemItem> (systemItemAttribute.Value);
	        // Only flexible and fixed spaces get a custom view, so these items have something
	        // visible to draw in the designer; every other system item keeps a null custom view.
	        if (systemItem == UIBarButtonSystemItem.FlexibleSpace)
				customView = new FlexibleSpaceView ();
	        else if (systemItem == UIBarButtonSystemItem.FixedSpace)
				customView = new FixedSpaceView ();
			
			var item = new UIBarButtonItem (systemItem);
			item.CustomView = customView;
			return item;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720", MessageId = "float", Justification = "Designer.")]
		public static UITableViewCell CreateTableViewCell (ParseContext context)
		{
			UITableViewCell result;
			XElement element = context.AsXElement;
			XAttribute styleAttr = element.Attribute("style");
			// The style becomes a nullable enum so that an absent attribute can be told apart from
			// any parsed value.
			UITableViewCellStyle? style = styleAttr == null ? null : new UITableViewCellStyle? (ServerTypeSystem.XmlToEnum<UITableViewCellStyle>(styleAttr.Value));
			if (style != null) {
				result = new UITableViewCell (style.Value, element.AttributeOrDefault ("reuseIdentifier", null));
			} else {
				// Without a style the cell is created through a frame-based extension with an
				// empty rectangle and the same reuse identifier.
				result = RectangleF.Empty.UITableViewCellWithFrameReuseIdentifier (element.AttributeOrDefault ("reuseIdentifier", null));
			}
			return result;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720", MessageId = "float", Justification = "Designer.")]
		public static UITableView CreateTableView (ParseContext context)
		{
			UITableView result;
			XElement element = context.AsXElement;
			XAttribute styleAttr = element.Attribute("style");
			// No style attribute uses the parameterless constructor; otherwise the parsed style is
			// passed with an empty frame.
			if (styleAttr == null) {
				result = new UITableView ();
			} else {
				result = new UITableView (RectangleF.Empty, ServerTypeSystem.XmlToEnum<UITableViewStyle>(styleAttr.Value));
			}
			XAttribute dataMode = element.Attribute ("dataMode");
			// The footer placeholder's caption reflects dataMode: "prototypes" and "static" each
			// get a subtitle, and any other or missing value gets the title alone.
			if (dataMode != null && dataMode.Value == "prototypes") {
				result.TableFooterView = new PlaceholderView ("Table View", "Prototype Content", PlaceholderStyle.TableView);
			} else if (dataMode != null && dataMode.Value == "static") {
				result.TableFooterView = new PlaceholderView ("Table View", "Static Content", PlaceholderStyle.TableView);
			} else {
				result.TableFooterView = new PlaceholderView ("Table View", PlaceholderStyle.TableView);
			}
			return result;
		}
		
		public static UIActivityIndicatorView CreateActivityView (ParseContext context)
		{
			var ret = new UIActivityIndicatorView ();
			// The indicator stays visible while stopped, so it still appears on the design
			// surface.
			ret.HidesWhenStopped = false;
			ret.Hidden = false;
			return ret;
		}

		public static UITextField CreateTextField (ParseContext context)
		{
			var ret = new UITextField ();
			ret.AutocapitalizationType = UITextAutocapitalizationType.None;
			return ret;
		}

		public static UILabel CreateLabel (ParseContext context)
		{
			var ret = new UILabel ();
			ret.BackgroundColor = UIColor.Clear;
			return ret;
		}
		
		public static UIImageView CreateImageView (ParseContext context)
		{
			return new DesignerImageView ();
		}

		public static UIScrollView CreateScrollView (ParseContext context)
		{
			return new DesignerScrollView ();
		}
		

		public static UISlider CreateSlider (ParseContext context)
		{
			var element = context.AsXElement;
			var ret = new UISlider ();
			var valueAttr = element.AttributeOrDefault ("value", null);
			var minAttr = element.AttributeOrDefault ("minValue", null);
			var maxAttr = element.AttributeOrDefault ("maxValue", null);
			// Maximum and minimum are applied before the value, so the value is set against the
			// range read from the same element; each missing attribute keeps the UISlider default.
			if (maxAttr != null)
				ret.MaxValue = maxAttr.ToDesignerFloat (); 
			if (minAttr != null)
				ret.MinValue = minAttr.ToDesignerFloat (); 
			if (valueAttr != null)
				ret.Value = valueAttr.ToDesignerFloat (); 
			return ret;
		}

		public static UIButton CreateButton (ParseContext context)
		{
			var element = context.AsXElement;
			var buttonTypeAttr = element.Attribute ("buttonType");
            // A buttonType attribute selects the factory method for that type; otherwise a plain
            // UIButton is built.
            if (buttonTypeAttr != null)
			{
				return UIButton.FromType (ServerTypeSystem.XmlToEnum<UIButtonType> (buttonTypeAttr.Value));
			}
            return new UIButton ();
        }

		public static UITabBarItem CreateTabBarItem (ParseContext context)
		{
			var element = context.AsXElement;
			var systemItemAttr = element.Attribute ("systemItem");
            // A systemItem attribute produces a system tab item; otherwise a blank item.
            if (systemItemAttr != null)
			{
				return new UITabBarItem (ServerTypeSystem.XmlToEnum<UITabBarSystemItem> (systemItemAttr.Value), 0); // Xcode's designer seems to set the tag to 0, so let's mimic that
			}
            return new UITabBarItem ();
        }
		
		/// <summary>
		/// Supplies one column of sample rows so an unconfigured picker has content to show.
		/// </summary>
		class DefaultPickerViewModel : UIPickerViewModel
		{
			static readonly string[] defaultValues = new string [] { "Cambridge", "Boston", "Dublin", "San Francisco", "Belfort" };
			
			public override int GetComponentCount (UIPickerView picker)
			{
				return 1;
			}
			public override int GetRowsInComponent (UIPickerView picker, int component)
			{
				return defaultValues.Length;
			}
			public override string GetTitle (UIPickerView picker, int row, int component)
			{
				// The row indexes the sample array directly, so valid rows are 0 to 4.
				return defaultValues [row];
			}
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "context")]
		public static UIPickerView CreatePickerView (ParseContext context)
		{
			var ret = new UIPickerView ();
			ret.Source = new DefaultPickerViewModel ();
			// The indicator is shown only when the attribute says YES.
			ret.ShowSelectionIndicator = TypeParser.ParseBool (context.AsXElement.Attribute ("showsSelectionIndicator"));
			// Row 2 of component 0 is the middle of the five sample rows, so the selection sits
			// centred with rows above and below.
			ret.Select (2, 0, false);
			return ret;
		}
		
		public static UIPageControl CreatePageControl (ParseContext context)
		{
			var element = context.AsXElement;
			var pageControl = new UIPageControl ();
			// Missing attributes give three pages with the first one current.
			pageControl.Pages = element.AttributeOrDefault ("numberOfPages", 3);
			pageControl.CurrentPage = element.AttributeOrDefault ("currentPage", 0);
			return pageControl;
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "context", Justification = "All instantiators take the context argument.")]
		public static UIView CreateView (ParseContext context)
		{
			// A containerView element gets a captioned placeholder; every other view element gets
			// a bare UIView.
			if (context.LocalName == "containerView"){
				return new PlaceholderView ("Container View", PlaceholderStyle.CenterView);
			} else {
				return new UIView ();
			}
		}
		
		public static UIEdgeInsets CreateEdgeInset (ParseContext context)
		{
			// Uses the same minY/minX/maxY/maxX to top/left/bottom/right mapping as the flow
			// layout's section inset, each defaulting to 0.
			return new UIEdgeInsets (context.AsXElement.AttributeOrDefault ("minY", 0f), context.AsXElement.AttributeOrDefault ("minX", 0f), context.AsXElement.AttributeOrDefault ("maxY", 0f), context.AsXElement.AttributeOrDefault ("maxX", 0f));
		}

		public static NSData CreateMutableData (ParseContext context)
		{
			return CreateMutableData (context.AsXElement);
		}

		static NSData CreateMutableData (XElement element)
		{
			// The element's text content becomes the data.
			return NSData.FromString (element.Value);
		}

		public static NSDate CreateDate (ParseContext context)
		{
			var element = context.AsXElement;
			var timeIntervalAttr = element.Attribute ("timeIntervalSinceReferenceDate");
			// Parsing with the invariant culture reads the decimal point the same way whatever the
			// server's culture is; the value is a count of seconds since the reference date.
			double seconds = double.Parse(timeIntervalAttr.Value, CultureInfo.InvariantCulture.NumberFormat);
			return NSDate.FromTimeIntervalSinceReferenceDate (seconds);
		}

		public static NSLocale CreateLocale (ParseContext context)
		{
			var element = context.AsXElement;
			var localeIdentifierAttr = element.Attribute ("localeIdentifier");
			return new NSLocale (localeIdentifierAttr.Value);
		}

		public static NSTimeZone CreateTimeZone (ParseContext context)
		{
			var element = context.AsXElement;
			// The first child element's text supplies the time zone data, so First requires the
			// element to have at least one child.
			var dataElement = element.Elements().First ();
			var nameAttr = element.Attribute ("name");
			return new NSTimeZone (nameAttr.Value, CreateMutableData (dataElement));
		}
		
		//
		// Autolayout support
		//
		public static UIKit.IUILayoutSupport CreateLayoutGuide (ParseContext context)
		{
			// The constraint's model parent is a ProxiedViewController, and the guide is created
			// on the UIViewController it wraps, with the guide type taken from the "type"
			// attribute.
			var vc = (UIViewController)((ProxiedViewController)context.ParentModel.Parent).ProxiedObject;
			
			return vc.CreateLayoutGuide (context.AsXElement.AttributeOrDefault ("type", null));
		}

		public static MonoTouch.UIKit.NSLayoutConstraint CreateConstraint (ParseContext context)
		{
			var element = context.AsXElement;
			// If firstItem is 'null', take the owning view's xml tag and use the 'id' attribute from there
			var firstItem = element.AttributeOrDefault ("firstItem", null);
			// Absent values take the defaults multiplier 1, constant 0, relation Equal, priority
			// 1000 and NoAttribute for both attributes; secondItem defaults to an empty id rather
			// than null.
			var secondItem = element.AttributeOrDefault ("secondItem", "");
			var constant = element.AttributeOrDefault ("constant", "0").ToDesignerFloat ();
			var multiplier = element.AttributeOrDefault ("multiplier", "1").ToDesignerFloat ();
			var firstAttribute = element.AttributeOrDefault ("firstAttribute", "NoAttribute").ToDesignerEnum<NSLayoutAttribute> ();
			var secondAttribute = element.AttributeOrDefault ("secondAttribute", "NoAttribute").ToDesignerEnum<NSLayoutAttribute> ();
			var relationship = element.AttributeOrDefault ("relation", "Equal").ToDesignerEnum<NSLayoutRelation> ();
			var priority = element.AttributeOrDefault ("priority", "1000").ToDesignerFloat ();
			// The grandparent is used because the constraint element's direct parent is not the
			// element that carries the view id.
			if (firstItem == null && element.Parent != null && element.Parent.Parent != null) {
				firstItem = (string)element.Parent.Parent.Attribute ("id");
			}
			
			// Linked errors cause crashes at runtime, so return null if that's what we are creating...
			object firstObject;
			// Ids not found in the cache leave the object null.
			context.Cache.TryGetValue (firstItem, out firstObject);
			object secondObject;
			context.Cache.TryGetValue (secondItem, out secondObject);

			// A missing first item, or a layout guide on either side, yields null instead of a
			// constraint; a null second item is allowed, as in a constant-only width constraint.
			if (firstObject == null || firstObject is UIKit.IUILayoutSupport || secondObject is UIKit.IUILayoutSupport)
				return null;
			
			// The constraint states first.attribute relation multiplier × second.attribute +
			// constant; e.g. multiplier 2 and constant 10 make the first item's width equal twice
			// the second's plus 10.
			var constraint =  NSLayoutConstraint.Create ((INativeObject)firstObject, firstAttribute, relationship, (INativeObject)secondObject, secondAttribute, multiplier, constant);			
			// Priority is applied after creation, taken from the attribute or 1000.
			constraint.Priority = priority;
			return constraint;
		}
	}
}
