/*
 * Holds the fixed log directory, Library/Logs/Xamarin/MonoTouchVS under the personal folder, and
 * the default log file base name.
 */
using System;
using System.IO;

namespace Mtb.Server
{
	public static class Settings
	{
		public readonly static string XamarinBaseLogDir = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal),
		                                                                "Library", "Logs", "Xamarin", "MonoTouchVS");
		
		public const string BuildServerLogFileNameBase = "mtbservergui";
	}
}
