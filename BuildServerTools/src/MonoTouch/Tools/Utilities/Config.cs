/*
 * Detects the host platform once, in the static constructor, and routes named string settings to a
 * per-user store. On Windows that store is registry values under the current user's key; on
 * non-Mac Unix it is one text file per setting under the application-data folder. A project GUID
 * scopes a setting by adding a subkey or subdirectory, and Guid.Empty selects the shared location.
 * GetBool and GetInt read through RetrieveSetting and return the caller's default when the stored
 * text is missing or does not parse.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MonoTouch.Tools.Utilities
{
	public class Config
	{
		public const String MTVS_BASE_REGISTRY_KEY = @"SOFTWARE\Xamarin\MonoTouchVS";
		public const String MTVS_KNOWN_SERVERS_REGISTRY_KEY = @"SOFTWARE\Xamarin\MonoTouchVS\KnownServers";
		public const String MTVS_BASE_UNIX_CONFIG_DIR = "Xamarin/MonoTouchVS";
		/// <summary>
		/// Set only in the static constructor; any platform ID other than the Unix ones counts as
		/// Windows.
		/// </summary>
		public static bool IsWindows {
			get;
			private set;
		}

		/// <summary>
		/// Unix platform, including Mac OS X. Compare with <see cref="IsMac"/> to see if we're running on a mac.
		/// </summary>
		public static bool IsUnix {
			get;
			set;
		}

		/// <summary>
		/// Mac OS X platform.
		/// </summary>
		public static bool IsMac {
			get;
			set;
		}

		/// <summary>
		/// Assigned only when running on Unix and left null on Windows, where the Unix store
		/// methods are not reached.
		/// </summary>
		static readonly String unixConfigPath;

		static Config ()
		{
			var platform = Environment.OSVersion.Platform;
			switch (platform) {
				case PlatformID.Unix:
				case PlatformID.MacOSX:
				case (PlatformID) 128: // Unix on old Mono versions
					IsWindows = false;
					break;
				default:
					IsWindows = true;
					break;
			}
			// IsWindows must already be set here, so the native uname probe runs only on
			// non-Windows hosts.
			IsMac = !IsWindows && RunningOnMac (platform);
			IsUnix = !IsWindows;

			if (IsUnix)
				unixConfigPath = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), MTVS_BASE_UNIX_CONFIG_DIR);
		}

		static bool RunningOnMac (PlatformID pid)
		{
			// The behavior of Mono.Runtime.IsRunningOnMac () has changed between mono 2.4 
			// and 2.6, so we can't use it. It also only works on Mono, while this class
			// is supposed to also work if running on .NET

			if (pid == PlatformID.MacOSX)
				return true;

			// The buffer is far larger than the uname structure needs. Reading it as an ANSI
			// string stops at the first NUL, which yields the sysname field at its start. Any
			// exception, for example from a missing native library, is swallowed and the method
			// returns false, while finally still frees the buffer.
			IntPtr buf = IntPtr.Zero;
			try {
				buf = Marshal.AllocHGlobal (8192);
				// This is a hacktastic way of getting sysname from uname ()
				if (uname (buf) == 0) {
					string os = Marshal.PtrToStringAnsi (buf);
					if (os == "Darwin")
						return true;
				}
			} catch {
			} finally {
				if (buf != IntPtr.Zero)
					Marshal.FreeHGlobal (buf);
			}
			return false;
		}

		[DllImport ("libc")] // Linux (at least) is libc.so.6
		static extern int uname (IntPtr buf);

		public static string RetrieveSetting (string name)
		{
			return RetrieveSetting (name, Guid.Empty);
		}

		public static string RetrieveSetting (string name, Guid projectGuid)
		{
			// A null or empty name is rejected before any platform dispatch.
			if (String.IsNullOrEmpty (name))
				throw new ArgumentException (nameof (name));

			// Mac is tested before Unix because IsUnix is also true on a Mac.
			if (IsWindows) {
				return RetrieveSetting_Windows (name, projectGuid);
			} else if (IsMac) {
				throw new NotImplementedException ();
			} else if (IsUnix) {
				return RetrieveSetting_Unix (name, projectGuid);
			}

			throw new InvalidOperationException ("An operating system I don't know?!");
		}

		public static void StoreSetting (string name, string value)
		{
			StoreSetting (name, value, Guid.Empty);
		}

		public static bool GetBool (string name, bool defaultValue)
		{
			return ParseBool (RetrieveSetting (name), defaultValue);
		}

		public static int GetInt (string name, int defaultValue)
		{
			return ParseInt (RetrieveSetting (name), defaultValue);
		}

		public static void StoreSetting (string name, string value, Guid projectGuid)
		{
			if (String.IsNullOrEmpty (name))
				throw new ArgumentException (nameof (name));

			if (IsWindows) {
				StoreSetting_Windows (name, value, projectGuid);
			} else if (IsMac) {
				throw new NotImplementedException ();
			} else if (IsUnix) {
				StoreSetting_Unix (name, value, projectGuid);
			} else {
				throw new InvalidOperationException ("An operating system I don't know?!");
			}
		}

		/// <summary>
		/// Builds the key name as the base key, or the base key plus a backslash and the GUID. It
		/// opens the key, creates it when createIfMissing is set, and if the key is still missing
		/// either throws or returns null. The caller owns the returned key and must dispose it.
		/// </summary>
		static RegistryKey Windows_OpenSettingsKey (Guid projectGuid, bool writable, bool createIfMissing, bool throwIfMissing)
		{
			var currentUser = Registry.CurrentUser;
			RegistryKey key = null;
			string keyName;

			if (projectGuid != Guid.Empty)
				keyName = MTVS_BASE_REGISTRY_KEY + @"\" + projectGuid.ToString ();
			else
				keyName = MTVS_BASE_REGISTRY_KEY;

			key = currentUser.OpenSubKey (keyName, true);
			if (key == null) {
				if (createIfMissing)
					key = currentUser.CreateSubKey (keyName);
			}

			if (key == null) {
				if (throwIfMissing)
					throw new InvalidOperationException ("Failed to open settings storage.");
				return null;
			}

			return key;
		}

		static string RetrieveSetting_Windows (string name, Guid projectGuid)
		{
			RegistryKey key = null;
			try {
				key = Windows_OpenSettingsKey (projectGuid, false, false, false);

				if (key == null)
					return null;

				// Returns null when the value is absent or is not stored as a string.
				return key.GetValue (name) as string;
			} finally {
				if (key != null)
					key.Dispose ();
			}
		}

		static void StoreSetting_Windows (string name, string value, Guid projectGuid)
		{
			RegistryKey key = null;
			try {
				// Passing create and throw guarantees a non-null key before SetValue.
				key = Windows_OpenSettingsKey (projectGuid, true, true, true);
				key.SetValue (name, value, RegistryValueKind.String);
			} finally {
				if (key != null)
					key.Dispose ();
			}
		}

		/// <summary>
		/// Each value lives in its own file, named after the setting, inside the base directory or
		/// a subdirectory named after the GUID. A missing file reads as null.
		/// </summary>
		static string RetrieveSetting_Unix (string name, Guid projectGuid)
		{
			string settingPath;

			if (projectGuid != Guid.Empty)
				settingPath = Path.Combine (unixConfigPath, projectGuid.ToString ());
			else
				settingPath = unixConfigPath;

			string valuePath = Path.Combine (settingPath, name);

			if (!File.Exists (valuePath))
				return null;

			return File.ReadAllText (valuePath);
		}

		static void StoreSetting_Unix (string name, string value, Guid projectGuid)
		{
			string settingPath;

			if (projectGuid != Guid.Empty)
				settingPath = Path.Combine (unixConfigPath, projectGuid.ToString ());
			else
				settingPath = unixConfigPath;

			// The directory is created before writing because WriteAllText does not create parent
			// folders; an existing file is overwritten.
			if (!Directory.Exists (settingPath))
				Directory.CreateDirectory (settingPath);

			File.WriteAllText (Path.Combine (settingPath, name), value, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// For example "42" gives 42, while "abc", null or "" give defaultValue.
		/// </summary>
		static int ParseInt (string text, int defaultValue)
		{
			if (String.IsNullOrEmpty (text))
				return defaultValue;

			int value;
			if (!Int32.TryParse (text, out value))
				return defaultValue;

			return value;
		}

		/// <summary>
		/// TryParse accepts "true" or "False" in any case; text such as "1" or "yes" yields
		/// defaultValue.
		/// </summary>
		static bool ParseBool (string text, bool defaultValue)
		{
			if (String.IsNullOrEmpty (text))
				return defaultValue;

			bool value;
			if (Boolean.TryParse (text, out value))
				return value;

			return defaultValue;
		}
	}
}
