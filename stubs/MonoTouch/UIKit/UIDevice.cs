// Stands in for the iOS toolkit: the device, whose system version comes from SIMULATOR_RUNTIME_VERSION (7.0 when unset);
// it is a pad when SIMULATOR_MODEL_IDENTIFIER names one (iPad4,1, say), else a phone.
using System;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UIDevice : NSObject
	{
		static readonly UIDevice current = new UIDevice ();

		public static UIDevice CurrentDevice {
			get { return current; }
		}

		public string SystemVersion {
			get { return Environment.GetEnvironmentVariable ("SIMULATOR_RUNTIME_VERSION") ?? "7.0"; }
		}

		public bool CheckSystemVersion (int major, int minor)
		{
			Version version;
			if (!Version.TryParse (SystemVersion, out version))
				return false;
			return version.Major > major || (version.Major == major && version.Minor >= minor);
		}

		public UIUserInterfaceIdiom UserInterfaceIdiom {
			get {
				var model = Environment.GetEnvironmentVariable ("SIMULATOR_MODEL_IDENTIFIER") ?? "";
				return model.StartsWith ("iPad", StringComparison.Ordinal) ? UIUserInterfaceIdiom.Pad : UIUserInterfaceIdiom.Phone;
			}
		}
	}
}
