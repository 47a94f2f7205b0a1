/*
 * Unit tests for the shared utilities. They cover the Config settings store, hex hashing,
 * encryption with the login algorithm, pin checks, pairing-data storage, the file logger's line
 * format and the credential cache. Config is static and shared with MacAppTests, so the pairing
 * test sets IsMac only inside try and clears it in finally.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Build.Framework;
using MonoTouch.Tools.Utilities;
using Mtb.Server;
using Xamarin.Components.Ide.Web;
using Xunit;

namespace Tools.Tests
{
	public class ToolsTests
	{
		[Fact]
		public void ConfigStoresGlobalAndPerProjectSettings ()
		{
			// A fresh project id keeps the per-project settings apart from any earlier run.
			var project = Guid.NewGuid ();
			Config.StoreSetting ("flag", "true");
			Config.StoreSetting ("count", "42");
			Config.StoreSetting ("flag", "maybe", project);
			Assert.True (Config.GetBool ("flag", false));
			Assert.Equal (42, Config.GetInt ("count", 1));
			Assert.Equal ("maybe", Config.RetrieveSetting ("flag", project));
			// A project lookup does not fall back to the global value: count is stored only
			// globally and comes back null here.
			Assert.Null (Config.RetrieveSetting ("count", project));

			Config.StoreSetting ("flag", "maybe");
			Config.StoreSetting ("count", "0");
			// "maybe" is not a boolean, so GetBool returns the default true. Earlier, "true" beat
			// the default false.
			Assert.True (Config.GetBool ("flag", true));
			// "0" parses to 0, so the default 7 is not used.
			Assert.Equal (0, Config.GetInt ("count", 7));
			Assert.Throws<ArgumentException> (() => Config.StoreSetting ("", "x"));
			Assert.Throws<ArgumentException> (() => Config.RetrieveSetting (null));
		}

		[Fact]
		public void HexHashes ()
		{
			Assert.Equal ("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Utils.GetHexHash ("abc"));
			// The IPAddress overload hashes the same as the address's dotted string.
			Assert.Equal (Utils.GetHexHash ("127.0.0.1"), Utils.GetHexHash (IPAddress.Loopback));
			// Bytes 10 and 255 become "0A" and "FF"; the true flag gives uppercase.
			Assert.Equal ("0AFF", Utils.ToHexString (new byte [] { 10, 255 }, true));
			// Empty input gives an empty string rather than a digest.
			Assert.Equal ("", Utils.GetHexHash (""));
		}

		[Fact]
		public void AesRoundTripsWithTheLoginAlgorithm ()
		{
			int errorCode;
			// The 32-byte secret derived from a six-digit pin keys the algorithm.
			var algo = Utils.GetLoginCryptoAlgorithm (Utils.GenerateSharedSecret ("123456", out errorCode));
			var data = new byte [] { 1, 2, 3 };
			Assert.Equal ("hello", Utils.DecryptString (algo, Utils.EncryptString (algo, "hello")));
			Assert.Equal (data, Utils.DecryptData (algo, Utils.EncryptData (algo, data)));
			Assert.Throws<InvalidOperationException> (() => Utils.GetLoginCryptoAlgorithm (new byte [16]));
		}

		/// <summary>
		/// The blank pin gives error 1 with a null secret. Five digits gives error 2. Six digits
		/// with surrounding spaces gives 0 and a 32-byte secret. A null secret counts as length 0.
		/// </summary>
		[Theory]
		[InlineData ("  ", 1, 0)]
		[InlineData ("12345", 2, 0)]
		[InlineData (" 123456 ", 0, 32)]
		public void GenerateSharedSecretChecksThePin (string pin, int expectedError, int length)
		{
			int errorCode;
			var secret = Utils.GenerateSharedSecret (pin, out errorCode);
			Assert.Equal (expectedError, errorCode);
			Assert.Equal (length, secret?.Length ?? 0);
		}

		[Fact]
		public void PairingDataIsStoredReadAndRemoved ()
		{
			// Before IsMac is set, storing throws NotSupportedException.
			Assert.Throws<NotSupportedException> (() => Utils.StoreSharedSecret (new byte [] { 1 }));
			Config.IsMac = true;
			// The file sits in a new directory that does not exist yet, so the successful store
			// below also creates the directory.
			Utils.TemporaryServerSpecificPath = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString (), "pair.dat");
			try {
				var secret = new byte [] { 1, 2, 3 };
				Assert.True (Utils.StoreSharedSecret (secret));
				Assert.True (Utils.ServerHasPairingData ());
				Assert.Equal (secret, Utils.GetSharedSecret ());
				Assert.True (Utils.IsPaired (new [] { IPAddress.Loopback }));

				Utils.RemovePairingData ();
				Assert.False (Utils.ServerHasPairingData ());
				Assert.False (Utils.IsPaired (IPAddress.Loopback));

				// The returned path lets the test confirm that DeleteTemporaryPairingData removes
				// the file.
				var path = Utils.GenerateTemporaryPairingData ("654321");
				int errorCode;
				Assert.Equal (Utils.GenerateSharedSecret ("654321", out errorCode), Utils.GetSharedSecret ());
				Utils.DeleteTemporaryPairingData ();
				Assert.False (File.Exists (path));
			} finally {
				Config.IsMac = false;
				Utils.DeleteTemporaryPairingData ();
			}
		}

		[Fact]
		public void FileLoggingWritesDatedLinesWithTheirLevel ()
		{
			var path = Path.GetTempFileName ();
			var log = new FileLoggingHelper (path);
			log.LogError ("disk {0} full", 1);
			log.LogWarning ("slow");
			log.LogMessage (MessageImportance.High, "built");
			log.LogErrorFromException (new IOException ("gone"));
			var lines = File.ReadAllLines (path);
			File.Delete (path);

			// Each line is "[dd-Mon-yyyy hh:mm:ss] Level: message" with format arguments applied,
			// so "disk {0} full" with 1 becomes "disk 1 full".
			Assert.Matches (@"^\[\d\d-\w{3}-\d{4} \d\d:\d\d:\d\d\] Error: disk 1 full$", lines [0]);
			Assert.EndsWith ("] Warning: slow", lines [1]);
			Assert.EndsWith ("] High: built", lines [2]);
			Assert.EndsWith ("] Exception: Exception type: System.IO.IOException", lines [3]);
			// The exception's message goes on its own line, with no timestamp.
			Assert.Equal ("gone", lines [4]);
			var session = Guid.NewGuid ();
			// The name-and-session constructor places the file in the log directory as
			// app_<session>.log.
			Assert.Equal (Path.Combine (Settings.XamarinBaseLogDir, "app_" + session + ".log"), new FileLoggingHelper ("app", session).OutputPath);
		}

		[Fact]
		public void CredentialCacheKeepsProxyAndRequestCredentialsApart ()
		{
			// Entries are keyed by both URI and credential type, so one URI can hold separate
			// proxy and request credentials.
			var cache = new DefaultCredentialCache ();
			var uri = new Uri ("http://proxy.example/");
			var credentials = new NetworkCredential ("user", "secret");
			cache.Add (uri, credentials, CredentialType.ProxyAuthentication);
			Assert.Same (credentials, cache.GetCredentials (uri, CredentialType.ProxyAuthentication));
			Assert.Null (cache.GetCredentials (uri, CredentialType.RequestAuthentication));
			// Any type value other than the two named kinds is rejected on both add and lookup.
			Assert.Throws<NotSupportedException> (() => cache.Add (uri, credentials, (CredentialType) 2));
			Assert.Throws<NotSupportedException> (() => cache.GetCredentials (uri, (CredentialType) 2));
		}
	}
}
