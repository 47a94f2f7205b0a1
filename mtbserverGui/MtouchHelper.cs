/*
 * Reads the installed toolkit version from a text file at a fixed path. It returns false when the
 * file is missing or its text does not parse.
 */
using System;
using System.IO;

namespace mtbserverGui
{
	public static class MtouchHelper
    {
		public static bool TryGetMtouchVersion (out Version version)
		{
			version = new Version (0, 0, 0, 0);

			return File.Exists (monotouchVersionPath) && Version.TryParse (File.ReadAllText (monotouchVersionPath), out version);
		}

		const string monotouchBaseDir = "/Developer/MonoTouch";
		const string monotouchVersionPath = "/Developer/MonoTouch/Version";
        public const string MTouchPath = "/Developer/MonoTouch/usr/bin/mtouch";
    }
}
