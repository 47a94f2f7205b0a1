/*
 * Collects editable properties of views, controllers, gesture recognizers and bar items into a
 * string dictionary. Views are dispatched by runtime type to a DoGather overload. Each subclass
 * overload first runs the UIView gathering, which reflects over public read-write properties and
 * then writes layout and background keys, and may afterwards remove or add keys of its own. Values
 * are formatted through BaseUIKitTypeConverter, and existing entries are overwritten, not cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server {
	public static class PropertyGatherer {
		public static void Gather (UIView view, Dictionary<string, string> props)
		{
			// Ignore these, they have too many problems to be editable
			if (view is UISearchBar)
				return;

			// The tests run in order and the first match wins. Any view matching none of them gets
			// only the plain UIView gathering.
			if (view is UIButton)
				DoGather ((UIButton)view, props);
			else if (view is UILabel)
				DoGather ((UILabel)view, props);
			else if (view is UIDatePicker)
				DoGather ((UIDatePicker)view, props);
			else if (view is UISegmentedControl)
				DoGather ((UISegmentedControl)view, props);
			else if (view is UIImageView)
				DoGather ((UIImageView)view, props);
			else if (view is UITabBar)
				DoGather ((UITabBar)view, props);
			else
				DoGather (view, props);
		}
		
		public static void Gather (UIViewController controller, Dictionary<string, string> props)
		{
			// Controllers get only the reflection pass, with none of the view-specific keys.
			ReflectionBasedGathering (controller, props);
		}
		
		public static void Gather (UIGestureRecognizer gestureRecognizer, Dictionary<string, string> props)
		{
			// Each flag goes through YesNoBooleanConverter, so the stored values are "YES" or
			// "NO".
			props ["enabled"] = BaseUIKitTypeConverter.ToString (gestureRecognizer.Enabled);
			props ["cancelsTouchesInView"] = BaseUIKitTypeConverter.ToString (gestureRecognizer.CancelsTouchesInView);
			props ["delaysTouchesBegan"] = BaseUIKitTypeConverter.ToString (gestureRecognizer.DelaysTouchesBegan);
			props ["delaysTouchesEnded"] = BaseUIKitTypeConverter.ToString (gestureRecognizer.DelaysTouchesEnded);
		}
		
		public static void Gather (UIBarItem barItem, Dictionary<string, string> props)
		{
			props ["enabled"] = BaseUIKitTypeConverter.ToString (barItem.Enabled);
		}
		
		static void ReflectionBasedGathering (NSObject obj, Dictionary<string, string> props)
		{
			// Only public properties that are readable, writable and pass IsSupported are visited,
			// and each entry is keyed by the reflected property name.
			var properties = obj.GetType ().GetProperties ();
			// The filter delegate is created once and then reused across calls.
			if (shouldGatherFilter == null)
				shouldGatherFilter = ShouldGatherProperty;
			
			var props_to_get = properties.Where (shouldGatherFilter);
			foreach (var prop in props_to_get) {
				//
				// Ignore things we can or are not sure how to extract, we stick to the most common values as well
				//
				if (prop.PropertyType == typeof (UIColor))
					continue;

				// A getter or converter that throws leaves just that property out, without
				// aborting the rest of the gathering.
				try {
					props [prop.Name] = BaseUIKitTypeConverter.ToString (prop.PropertyType, prop.GetValue (obj, null));
				} catch {
				}
			}
		}

		static Func<PropertyInfo, bool> shouldGatherFilter;
		static bool ShouldGatherProperty (PropertyInfo prop)
		{
			return prop.CanRead && prop.CanWrite && prop.IsSupported ();
		}
		
		static void DoGather (UIView view, Dictionary<string, string> props)
		{
			// Reflection runs first, so the explicit keys written after it overwrite any reflected
			// entry with the same name. defaultBackgroundColor is null when there is no background
			// or it equals black by Comparers.UIColor. Otherwise it holds the color with its alpha
			// byte.
			ReflectionBasedGathering (view, props);
			
			// We do not just copy the background color because we want to implement transparency semantic much like Cocoa
			props ["defaultBackgroundColor"] = view.BackgroundColor != null && !Comparers.UIColor.Equals (view.BackgroundColor, UIColor.Black) ? UIColorConverter.ColorToString (view.BackgroundColor, true) : null;
			
			props ["horizontalContentCompressionResistancePriority"] = BaseUIKitTypeConverter.ToString (view.ContentCompressionResistancePriority (UILayoutConstraintAxis.Horizontal));
			props ["horizontalContentHuggingPriority"] = BaseUIKitTypeConverter.ToString (view.ContentHuggingPriority (UILayoutConstraintAxis.Horizontal));
			
			props ["verticalContentCompressionResistancePriority"] = BaseUIKitTypeConverter.ToString (view.ContentCompressionResistancePriority (UILayoutConstraintAxis.Vertical));
			props ["verticalContentHuggingPriority"] = BaseUIKitTypeConverter.ToString (view.ContentHuggingPriority (UILayoutConstraintAxis.Vertical));
			
			//
			// Copy nonderivable properties
			//
			props ["autoresizesSubviews"] = BaseUIKitTypeConverter.ToString (view.AutosizesSubviews);
		}

		static void DoGather (UIButton button, Dictionary<string, string> props)
		{
			DoGather ((UIView)button, props);
			var states = new [] { UIControlState.Normal, UIControlState.Highlighted, UIControlState.Selected, UIControlState.Disabled };
			foreach (var state in states) {
				// The state name prefixes each key. For example, UIControlState.Normal yields
				// NormalTitleColor and NormalTitleShadowColor.
				var sstate = state.ToString ();
				props [sstate + "TitleColor"] = BaseUIKitTypeConverter.ToString (button.TitleColor (state));
				props [sstate + "TitleShadowColor"] = BaseUIKitTypeConverter.ToString (button.TitleShadowColor (state));
				
				// The default keys hold fixed colors that do not depend on the button.
				props ["default" + sstate + "TitleColor"] = UIColorConverter.ColorToString (UIColor.FromRGB (0.196078f, 0.3098f, 0.52157f), true);
				props ["default" + sstate + "TitleShadowColor"] = UIColorConverter.ColorToString (UIColor.FromWhiteAlpha (0.5f, 1), true);
			}
		}

		static void DoGather (UIDatePicker datePicker, Dictionary<string, string> props)
		{
			DoGather ((UIView)datePicker, props);
			// The removal has to follow the base gathering, since that is where a locale entry
			// could have been added.
			props.Remove ("locale");
		}
		
		static void DoGather (UISegmentedControl segmentedControl, Dictionary<string, string> props)
		{
			DoGather ((UIView)segmentedControl, props);
		}

		static void DoGather (UIImageView imageView, Dictionary<string, string> props)
		{
			DoGather ((UIView)imageView, props);
			// Same ordering as the date picker: the image entries are dropped after the reflection
			// pass.
			props.Remove ("image");
			props.Remove ("highlightedImage");
		}
		
		static void DoGather (UILabel label, Dictionary<string, string> props)
		{
			DoGather ((UIView)label, props);
			// The line count is written with int.ToString, not through a converter.
			props ["numberOfLines"] = label.Lines.ToString ();
			props ["shadowOffsetWidth"] = BaseUIKitTypeConverter.ToString (label.ShadowOffset.Width);
			props ["shadowOffsetHeight"] = BaseUIKitTypeConverter.ToString (label.ShadowOffset.Height);
		}

		static void DoGather (UITabBar bar, Dictionary<string, string> props)
		{
			DoGather ((UIView)bar, props);
			props.Remove ("itemWidth");
			props.Remove ("itemSpacing");
			// The chained assignment stores "20" under both itemWidthDefault and
			// itemSpacingDefault.
			props ["itemWidthDefault"] = 
				props ["itemSpacingDefault"] = "20";
		}
	}
}
