// Stands in for the iOS toolkit: fonts by name and size from a small catalogue of families.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIFont : NSObject
	{
		/// <summary>
		/// Only these four families exist here, so FromName, FamilyNames and FontNamesForFamilyName
		/// know far fewer fonts than iOS installs.
		/// </summary>
		static readonly Dictionary<string, string[]> families = new Dictionary<string, string[]> {
			{ "Helvetica Neue", new [] { "HelveticaNeue", "HelveticaNeue-Bold", "HelveticaNeue-Italic", "HelveticaNeue-Light" } },
			{ "Helvetica", new [] { "Helvetica", "Helvetica-Bold", "Helvetica-Oblique" } },
			{ "Courier", new [] { "Courier", "Courier-Bold", "Courier-Oblique" } },
			{ "Georgia", new [] { "Georgia", "Georgia-Bold", "Georgia-Italic" } },
		};

		UIFont (string family, string name, float size)
		{
			FamilyName = family;
			Name = name;
			PointSize = size;
		}

		public string FamilyName { get; private set; }
		public string Name { get; private set; }
		public float PointSize { get; private set; }

		public static float SystemFontSize { get { return 14; } }
		public static float SmallSystemFontSize { get { return 12; } }
		public static float ButtonFontSize { get { return 18; } }
		public static float LabelFontSize { get { return 17; } }

		public static UIFont SystemFontOfSize (float size)
		{
			return FromName ("HelveticaNeue", size);
		}

		public static UIFont BoldSystemFontOfSize (float size)
		{
			return FromName ("HelveticaNeue-Bold", size);
		}

		public static UIFont ItalicSystemFontOfSize (float size)
		{
			return FromName ("HelveticaNeue-Italic", size);
		}

		public static UIFont FromName (string name, float size)
		{
			foreach (var family in families)
				if (family.Value.Contains (name))
					return new UIFont (family.Key, name, size);
			return null;
		}

		// The style names are those Dlfcn.GetStringConstant gives for the text-style symbols.
		public static UIFont GetPreferredFontForTextStyle (NSString style)
		{
			// Sizes here are fixed, whereas UIKit scales the preferred fonts with the user's
			// chosen text size.
			switch (style.ToString ()) {
			case "UIFontTextStyleHeadline":
				return BoldSystemFontOfSize (17);
			case "UIFontTextStyleSubheadline":
				return SystemFontOfSize (15);
			case "UIFontTextStyleFootnote":
				return SystemFontOfSize (13);
			case "UIFontTextStyleCaption1":
				return SystemFontOfSize (12);
			case "UIFontTextStyleCaption2":
				return SystemFontOfSize (11);
			default:
				return SystemFontOfSize (17);
			}
		}

		public static string[] FamilyNames {
			get { return families.Keys.ToArray (); }
		}

		public static string[] FontNamesForFamilyName (string familyName)
		{
			string[] names;
			return families.TryGetValue (familyName, out names) ? (string[])names.Clone () : new string [0];
		}
	}
}
