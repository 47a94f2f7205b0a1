/*
 * Translates between the names used in XML layout documents and CLR types, properties and enum
 * members, in both directions. The static constructor fills hand-written XML-to-CLR tables and
 * derives the CLR-to-XML tables from them by swapping the name and the value. Property lookups
 * walk from the given type up its base classes, so a mapping on a subclass wins over one on a base
 * class. Names with no table entry fall back to changing the case of their first letter. Font
 * styles are resolved to UIKit string constants, which are loaded only on iOS 7 and later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MonoTouch.Foundation;
using MonoTouch.GLKit;
using MonoTouch.iAd;
using MonoTouch.MapKit;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	public static class ServerTypeSystem
	{
		/// <summary>
		/// Keys carry the full "UICTFontTextStyle" prefix; values are the NSString constants read
		/// from UIKit at startup; the map is empty below iOS 7.
		/// </summary>
		static readonly Dictionary<string, NSString> UIFontStyleMap;
		/// <summary>
		/// Keyed by (type, CLR property name) with the XML name as value; a type's entries also
		/// apply to its subclasses through the base-class walk.
		/// </summary>
		static readonly Dictionary<Tuple<Type,string>, string> ClrToXmlPropMap;
		static readonly Dictionary<Tuple<Type,string>, string> XmlToClrPropMap;
		static readonly Dictionary<string, Type> XmlToClrTypeMap;
		/// <summary>
		/// Values are enum member names as strings, ready for Enum.Parse; the key pairs the enum
		/// type with its XML spelling.
		/// </summary>
		static readonly Dictionary<Tuple<Type,string>, string> EnumToXmlMap;
		static readonly Dictionary<Tuple<Type,string>, string> XmlToEnumMap;
		
		/// <summary>
		/// Strips the shared prefix, e.g. "UICTFontTextStyleBody" gives "Body"; below iOS 7 the
		/// array is empty.
		/// </summary>
		public static string[] UIFontStyles {
			get {
				return UIFontStyleMap.Keys.Select (s => s.Substring ("UICTFontTextStyle".Length)).ToArray ();
			}
		}

		/// <summary>
		/// Caches XmlPropertyToClrProperty results per (requested type, XML name), including null
		/// results, so a failed search is not repeated.
		/// </summary>
		static Dictionary<Tuple<Type,string>, PropertyInfo> cachedResults = new Dictionary<Tuple<Type, string>, PropertyInfo> ();
		
		/// <summary>
		/// Each reverse map is built by swapping key item 2 with the value, so two XML names
		/// mapping to the same CLR property on one type would make Add throw here; for enums
		/// the later XML name wins.
		/// </summary>
		static ServerTypeSystem ()
		{
			UIFontStyleMap = CreateUIFontStyleMap ();
			
			ClrToXmlPropMap = new Dictionary<Tuple<Type,string>, string> ();
			XmlToClrPropMap = CreateXmlToClrPropMap ();
			// Example: (UILabel, "numberOfLines") → "Lines" becomes (UILabel, "Lines") →
			// "numberOfLines"; the three "fontDescription" → "Font" entries sit on different
			// types, so their reversed keys do not clash.
			foreach (var pair in XmlToClrPropMap)
				ClrToXmlPropMap.Add (Tuple.Create (pair.Key.Item1, pair.Value), pair.Key.Item2);

			XmlToClrTypeMap = CreateXmlToClrTypeMap ();

			EnumToXmlMap = new Dictionary<Tuple<Type,string>, string> ();
			XmlToEnumMap = CreateXmlToEnumMap ();
			foreach (var pair in XmlToEnumMap)
				EnumToXmlMap [Tuple.Create (pair.Key.Item1, pair.Value)] = pair.Key.Item2;
		}

		static Dictionary<string, NSString> CreateUIFontStyleMap ()
		{
			// Each constant is read by symbol name from the loaded UIKit image; note that the
			// "Subhead" key reads the "UIFontTextStyleSubheadline" symbol.
			if (ServerParser.AtLeastiOS7) {
				var handle = Dlfcn.dlopen ("/System/Library/Frameworks/UIKit.framework/UIKit", 0);
				var map = new Dictionary<string, NSString> ();
				map.Add ("UICTFontTextStyleBody", Dlfcn.GetStringConstant (handle, "UIFontTextStyleBody"));
				map.Add ("UICTFontTextStyleCaption1", Dlfcn.GetStringConstant (handle, "UIFontTextStyleCaption1"));
				map.Add ("UICTFontTextStyleCaption2", Dlfcn.GetStringConstant (handle, "UIFontTextStyleCaption2"));
				map.Add ("UICTFontTextStyleFootnote", Dlfcn.GetStringConstant (handle, "UIFontTextStyleFootnote"));
				map.Add ("UICTFontTextStyleHeadline", Dlfcn.GetStringConstant (handle, "UIFontTextStyleHeadline"));
				map.Add ("UICTFontTextStyleSubhead", Dlfcn.GetStringConstant (handle, "UIFontTextStyleSubheadline"));
				return map;
			}
			return new Dictionary<string,NSString> ();
		}
		
		/// <summary>
		/// Entries are needed only where the XML spelling is not the member name with a lowercased
		/// first letter, e.g. "flexibleMinX" for FlexibleLeftMargin; every other value goes through
		/// FromXmlCasing.
		/// </summary>
		static Dictionary<Tuple<Type,string>, string> CreateXmlToEnumMap ()
		{
			var map = new Dictionary<Tuple<Type,string>, string> ();
			
			// UITableViewCellStyle
			map.Add (Tuple.Create (typeof (UITableViewCellStyle), "IBUITableViewCellStyleDefault"), UITableViewCellStyle.Default.ToString ());
			map.Add (Tuple.Create (typeof (UITableViewCellStyle), "IBUITableViewCellStyleSubtitle"), UITableViewCellStyle.Subtitle.ToString ());
			map.Add (Tuple.Create (typeof (UITableViewCellStyle), "IBUITableViewCellStyleValue1"), UITableViewCellStyle.Value1.ToString ());
			map.Add (Tuple.Create (typeof (UITableViewCellStyle), "IBUITableViewCellStyleValue2"), UITableViewCellStyle.Value2.ToString ());
			
			// UITableViewCellSeparatorStyle
			map.Add (Tuple.Create (typeof (UITableViewCellSeparatorStyle), "default"), UITableViewCellSeparatorStyle.SingleLine.ToString ());
			
			// UIViewAutoresizing
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "flexibleMinX"), UIViewAutoresizing.FlexibleLeftMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "flexibleMaxX"), UIViewAutoresizing.FlexibleRightMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "flexibleMinY"), UIViewAutoresizing.FlexibleTopMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "flexibleMaxY"), UIViewAutoresizing.FlexibleBottomMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "heightSizable"), UIViewAutoresizing.FlexibleHeight.ToString ());
			map.Add (Tuple.Create (typeof (UIViewAutoresizing), "widthSizable"), UIViewAutoresizing.FlexibleWidth.ToString ());
												
			// UIKeyboardType
			map.Add (Tuple.Create (typeof (UIKeyboardType), "alphabet"), UIKeyboardType.Alphabet.ToString ());
			map.Add (Tuple.Create (typeof (UIKeyboardType), "URL"), UIKeyboardType.Url.ToString ());

			// DeviceTrait
			map.Add (Tuple.Create (typeof (DeviceTrait), "iOS.CocoaTouch"), "Phone");
			map.Add (Tuple.Create (typeof (DeviceTrait), "iOS.CocoaTouch.iPad"), "Pad");
			
			// UIControlState
			map.Add (Tuple.Create (typeof (UIControlState), "disabled"), UIControlState.Disabled.ToString ());
			map.Add (Tuple.Create (typeof (UIControlState), "highlighted"), UIControlState.Highlighted.ToString ());
			map.Add (Tuple.Create (typeof (UIControlState), "normal"), UIControlState.Normal.ToString ());
			map.Add (Tuple.Create (typeof (UIControlState), "selected"), UIControlState.Selected.ToString ());
			
			// UIStatusBarStyle
			map.Add (Tuple.Create (typeof (UIStatusBarStyle), "blackTranslucent"), (ServerParser.AtLeastiOS7 ? UIStatusBarStyle.LightContent : UIStatusBarStyle.BlackTranslucent).ToString ());
			map.Add (Tuple.Create (typeof (UIStatusBarStyle), "blackOpaque"), (ServerParser.AtLeastiOS7 ? UIStatusBarStyle.BlackTranslucent : UIStatusBarStyle.BlackOpaque).ToString ());
			// On iOS 7 and later this gives the same value as "blackTranslucent"; the reverse map
			// then gives "lightContent" for LightContent.
			map.Add (Tuple.Create (typeof (UIStatusBarStyle), "lightContent"), "LightContent");

			// UILineBreakMode
			map.Add (Tuple.Create (typeof (UILineBreakMode), "wordWrapping"), UILineBreakMode.WordWrap.ToString ());
			map.Add (Tuple.Create (typeof (UILineBreakMode), "truncatingHead"), UILineBreakMode.TruncateHead.ToString ());
			map.Add (Tuple.Create (typeof (UILineBreakMode), "truncatingMiddle"), UILineBreakMode.TruncateMiddle.ToString ());
			map.Add (Tuple.Create (typeof (UILineBreakMode), "truncatingTail"), UILineBreakMode.TruncateTail.ToString ());
			map.Add (Tuple.Create (typeof (UILineBreakMode), "clipping"), UILineBreakMode.Clip.ToString ());
			map.Add (Tuple.Create (typeof (UILineBreakMode), "charWrapping"), UILineBreakMode.CharacterWrap.ToString ());
			
			// GLKViewDrawable
			map.Add (Tuple.Create (typeof (GLKViewDrawableMultisample), "4X"), GLKViewDrawableMultisample.Sample4x.ToString ());
			map.Add (Tuple.Create (typeof (GLKViewDrawableStencilFormat), "none"), GLKViewDrawableStencilFormat.FormatNone.ToString ());

			return map;
		}
		
		/// <summary>
		/// Several XML names share one CLR type ("font" and "fontDescription", "view" and
		/// "containerView", "string" and "mutableString"), so this map has no reverse; "nil" is
		/// handled in XmlTypeToClrType rather than here.
		/// </summary>
		static Dictionary<string, Type> CreateXmlToClrTypeMap ()
		{
			var map = new Dictionary<string, Type> ();
			
			map.Add ("activityIndicatorView", typeof (UIActivityIndicatorView));
			map.Add ("adBannerView", typeof (ADBannerView));
			map.Add ("attributedString", typeof (NSMutableAttributedString));
			map.Add ("autoresizingMask", typeof (UIViewAutoresizing));
			map.Add ("barButtonItem", typeof (UIBarButtonItem));
			map.Add ("button", typeof (UIButton));
			map.Add ("color", typeof (UIColor));
			map.Add ("collectionReusableView", typeof (UICollectionReusableView));
			map.Add ("collectionView", typeof (UICollectionView));
			map.Add ("collectionViewCell", typeof (UICollectionViewCell));
			map.Add ("collectionViewController", typeof (UICollectionViewController));
			map.Add ("collectionViewLayout", typeof (UICollectionViewLayout));
			map.Add ("collectionViewFlowLayout", typeof (UICollectionViewFlowLayout));
			map.Add ("constraint", typeof (NSLayoutConstraint));
			map.Add ("containerView", typeof (UIView));
			map.Add ("control", typeof (UIControl));
			map.Add ("customObject", typeof (NSObject));
			map.Add ("dataDetectorType", typeof (UIDataDetectorType));
			map.Add ("date", typeof (NSDate));
			map.Add ("datePicker", typeof (UIDatePicker));
			map.Add ("dependencies", typeof (Dependencies));
			map.Add ("deployment", typeof (Deployment));
			map.Add ("development", typeof (Development));
			map.Add ("extendedEdge", typeof (UIRectEdge));
			map.Add ("font", typeof (UIFont));
			map.Add ("fontDescription", typeof (UIFont));
			map.Add ("glkView", typeof (GLKView));
			map.Add ("glkViewController", typeof (GLKViewController));
			map.Add ("imageView", typeof (UIImageView));
			map.Add ("inset", typeof (UIEdgeInsets));
			map.Add ("integer", typeof (int));
			map.Add ("label", typeof (UILabel));
			map.Add ("locale", typeof (NSLocale));
			map.Add ("mapView", typeof (MKMapView));
			map.Add ("mutableData", typeof (NSData));
			map.Add ("mutableString", typeof (string));
			map.Add ("navigationBar", typeof (UINavigationBar));
			map.Add ("navigationController", typeof (UINavigationController));
			map.Add ("navigationItem", typeof (UINavigationItem));
			map.Add ("offsetWrapper", typeof (UIOffset));
			map.Add ("pageControl", typeof (UIPageControl));
			map.Add ("panGestureRecognizer", typeof (UIPanGestureRecognizer));
			map.Add ("paragraphStyle", typeof (NSMutableParagraphStyle));
			map.Add ("pickerView", typeof (UIPickerView));
			map.Add ("pinchGestureRecognizer", typeof (UIPinchGestureRecognizer));
			map.Add ("plugIn", typeof (Plugin));
			map.Add ("pageViewController", typeof (UIPageViewController));
			map.Add ("progressView", typeof (UIProgressView));
			map.Add ("point", typeof (System.Drawing.PointF));
			map.Add ("longPressGestureRecognizer", typeof (UILongPressGestureRecognizer));
			map.Add ("real", typeof (float));
			map.Add ("rect", typeof (System.Drawing.RectangleF));
			map.Add ("rotationGestureRecognizer", typeof (UIRotationGestureRecognizer));
			map.Add ("scrollView", typeof (UIScrollView));
			map.Add ("searchBar", typeof (UISearchBar));
			map.Add ("searchDisplayController", typeof (UISearchDisplayController));
			map.Add ("segmentedControl", typeof (UISegmentedControl));
			map.Add ("size", typeof (System.Drawing.SizeF));
			map.Add ("slider", typeof (UISlider));
			map.Add ("splitViewController", typeof (UISplitViewController));
			map.Add ("splitViewDetailSimulatedSizeMetrics", typeof (SimulatedSplitViewDetailSizeMetrics));
			map.Add ("splitViewMasterSimulatedSizeMetrics", typeof (SimulatedSplitViewMasterSizeMetrics));
			map.Add ("state", typeof (State));
			map.Add ("stepper", typeof (UIStepper));
			map.Add ("string", typeof (string));
			map.Add ("swipeGestureRecognizer", typeof (UISwipeGestureRecognizer));
			map.Add ("switch", typeof (UISwitch));
			map.Add ("tabBar", typeof (UITabBar));
			map.Add ("tabBarController", typeof (UITabBarController));
			map.Add ("tabBarItem", typeof (UITabBarItem));
			map.Add ("tableView", typeof (UITableView));
			map.Add ("tableViewCell", typeof (UITableViewCell));
			map.Add ("tableViewController", typeof (UITableViewController));
			map.Add ("tableViewSection", typeof (ProxiedTableViewSection));
			map.Add ("tapGestureRecognizer", typeof (UITapGestureRecognizer));
			map.Add ("textAttributes", typeof (UITextAttributes));
			map.Add ("textField", typeof (UITextField));
			map.Add ("toolbarItems", typeof (ToolbarItems));
			map.Add ("textView", typeof (UITextView));
			map.Add ("timeZone", typeof (NSTimeZone));
			map.Add ("toolbar", typeof (UIToolbar));
			map.Add ("view", typeof (UIView));
			map.Add ("viewController", typeof (UIViewController));
			map.Add ("viewControllerLayoutGuide", typeof (IUILayoutSupport));
			map.Add ("window", typeof (UIWindow));
			map.Add ("webView", typeof (UIWebView));
			
			return map;
		}
		
		/// <summary>
		/// Only names that differ from the CLR property beyond letter case are listed; all others
		/// are found by the case-insensitive match in XmlPropertyToClrProperty.
		/// </summary>
		static Dictionary<Tuple<Type,string>, string> CreateXmlToClrPropMap ()
		{
			var map = new Dictionary<Tuple<Type,string>, string> ();
			
			// UIActivityIndicatorView
			map.Add (Tuple.Create (typeof (UIActivityIndicatorView), "style"), "ActivityIndicatorViewStyle");
			
			// UIButton
			map.Add (Tuple.Create (typeof (UIButton), "fontDescription"), "Font");

			// UIControl
			map.Add (Tuple.Create (typeof (UIControl), "contentHorizontalAlignment"), "HorizontalAlignment");
			map.Add (Tuple.Create (typeof (UIControl), "contentVerticalAlignment"), "VerticalAlignment");
			
			// UILabel
			map.Add (Tuple.Create (typeof (UILabel), "adjustsFontSizeToFit"), "AdjustsFontSizeToFitWidth");
			map.Add (Tuple.Create (typeof (UILabel), "numberOfLines"), "Lines");
			map.Add (Tuple.Create (typeof (UILabel), "fontDescription"), "Font");
			map.Add (Tuple.Create (typeof (UILabel), "highlightedColor"), "HighlightedTextColor");
			
			// UIPageControl
			map.Add (Tuple.Create (typeof (UIPageControl), "numberOfPages"), "Pages");

			// UIProgressView
			map.Add (Tuple.Create (typeof (UIProgressView), "progressViewStyle"), "Style");

			// UISegmentedControl
			map.Add (Tuple.Create (typeof (UISegmentedControl), "segmentControlStyle"), "ControlStyle");
			map.Add (Tuple.Create (typeof (UISegmentedControl), "selectedSegmentIndex"), "SelectedSegment");

			// UISlider
			map.Add (Tuple.Create (typeof (UISlider), "minimumValueImage"), "MinValueImage");
			map.Add (Tuple.Create (typeof (UISlider), "maximumValueImage"), "MaxValueImage");
			
			// UITableViewCell
			map.Add (Tuple.Create (typeof (UITableViewCell), "accessoryType"), "Accessory");
			map.Add (Tuple.Create (typeof (UITableViewCell), "editingAccessoryType"), "EditingAccessory");
		
			// UITextField
			map.Add (Tuple.Create (typeof (UITextField), "fontDescription"), "Font");
			
			// UIView
			map.Add (Tuple.Create (typeof (UIView), "autoresizesSubviews"), "AutosizesSubviews");
			map.Add (Tuple.Create (typeof (UIView), "clipsSubviews"), "ClipsToBounds");
		
			// UIDatePicker
			map.Add (Tuple.Create (typeof (UIDatePicker), "datePickerMode"), "Mode");
			
			return map;
		}
		
		public static string ClrPropertyToXmlProperty (PropertyInfo property)
		{
			// Starts the base-class walk at the declaring type, so an inherited property is looked
			// up from the class that defines it.
			return ClrPropertyToXmlProperty (property.DeclaringType, property.Name);
		}
		
		public static string ClrPropertyToXmlProperty (Type type, string clrPropertyName)
		{
			// Example: (UISwitch, "HorizontalAlignment") has no entry on UISwitch, so the walk
			// moves to its base UIControl and returns "contentHorizontalAlignment".
			for (; type != null; type = type.BaseType) {
				string result;
				if (ClrToXmlPropMap.TryGetValue (Tuple.Create (type, clrPropertyName), out result))
					return result;
			}
			// Unmapped names only have their first letter lowercased, e.g. "Hidden" gives
			// "hidden".
			return ToXmlCasing (clrPropertyName);
		}
		
		public static PropertyInfo XmlPropertyToClrProperty (Type type, string xmlProperty)
		{
			string result = null;
			PropertyInfo propInfo;
			// The cache key is the type that was asked for, not the base type where a mapping was
			// found, so each subclass gets its own entry.
			if (cachedResults.TryGetValue (Tuple.Create (type, xmlProperty), out propInfo))
				return propInfo;
			// The first type up the chain with an entry decides the CLR name; with no entry
			// anywhere, the XML name itself is searched for.
			for (var t = type; t != null; t = t.BaseType) {
				if (XmlToClrPropMap.TryGetValue (Tuple.Create (t, xmlProperty), out result))
					break;
				result = null;
			}
			if (result == null)
				result = xmlProperty;
			// The comparison ignores case, so an unmapped "hidden" matches a property named
			// "Hidden"; the result is null when no public property matches.
			propInfo = type.GetProperties().FirstOrDefault (p => p.Name.Equals (result, StringComparison.OrdinalIgnoreCase));
			// Add cannot collide, because this point is reached only after the cache lookup above
			// missed.
			cachedResults.Add (Tuple.Create (type, xmlProperty), propInfo);
			return propInfo;
		}
		
		public static bool XmlTypeToClrType (string xmlType, out Type type)
		{
			// "nil" reports success with a null type, so callers can tell an explicit nil from an
			// unknown name, which returns false.
			if (xmlType == "nil") {
				type = null;
				return true;
			}
			return XmlToClrTypeMap.TryGetValue (xmlType, out type);
		}

		/// <summary>
		/// A table entry is tried first, then the value with its first letter capitalized, e.g.
		/// "normal" maps to "Normal" and "center" becomes "Center"; Enum.Parse throws when no
		/// member matches, and the exception is written to the console and rethrown.
		/// </summary>
		public static object XmlToEnum (Type enumType, string value)
		{
			try {
				string mapped;
				if (XmlToEnumMap.TryGetValue (Tuple.Create (enumType, value), out mapped))
					return Enum.Parse (enumType, mapped);
				return Enum.Parse (enumType, FromXmlCasing (value));
			} catch (Exception ex) {
				Console.WriteLine (ex);
				throw;
			}
		}
		
		/// <summary>
		/// Extension form for call sites such as "selected".XmlToEnum&lt;UIControlState&gt; (); T
		/// must be the enum type itself, or the cast throws.
		/// </summary>
		public static T XmlToEnum<T> (this string value)
		{
			return (T)XmlToEnum (typeof(T), value);
		}
		
		/// <summary>
		/// The reverse table is consulted by member name first, e.g.
		/// UIViewAutoresizing.FlexibleWidth gives "widthSizable"; a combined flags value formats as
		/// a comma-separated list, which matches no key and so takes the casing fallback.
		/// </summary>
		public static string EnumToXml (Enum value)
		{
			string result;
			if (EnumToXmlMap.TryGetValue (Tuple.Create (value.GetType (), value.ToString ()), out result))
				return result;
			return ToXmlCasing (value.ToString ());
		}
		
		/// <summary>
		/// Changes only the first character, using the invariant culture; an empty name throws
		/// IndexOutOfRangeException.
		/// </summary>
		static string ToXmlCasing (string name)
		{
			return name[0].ToString ().ToLowerInvariant () + name.Substring (1);
		}
		
		/// <summary>
		/// Mirror of ToXmlCasing: it uppercases only the first character, and an empty name throws
		/// in the same way.
		/// </summary>
		static string FromXmlCasing (string name)
		{
			return name[0].ToString ().ToUpperInvariant () + name.Substring (1);
		}
		
		public static NSString FromXmlFontStyle (string xmlFontStyle)
		{
			// Expects the full prefixed key, e.g. "UICTFontTextStyleBody", unlike the stripped
			// names from UIFontStyles; an unknown key, or any key below iOS 7, throws
			// KeyNotFoundException.
			return UIFontStyleMap[xmlFontStyle];
		}
	}
}
