using System;
using System.Text;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.IO;

namespace MonoTouch.Tools.Utilities
{
	public class Utils
	{
		static readonly object pairFileLock = new object ();
		const int maxMacSharedSecretLength = 4096;
		static readonly string defaultMacSharedSecretFile = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library", "Xamarin", "mtbserver-gui.dat");
		static string macSharedSecretFile = defaultMacSharedSecretFile;
		static string macClientSpecificSharedSecretFile;

		public static string TemporaryClientSpecificPath {
			get {
				return macClientSpecificSharedSecretFile;
			}
			set {
				macClientSpecificSharedSecretFile = value;
			}
		}

		public static string TemporaryServerSpecificPath {
			get {
				return macSharedSecretFile;
			}
			set {
				macSharedSecretFile = value;
			}
		}

		public const int IVSize = 16;

		public static string ToHexString (byte [] input, bool upperCase = false)
		{
			if (input == null || input.Length == 0)
				return String.Empty;

			var sb = new StringBuilder ();
					
			string format = upperCase ? "X2" : "x2";
			foreach (byte b in input)
				sb.Append (b.ToString (format));
			
			return sb.ToString ();
		}
		
		public static string GetHexHash (IPAddress addr)
		{
			if (addr == null)
				return string.Empty;
			
			return GetHexHash (addr.ToString ());
		}

		public static string GetHexHash (string text)
		{
			if (string.IsNullOrEmpty (text))
				return string.Empty;

			return GetHexHash (Encoding.ASCII.GetBytes (text));
		}

		public static string GetHexHash (byte[] data)
		{
			if (data == null || data.Length == 0)
				return string.Empty;

			var algo = new SHA256Managed ();
			byte [] hash = algo.ComputeHash (data);

			return ToHexString (hash);
		}

		public static SymmetricAlgorithm GetLoginCryptoAlgorithm (byte [] sharedSecret, byte [] sharedIV = null)
		{
			if (sharedSecret == null || sharedSecret.Length != 32)
				throw new InvalidOperationException ("Invalid login data");

			if (sharedIV == null) {
				sharedIV = new byte [IVSize];
				Array.Copy (sharedSecret.Reverse ().ToArray (), 0, sharedIV, 0, IVSize);
			}

			var aes = new AesManaged ();
			aes.KeySize = 256;
			aes.IV = sharedIV;
			aes.Key = sharedSecret;

			return aes;
		}

		/// <summary>
		/// Returns encrypted form of the given text.
		/// Pass result of this method to Utils.DecryptString method to decrypt it again.
		/// </summary>
		/// <param name="algo">AES instance initialized with id/pw using Utils.GetLoginCryptoAlgorithm ().</param>
		/// <param name="text">Input text.</param>
		public static byte[] EncryptString (SymmetricAlgorithm algo, string text)
		{
			if (algo == null)
				throw new ArgumentNullException (nameof (algo));
			if (String.IsNullOrEmpty (text))
				throw new ArgumentException (nameof (text));
			
			var encryptor = algo.CreateEncryptor (algo.Key, algo.IV);

			using (var ms = new MemoryStream ()) {
				using (var cs = new CryptoStream (ms, encryptor, CryptoStreamMode.Write)) {
					using (var sw = new StreamWriter (cs, Encoding.UTF8)) {
						sw.Write (text);
					}
					return ms.ToArray ();
				}
			}
		}
		
		/// <summary>
		/// Returns original form of encrypted data.
		/// See Utils.EncryptString on how to encrypt data used by this method.
		/// </summary>
		/// <returns>The original unencrypted data.</returns>
		/// <param name="algo">AES instance initialized with id/pw using Utils.GetLoginCryptoAlgorithm ().</param>
		/// <param name="data">Encrypted data to decrypt.</param>
		public static string DecryptString (SymmetricAlgorithm algo, byte [] data)
		{
			if (algo == null)
				throw new ArgumentNullException (nameof (algo));
			if (data == null)
				throw new ArgumentNullException (nameof (data));
			if (data.Length == 0)
				throw new ArgumentException ("Must not be empty", nameof (data));

			var decryptor = algo.CreateDecryptor (algo.Key, algo.IV);
			
			using (var ms = new MemoryStream (data)) {
				using (var cs = new CryptoStream (ms, decryptor, CryptoStreamMode.Read)) {
					using (var sr = new StreamReader (cs, Encoding.UTF8)) {
						return sr.ReadToEnd ();
					}
				}
			}
		}

