using System;

namespace MonoTouch.Design
{
	/// <summary>
	/// What the server tells a new client session: its id and what the simulated system offers.
	/// </summary>
	[Serializable]
	public class DesignSession
	{
		public DesignSession (string id)
		{
			Id = id;
		}

		public string Id { get; private set; }
		public Version IosVersion { get; set; }
		public DataPackEntry[] DataPack { get; set; }
		public FontLibrary FontLibrary { get; set; }
		public SerializableDictionary<string> LocaleRegistry { get; set; }
		public PredefinedColor[] DefaultPredefinedColors { get; set; }
		public string[] LoadedAssemblies { get; set; }
	}

	[Serializable]
	public class FontLibrary
	{
		public SystemFontInfo[] SystemFonts { get; set; }
		public FontInfo[] AvailableFonts { get; set; }
		public float DefaultFontSize { get; set; }
		public float SmallDefaultFontSize { get; set; }
		public float ButtonFontSize { get; set; }
		public float LabelFontSize { get; set; }
		public string[] AvailableTextStyleNames { get; set; }

		[Serializable]
		public class SystemFontInfo
		{
			public string Name { get; set; }
			public string FontFamily { get; set; }
			public string FontStyle { get; set; }
		}

		[Serializable]
		public class FontInfo
		{
			public string FontFamily { get; set; }
			public string[] AvailableStyles { get; set; }
		}
	}

	/// <summary>
	/// A colour offered by name. Name is the colour's selector, or null for a plain colour; Value is the
	/// colour as text ("#aarrggbb" or a system colour name).
	/// </summary>
	[Serializable]
	public class PredefinedColor
	{
		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public string Value { get; private set; }

		public static PredefinedColor New (string name, string displayName, string value)
		{
			return new PredefinedColor { Name = name, DisplayName = displayName, Value = value };
		}
	}

	/// <summary>
	/// The folders, relative to the Contents folder of the document tool's application, whose files are
	/// handed to every session.
	/// </summary>
	public static class DataPack
	{
		public static readonly string[] IosDesignerData = {
			"DesignerData/Defaults",
			"DesignerData/Strings",
		};
	}

	[Serializable]
	public class DataPackEntry
	{
		public string Filename { get; set; }
		public byte[] Content { get; set; }
	}

	[Serializable]
	public class ImageResource
	{
		public string ResourceName { get; set; }
		public byte[] Content { get; set; }
	}

	/// <summary>
	/// A custom assembly sent by the client. Name is the assembly's full name.
	/// </summary>
	[Serializable]
	public class AssemblyResource
	{
		public string Name { get; set; }
		public byte[] Content { get; set; }
		public byte[] Symbols { get; set; }
	}
}
