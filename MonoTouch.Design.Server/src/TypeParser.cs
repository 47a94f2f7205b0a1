/*
 * Converts XML attributes and elements from an interface document into UIKit values: booleans,
 * images, integers, strings, colors, fonts, offsets, text attributes and flag sets for data
 * detectors, autoresizing and rectangle edges. Most public entry points take a ParseContext,
 * unwrap it to an XAttribute or XElement, and delegate to an overload that works on the raw XML.
 * ParseTextAttributes calls those XML overloads directly for its nested font, color and offset
 * elements. The flag parsers build a mask by ORing in one bit for each attribute that ParseBool
 * accepts. The class's one static field is a lazily built color-space table used by ParseColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MonoTouch.CoreGraphics;
using MonoTouch;
using MonoTouch.Design.Server;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace MonoTouch.Design
{
	internal static class TypeParser
	{
		public static bool ParseBool (ParseContext ctx)
		{
			return ParseBool (ctx.AsXAttribute);
		}

		/// <summary>
		/// A missing attribute counts as false. Only "YES", in any letter case, is true, so "NO",
		/// "true" and "1" all give false.
		/// </summary>
		public static bool ParseBool (XAttribute attr)
		{
			if (attr == null)
				return false;
			
			return StringComparer.OrdinalIgnoreCase.Equals ("YES", attr.Value);
		}

		/// <summary>
		/// Looks up the image by the attribute's text in the session's image resources.
		/// ctx.Controller must be a SessionController, or the cast throws.
		/// </summary>
		public static UIImage ParseImage (ParseContext ctx)
		{
			return ((SessionController)ctx.Controller).ImageResources.GetImage (ctx.AsXAttribute.Value);
		}

		/// <summary>
		/// Each of the four detector attributes adds its flag when true, and an element with none
		/// of them yields None. For example, phoneNumber="YES" link="YES" gives PhoneNumber | Link.
		/// </summary>
		public static UIDataDetectorType ParseDataDetector (ParseContext ctx)
		{
			XElement e = ctx.AsXElement;
			
			UIDataDetectorType dataDetector = UIDataDetectorType.None;
			
			if (ParseBool (e.Attribute ("phoneNumber")))
			    dataDetector |= UIDataDetectorType.PhoneNumber;
			
			if (ParseBool (e.Attribute ("link")))
			    dataDetector |= UIDataDetectorType.Link;
			
			if (ParseBool (e.Attribute ("address")))
			    dataDetector |= UIDataDetectorType.Address;

			if (ParseBool (e.Attribute ("calendarEvent")))
			    dataDetector |= UIDataDetectorType.CalendarEvent;
			
			return dataDetector;
		}

		public static String ParseString (ParseContext ctx)
		{
			return ctx.XObject.GetValue();
		}

		/// <summary>
		/// An attribute is parsed directly. An element is accepted only when it is named "integer",
		/// and then its value attribute is read. Anything else throws NotSupportedException, and
		/// Int32.Parse throws on non-numeric text.
		/// </summary>
		public static int ParseInt (ParseContext ctx)
		{
			XObject obj = ctx.XObject;
			
			if (obj is XAttribute) {
				XAttribute attr = (XAttribute)obj;
			
				return Int32.Parse (attr.Value);
			} else if (obj is XElement && ctx.LocalName == "integer") {
				XElement elem = (XElement)obj;
				
				return Int32.Parse (elem.AttributeOrDefault ("value", null));
			}

			throw new NotSupportedException (obj.ToString());
		}

		public static UIColor ParseColor (ParseContext ctx)
		{
			return ParseColor (ctx.AsXElement);
		}

		/// <summary>
		/// Maps color-space names to case numbers for the switch in ParseColor. It is filled on
		/// first use, and the two CMYK names share an id, as do sRGB and calibratedRGB.
		/// </summary>
		static Dictionary<String, int> colorSpaces;
		
		public static UIColor ParseColor (XElement elem)
		{
			float alpha = elem.AttributeOrDefault<float> ("alpha", 1.0f);
			
			String colorSpace = elem.AttributeOrDefault ("colorSpace", null);

			// "custom" defers to the customColorSpace attribute, whose value then goes through the
			// same lookup.
			if (colorSpace == "custom")
				colorSpace = elem.AttributeOrDefault ("customColorSpace", null);
			
			CGColorSpace cgColorSpace = null;
			float[] components = null;
			
			if (colorSpace != null) {
				
				if (colorSpaces == null) {
					colorSpaces = new Dictionary<string, int> (7);
					colorSpaces.Add ("genericCMYKColorSpace", 0); // Same as DeviceCMYK.
					colorSpaces.Add ("deviceCMYK", 0);
					colorSpaces.Add ("calibratedWhite", 1);
					colorSpaces.Add ("deviceRGB", 2);
					colorSpaces.Add ("sRGB", 3);
					colorSpaces.Add ("calibratedRGB", 3);
					colorSpaces.Add ("catalog", 4);
				}
				
				int colorSpaceId;
				// A name that is not in the table skips the switch, leaves cgColorSpace null, and
				// ends in the error log and a Clear result.
				if (colorSpaces.TryGetValue (colorSpace, out colorSpaceId)) {
					switch (colorSpaceId) {
						// Catalog colors are not resolved and always come back as black.
						case 4: // catalog
							return UIColor.Black;
						
						// The CMYK and deviceRGB cases put alpha last in the component array and
						// leave building the CGColor to the code after the switch. Missing
						// channels default to 0.
						case 0: // genericCMYKColorSpace
							cgColorSpace = CGColorSpace.CreateDeviceCMYK ();
							
							components = new float[] {
								elem.AttributeOrDefault<float> ("cyan", 0.0f),
								elem.AttributeOrDefault<float> ("magenta", 0.0f),
								elem.AttributeOrDefault<float> ("yellow", 0.0f),
								elem.AttributeOrDefault<float> ("black", 0.0f),
								alpha
							};
							
							break;
						
						case 1: // calibratedWhite
							return UIColor.FromWhiteAlpha (elem.AttributeOrDefault<float> ("white", 0.0f), alpha);
						
						case 2: // deviceRGB
							cgColorSpace = CGColorSpace.CreateDeviceRGB ();
							
							components = new float[] {
								elem.AttributeOrDefault<float> ("red", 0.0f),
								elem.AttributeOrDefault<float> ("green", 0.0f),
								elem.AttributeOrDefault<float> ("blue", 0.0f),
								alpha
							};
							
							break;
						
						case 3: // sRGB, calibratedRGB -- does not specify the exact type of RGB colorspace.
							return UIColor.FromRGBA (
								elem.AttributeOrDefault<float> ("red", 0.0f),
								elem.AttributeOrDefault<float> ("green", 0.0f),
								elem.AttributeOrDefault<float> ("blue", 0.0f),
								alpha);
					}
				}
			} else {
				// When there is no colorSpace, a named system color is tried. If that is absent
				// too, the method logs an error and returns Clear.
				var systemColor = elem.AttributeOrDefault ("cocoaTouchSystemColor", null);
				
				if (systemColor != null)
					return NativeExtensions.GetSystemColor (systemColor);
			}

			if (cgColorSpace != null)
				return UIColor.FromCGColor (new MonoTouch.CoreGraphics.CGColor (cgColorSpace, components));
			
			LoggingService.LogError (String.Format ("Could not parse UIColor specified with the following data: '{0}'", elem.ToString ()));
			
			return UIColor.Clear;
		}

		public static UIFont ParseFont (ParseContext ctx)
		{
			return ParseFont (ctx.AsXElement);
		}
		
		public static UIFont ParseFont (XElement elem)
		{
			// A style attribute selects a dynamic text style. Before iOS 7 the method returns
			// null, so callers must allow for a null font.
			if (elem.Attribute ("style") != null) {
				if (!ServerParser.AtLeastiOS7)
					return null;

				string style = (string)elem.Attribute ("style");
				// Only the two Headline names are renamed. Any other value is logged as
				// unsupported but is still passed unchanged to FromXmlFontStyle.
				switch (style) {
				case "UICTFontTextStyleHeadline1":
					style = "UICTFontTextStyleHeadline";
					break;
				case "UICTFontTextStyleHeadline2":
					style = "UICTFontTextStyleSubhead";
					break;
				default:
					LoggingService.LogError (
						"Font property 'style' has unsupported value of '{0}'. Ignoring this.", style);
					break;
				}

				return UIFont.GetPreferredFontForTextStyle (ServerTypeSystem.FromXmlFontStyle (style));
			} else {
				String pointSize = elem.AttributeOrDefault ("pointSize", null);
				String size = elem.AttributeOrDefault ("size", null);
				
				// Precedence goes pointSize first, then size, then the system font size with an
				// error logged. For example, pointSize="17" with size="label" gives 17.
				float fontsize;
				if (!String.IsNullOrEmpty (pointSize)) {
					fontsize = StringConversionExtensions.ToDesignerFloat (pointSize);
				} else if (!String.IsNullOrEmpty (size)) {
					switch (size) {
					case "button":
						fontsize = UIFont.ButtonFontSize;
						break;
					case "label":
						fontsize = UIFont.LabelFontSize;
						break;
					case "smallSystem":
						fontsize = UIFont.SmallSystemFontSize;
						break;
					case "system":
						fontsize = UIFont.SystemFontSize;
						break;
					default:
						// A size that is neither a known name nor a number falls back to the
						// system font size instead of failing.
						try {
							fontsize = size.ToDesignerFloat ();
						} catch {
							fontsize = UIFont.SystemFontSize;
							LoggingService.LogError (
								"Font property 'size' has unsupported value of '{0}'. Ignoring this.", size);
						}
						break;
					}
				} else {
					fontsize = UIFont.SystemFontSize;
					LoggingService.LogError (
						"'{0}' did not specify a 'pointSize' or 'size' attribute. Using system default font size.", 
						elem.Name.LocalName);
				}
				
				UIFont font;
				// The three system types pick a system font directly. Any other type needs a name:
				// if UIFont.FromName returns null, the system font at the same size is used, and
				// if there is no name, NotImplementedException is thrown.
				switch (elem.AttributeOrDefault ("type", null)) {
				case "system":
					font = UIFont.SystemFontOfSize (fontsize);
					break;
				case "boldSystem":
					font = UIFont.BoldSystemFontOfSize (fontsize);
					break;
				case "italicSystem":
					font = UIFont.ItalicSystemFontOfSize (fontsize);
					break;
				default:

					String name = elem.AttributeOrDefault ("name", null);

					if (name != null)
						font = (UIFont.FromName (name, fontsize)) ?? UIFont.SystemFontOfSize (fontsize);
					else
						throw new NotImplementedException (elem.ToString ());
					break;
				}

				return font;
			}
		}
		
		public static UIViewAutoresizing ParseAutoresizingMask (ParseContext ctx)
		{
			XElement autoresizingMask = ctx.AsXElement;
			
			UIViewAutoresizing mask = UIViewAutoresizing.None;

			// Every attribute except "key" is treated as a flag name and mapped to a bit by
			// XmlToEnum. Its bit is ORed in only when the value is "YES".
			foreach (XAttribute attr in autoresizingMask.Attributes().Where (attr => attr.Name.LocalName != "key")) {
				var bit = ServerTypeSystem.XmlToEnum<UIViewAutoresizing> (attr.Name.LocalName);

				if (ParseBool (attr))
					mask |= bit;
			}

			return mask;
		}

		public static UIRectEdge ParseRectEdge (ParseContext ctx)
		{
			XElement element = ctx.AsXElement;
			
			UIRectEdge mask = UIRectEdge.None;

			// Same scheme as the autoresizing mask: each non-key attribute names a bit, set when
			// its value parses as true.
			foreach (XAttribute attr in element.Attributes().Where (attr => attr.Name.LocalName != "key")) {
				var bit = ServerTypeSystem.XmlToEnum<UIRectEdge> (attr.Name.LocalName);

				if (ParseBool (attr))
					mask |= bit;
			}

			return mask;
		}
		
		public static UIOffset ParseOffset (ParseContext ctx)
		{
			return ParseOffset (ctx.AsXElement);
		}

		/// <summary>
		/// A missing axis defaults to 0, so an empty element gives a zero offset.
		/// </summary>
		public static UIOffset ParseOffset (XElement e)
		{
			var h = e.AttributeOrDefault ("horizontal", 0.0f);
			var v = e.AttributeOrDefault ("vertical", 0.0f);

			return new UIOffset (h, v);
		}

		public static UITextAttributes ParseTextAttributes (ParseContext ctx)
		{
			return ParseTextAttributes (ctx.AsXElement);
		}
		
		/// <summary>
		/// Each of the four keyed children is parsed only when it is present. Properties without a
		/// child stay unset on the returned object.
		/// </summary>
		public static UITextAttributes ParseTextAttributes (XElement e)
		{
			var r = new UITextAttributes ();
			
			if (e.ElementByKey ("fontDescription") != null)
				r.Font = ParseFont (e.ElementByKey ("fontDescription"));

			if (e.ElementByKey ("textColor") != null)
				r.TextColor = ParseColor (e.ElementByKey ("textColor"));
			
			if (e.ElementByKey ("textShadowColor") != null)
				r.TextShadowColor = ParseColor (e.ElementByKey ("textShadowColor"));
				
			if (e.ElementByKey ("textShadowOffset") != null)
				r.TextShadowOffset = ParseOffset (e.ElementByKey ("textShadowOffset"));
			
			return r;
		}
	}
}