		/// <summary>
		/// Returns encrypted form of the given data.
		/// Pass result of this method to Utils.DecryptData method to decrypt it again.
		/// </summary>
		/// <param name="algo">AES instance initialized with id/pw using Utils.GetLoginCryptoAlgorithm ().</param>
		/// <param name="data">Input data.</param>
		public static byte [] EncryptData (SymmetricAlgorithm algo, byte [] data)
		{
			if (algo == null)
				throw new ArgumentNullException (nameof (algo));
			if (data == null)
				throw new ArgumentNullException (nameof (data));
			if (data.Length == 0)
				throw new ArgumentException ("Must not be empty", nameof (data));

			var encryptor = algo.CreateEncryptor (algo.Key, algo.IV);

			using (var ms = new MemoryStream ()) {
				using (var cs = new CryptoStream (ms, encryptor, CryptoStreamMode.Write)) {
					cs.Write (data, 0, data.Length);
					cs.FlushFinalBlock ();
					return ms.ToArray ();
				}
			}
		}
		
		/// <summary>
		/// Returns original form of encrypted data.
		/// See Utils.EncryptData on how to encrypt data used by this method.
		/// </summary>
		/// <returns>The original unencrypted data.</returns>
		/// <param name="algo">AES instance initialized with id/pw using Utils.GetLoginCryptoAlgorithm ().</param>
		/// <param name="data">Encrypted data to decrypt.</param>
		public static byte [] DecryptData (SymmetricAlgorithm algo, byte [] data)
		{
			if (algo == null)
				throw new ArgumentNullException (nameof (algo));
			if (data == null)
				throw new ArgumentNullException (nameof (data));
			if (data.Length == 0)
				throw new ArgumentException ("Must not be empty", nameof (data));

			var decryptor = algo.CreateDecryptor (algo.Key, algo.IV);
			
			using (var ms = new MemoryStream (data)) {
				using (var cs = new CryptoStream (ms, decryptor, CryptoStreamMode.Read)) {
					using (var mem = new MemoryStream ()) {
						byte [] buffer = new byte [256];
						int read = 0;
						while ((read = cs.Read (buffer, 0, buffer.Length)) > 0) {
							mem.Write (buffer, 0, read);
						}
						cs.Flush ();
						return mem.ToArray ();
					}
				}
			}
		}

		/// <summary>
		/// Generates a shared secret that can be used by 2 processes for encrpyption.
		/// </summary>
		/// <param name="userInput">A string that is known by the 2 communicating processes.</param>
		/// <returns>An array of bytes</returns>
		public static byte[] GenerateSharedSecret (string userInput, out int errorCode)
		{
			errorCode = 0;
			userInput = (userInput ?? string.Empty).Trim ();
			
			// Validate the pairing
			if (string.IsNullOrEmpty (userInput)) {
				errorCode = 1;
				return null;
			} else if (userInput.Length < 6) {
				errorCode = 2;
				return null;
			} else {
				// Create a shared-secret
				try {
					return new SHA256Managed ().ComputeHash (Encoding.ASCII.GetBytes (userInput));
				} catch {
					errorCode = 3;
					return null;
				}
			}
		}

		public static void RemovePairingData ()
		{
			if (!File.Exists (macSharedSecretFile))
				return;

			try {
				File.Delete (macSharedSecretFile);
			} catch {
				// There is not much we can do
			}
		}

