// Stands in for the iOS toolkit: dates, locales, time zones, index paths, dictionaries, attributed strings, bundles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MonoTouch.Foundation
{
	public class NSDate : NSObject
	{
		NSDate (double seconds)
		{
			SecondsSinceReferenceDate = seconds;
		}

		public static NSDate FromTimeIntervalSinceReferenceDate (double seconds)
		{
			return new NSDate (seconds);
		}

		public double SecondsSinceReferenceDate { get; private set; }
	}

	public class NSLocale : NSObject
	{
		readonly string identifier;

		public NSLocale (string identifier)
		{
			this.identifier = identifier;
		}

		public string LocaleIdentifier {
			get { return identifier; }
		}

		public static NSLocale CurrentLocale {
			get { return new NSLocale (CultureInfo.CurrentCulture.Name.Replace ('-', '_')); }
		}

		public static NSLocale SystemLocale {
			get { return new NSLocale (""); }
		}

		public static string[] AvailableLocaleIdentifiers {
			get {
				return CultureInfo.GetCultures (CultureTypes.AllCultures)
					.Where (c => c.Name.Length > 0)
					.Select (c => c.Name.Replace ('-', '_'))
					.Distinct ().ToArray ();
			}
		}

		// Names come from the host's culture data, in its own display language.
		public string GetIdentifierDisplayName (string identifier)
		{
			try {
				return CultureInfo.GetCultureInfo (identifier.Replace ('_', '-')).DisplayName;
			} catch (ArgumentException) {
				return identifier;
			}
		}
	}

	public class NSTimeZone : NSObject
	{
		public NSTimeZone (string name, NSData data)
		{
			Name = name;
			Data = data;
		}

		internal string Name { get; private set; }
		internal NSData Data { get; private set; }
	}

	public class NSIndexPath : NSObject
	{
		int[] indexes;

		NSIndexPath (int section, int item)
		{
			indexes = new [] { section, item };
		}

		public static NSIndexPath FromItemSection (int item, int section)
		{
			return new NSIndexPath (section, item);
		}

		public static NSIndexPath FromRowSection (int row, int section)
		{
			return new NSIndexPath (section, row);
		}

		public int Section {
			get { return indexes [0]; }
		}

		public int Row {
			get { return indexes [1]; }
		}

		public int Item {
			get { return indexes [1]; }
		}
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<string, NSObject> Items = new Dictionary<string, NSObject> ();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSObject this [string key] {
			set { Items [key] = value; }
		}
	}

	public class NSAttributedString : NSObject
	{
		internal readonly StringBuilder Text = new StringBuilder ();
		internal readonly List<Tuple<int, int, NSDictionary>> Runs = new List<Tuple<int, int, NSDictionary>> ();

		public NSAttributedString ()
		{
		}

		public NSAttributedString (string str, NSDictionary attributes)
		{
			Text.Append (str);
			Runs.Add (Tuple.Create (0, str.Length, attributes));
		}

		public override string ToString ()
		{
			return Text.ToString ();
		}
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public void Append (NSAttributedString attrString)
		{
			var offset = Text.Length;
			Text.Append (attrString.Text);
			foreach (var run in attrString.Runs)
				Runs.Add (Tuple.Create (run.Item1 + offset, run.Item2, run.Item3));
		}
	}

	public class NSMutableParagraphStyle : NSObject
	{
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle {
			get { return new NSBundle (); }
		}

		public string BundleIdentifier {
			get {
				var asm = Assembly.GetEntryAssembly ();
				return asm == null ? null : asm.GetName ().Name;
			}
		}
	}
}