		public static bool ServerHasPairingData ()
		{
			if (!File.Exists (macSharedSecretFile))
			    return false;

			try
			{
				return new FileInfo (macSharedSecretFile).Length > 0;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Generates temporary pairing data. This pairing data will exist as long
		/// as the process exists.
		/// </summary>
		/// <returns>The path to the pairing data.</returns>
		public static string GenerateTemporaryPairingData (string pin = null)
		{
			pin = pin ?? "TheTestingSharedPhrase";

			int errorCode;
			var macSharedSecret = GenerateSharedSecret (pin, out errorCode);
			if (errorCode != 0)
				throw new InvalidOperationException ("Couldn't create a shared secret");

			macSharedSecretFile = Path.GetTempFileName ();
			StoreSharedSecret (macSharedSecret, null, null);

			return macSharedSecretFile;
		}
				
		public static void DeleteTemporaryPairingData ()
		{
			var tmpfiles = new string[] { macSharedSecretFile, macClientSpecificSharedSecretFile }
				.Where ((f) => f != null && f != defaultMacSharedSecretFile && File.Exists (f))
					.ToArray ();
			macClientSpecificSharedSecretFile = null;
			macSharedSecretFile = defaultMacSharedSecretFile;

			foreach (var tmp in tmpfiles) {
				try {
					File.Delete (tmp);
				} catch {
					// best effort ;)
				}
			}
		}

		/// <summary>
		/// Retrieves the shared secret from the machine the code is running on.
		/// </summary>
		/// <param name="address">The address to fetch the pairing data for.</param>
		/// <returns>The shared secret.</returns>
		public static byte [] GetSharedSecret (IPAddress address = null, string uuid = null)
		{
			lock (pairFileLock) {
				if (Config.IsWindows)
					return GetSharedSecretWindows (address, uuid);

				if (Config.IsMac)
					return GetSharedSecretMac (address != null);
			}

			throw new NotSupportedException ();
		}

		/// <summary>
		/// Obtains the shared secret on the machine. 
		/// </summary>
		/// <returns>The shared secret.</returns>
		static byte[] GetSharedSecretMac (bool isClient)
		{
			string sharedSecretFile = (isClient && macClientSpecificSharedSecretFile != null) ? macClientSpecificSharedSecretFile : macSharedSecretFile;
			if (!File.Exists (sharedSecretFile))
				return null;

			var fi = new FileInfo (sharedSecretFile);
			if (fi.Length > maxMacSharedSecretLength)
				return null;

			try {
				var content = new byte[fi.Length];
				using (var fs = File.OpenRead (sharedSecretFile))
					using (var r = new BinaryReader (fs))
						r.Read (content, 0, content.Length);
				return content;
			} catch {
				return null;
			}
		}

		static byte[] GetSharedSecretWindows (IPAddress address, string uuid)
		{
			throw new NotSupportedException ();
		}

		public static bool IsPaired (IPAddress[] addresslist)
		{
			foreach (var ip in addresslist) {
				if (IsPaired (ip))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified address is paired.
		/// </summary>
		/// <param name="address">The address to test.</param>
		/// <returns><c>true</c> if this instance is paired the specified address; otherwise, <c>false</c>.</returns>
		public static bool IsPaired (IPAddress address)
		{
			var secret = GetSharedSecret (address);
			return secret != null && secret.Length > 0;
		}

		/// <summary>
		/// Stores the shared secret so that it is shared with everyone running on this machine.
		/// </summary>
		/// <param name="secret">Secret.</param>
		public static bool StoreSharedSecret (byte [] secret, string uuid = null, IPAddress address = null)
		{
			if (secret == null)
				throw new ArgumentNullException (nameof (secret));
			if (secret.Length == 0)
				throw new ArgumentException (nameof (secret));

			lock (pairFileLock) {
				if (Config.IsWindows)
					return StoreSharedSecretWindows (secret, address, uuid);

				if (Config.IsMac)
					return StoreSharedSecretMac (secret);
			}

			throw new NotSupportedException ();
		}

		static bool StoreSharedSecretMac (byte [] secret)
		{
			try {
				var dirname = Path.GetDirectoryName (macSharedSecretFile);
				if (!Directory.Exists (dirname))
					Directory.CreateDirectory (dirname);
				File.WriteAllBytes (macSharedSecretFile, secret);
				return true;
			} catch {
				return false;
			}
		}

		static bool StoreSharedSecretWindows (byte[] secret, IPAddress address, string uuid)
		{
			throw new NotSupportedException ();
		}
	}
}
