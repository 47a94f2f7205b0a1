using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Linq;
using Mono.Unix;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using MonoTouch.Design.Types;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using Xunit;

namespace Server.Tests
{
	// Test data: this assembly is posted to the server as a custom control assembly.
	[Register ("StarView"), DisplayName ("Star")]
	public class StarView : UIView
	{
		public StarView (IntPtr handle) : base (handle)
		{
		}

		[Export ("points"), Browsable (true)]
		public int Points { get; set; }

		[Export ("hidden"), Browsable (false)]
		public bool Secret { get; set; }
	}

	[Register ("BrokenView")]
	public class BrokenView : UIView
	{
		static BrokenView ()
		{
			throw new InvalidOperationException ("no stars tonight");
		}

		public BrokenView (IntPtr handle) : base (handle)
		{
		}
	}

	/// <summary>
	/// The server's exe, started under mono with the repository's stand-in Xcode folder, on a free
	/// local port (or a Unix socket), as the README starts it.
	/// </summary>
	public sealed class ServerProcess : IDisposable
	{
		static readonly BinaryFormatter formatter = new BinaryFormatter ();
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string XcodeAppRoot = FindXcodeApp ();
		readonly Process process;
		readonly string socket;
		readonly int port;

		public ServerProcess () : this (false)
		{
		}

		internal ServerProcess (bool unix, string model = null)
		{
			var info = new ProcessStartInfo ("mono", "--debug \"" + Path.Combine (Bin, "MonoTouch.Design.Server.exe") + "\"") {
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
			};
			info.EnvironmentVariables ["XCODE_APP_ROOT"] = XcodeAppRoot;
			info.EnvironmentVariables ["MONOTOUCH_ASSEMBLY_ROOT"] = Bin;
			if (model != null)
				info.EnvironmentVariables ["SIMULATOR_MODEL_IDENTIFIER"] = model;
			if (unix) {
				socket = Path.Combine (Path.GetTempPath (), "design-" + Guid.NewGuid ().ToString ("N"));
				info.EnvironmentVariables ["UNIX_PORT"] = socket;
			} else {
				var l = new TcpListener (IPAddress.Loopback, 0);
				l.Start ();
				port = ((IPEndPoint) l.LocalEndpoint).Port;
				l.Stop ();
				info.EnvironmentVariables ["HTTP_PORT"] = port.ToString ();
			}
			process = Process.Start (info);
			var listening = new ManualResetEventSlim ();
			process.ErrorDataReceived += (s, e) => {
				if (e.Data != null && e.Data.Contains ("Now listening on port"))
					listening.Set ();
			};
			process.BeginErrorReadLine ();
			process.BeginOutputReadLine ();
			if (!listening.Wait (TimeSpan.FromSeconds (60)))
				throw new TimeoutException ("the server did not start");
		}

		static string FindXcodeApp ()
		{
			for (var dir = new DirectoryInfo (Bin); dir != null; dir = dir.Parent) {
				var path = Path.Combine (dir.FullName, "stubs", "Xcode.app");
				if (Directory.Exists (path))
					return path;
			}
			throw new DirectoryNotFoundException ("stubs/Xcode.app");
		}

		public CommandResponse Send (RequestVerb verb, string path, object payload = null, IDictionary<string, string> parameters = null)
		{
			var request = payload == null ? new CommandRequest () : (CommandRequest) Activator.CreateInstance (typeof (CommandRequest<>).MakeGenericType (payload.GetType ()));
			request.Verb = verb;
			request.Path = path;
			request.Parameters = parameters;
			if (payload != null)
				request.GetType ().GetProperty ("Payload").SetValue (request, payload);
			if (socket != null) {
				using (var client = new UnixClient (socket)) {
					var stream = client.GetStream ();
					formatter.Serialize (stream, request);
					return (CommandResponse) formatter.Deserialize (stream);
				}
			}
			var web = (HttpWebRequest) WebRequest.Create ("http://localhost:" + port + path);
			web.Method = "POST";
			using (var body = web.GetRequestStream ())
				formatter.Serialize (body, request);
			using (var response = web.GetResponse ())
				return (CommandResponse) formatter.Deserialize (response.GetResponseStream ());
		}

		// Posts a body that holds no request and gives the status it is answered with.
		public HttpStatusCode PostRaw (string body)
		{
			var web = (HttpWebRequest) WebRequest.Create ("http://localhost:" + port + "/1/session");
			web.Method = "POST";
			web.Timeout = 10000;
			using (var writer = new StreamWriter (web.GetRequestStream ()))
				writer.Write (body);
			try {
				using (var response = (HttpWebResponse) web.GetResponse ())
					return response.StatusCode;
			} catch (WebException e) when (e.Response != null) {
				return ((HttpWebResponse) e.Response).StatusCode;
			}
		}

		public T Payload<T> (RequestVerb verb, string path, object payload = null, IDictionary<string, string> parameters = null)
		{
			var response = Send (verb, path, payload, parameters);
			Assert.True (response.Status == 200, response.Status + " " + response.Exception);
			return ((CommandResponse<T>) response).Payload;
		}

		public void Dispose ()
		{
			if (!process.HasExited)
				process.Kill ();
			process.WaitForExit ();
			process.Dispose ();
			if (socket != null)
				File.Delete (socket);
		}
	}

	public class ServerTests : IClassFixture<ServerProcess>
	{
		readonly ServerProcess server;

		public ServerTests (ServerProcess server)
		{
			this.server = server;
		}

		[Fact]
		public void StartsOverHttpAndOverAUnixSocket ()
		{
			using (var unix = new ServerProcess (true)) {
				Assert.NotNull (unix.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id);
			}
		}

		[Fact]
		public void SessionCarriesDataPackFontsLocalesColoursAndAssemblies ()
		{
			var first = server.Payload<DesignSession> (RequestVerb.Put, "/1/session");
			var second = server.Payload<DesignSession> (RequestVerb.Put, "/1/session");
			Assert.NotEqual (first.Id, second.Id);
			Assert.Equal (new Version (7, 0), first.IosVersion);
			var plist = Path.Combine (ServerProcess.XcodeAppRoot, "Contents", "DesignerData", "Defaults", "ObjectDefaults.plist");
			Assert.Equal (new[] { "Localizable.strings", "ObjectDefaults.plist" }, first.DataPack.Select (e => e.Filename).OrderBy (n => n));
			Assert.Equal (File.ReadAllBytes (plist), first.DataPack.Single (e => e.Filename == "ObjectDefaults.plist").Content);
			var fonts = first.FontLibrary;
			Assert.Equal (new[] { "System", "System Italic", "System Bold" }, fonts.SystemFonts.Select (f => f.Name));
			Assert.NotEmpty (fonts.AvailableFonts);
			Assert.Equal (fonts.AvailableFonts.Select (f => f.FontFamily).OrderBy (f => f), fonts.AvailableFonts.Select (f => f.FontFamily));
			Assert.NotEmpty (first.LocaleRegistry);
			Assert.Equal (first.LocaleRegistry.Keys.OrderBy (k => k), first.LocaleRegistry.Keys);
			Assert.Contains (first.DefaultPredefinedColors, c => c.DisplayName == "White Color" && c.Value == "#ffffffff");
			Assert.Contains ("monotouch.dll", first.LoadedAssemblies);
		}

		[Fact]
		public void ConvertReturnsTheToolsUpgradedDocument ()
		{
			var xml = "<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='2.0' toolsVersion='4514'><scenes/></document>";
			var converted = XElement.Parse (server.Payload<string> (RequestVerb.Post, "/1/convert", xml));
			Assert.Equal ("3.0", converted.Attribute ("version").Value);
			Assert.Equal ("5056", converted.Attribute ("toolsVersion").Value);
			Assert.NotNull (converted.Element ("scenes"));
			var refused = server.Send (RequestVerb.Post, "/1/convert", "<archive/>");
			Assert.Equal (204, refused.Status);
		}

		[Fact]
		public void UnknownPathsAndBadPayloadsAreRefused ()
		{
			Assert.Equal (HttpStatusCode.BadRequest, server.PostRaw ("hello"));
			var id = server.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
			var missing = server.Send (RequestVerb.Post, "/1/nothing");
			Assert.Equal (404, missing.Status);
			Assert.Equal ("Couldn't Post /1/nothing", ((CommandResponse<string>) missing).Payload);
			Assert.Equal (404, server.Send (RequestVerb.Post, "/1/session/other/xml", "<view/>").Status);
			Assert.Equal (400, server.Send (RequestVerb.Post, "/1/session/" + id + "/image", "not images").Status);
			Assert.Equal (400, server.Send (RequestVerb.Post, "/1/session/" + id + "/assembly", 42).Status);
			Assert.Equal (400, server.Send (RequestVerb.Post, "/1/session/" + id + "/xml", "<document>").Status);
			Assert.Equal (400, server.Send (RequestVerb.Post, "/1/convert", "<document").Status);
		}

		// Loads an image view naming the image and gives a pixel of its rendering, where an image view without its image
		// shows the placeholder's mountain.
		Color Shown (string session, string image)
		{
			var view = (ProxiedView) server.Payload<object[]> (RequestVerb.Post, "/1/session/" + session + "/xml",
				"<imageView image='" + image + "' id='iv1-00-001'><rect key='frame' x='0' y='0' width='40' height='40'/></imageView>").Single ();
			Assert.Null (view.Error);
			using (var bitmap = new Bitmap (new MemoryStream (view.RenderedImage)))
				return bitmap.GetPixel (5, 35);
		}

		[Fact]
		public void PostedImageShowsInALaterLoad ()
		{
			var id = server.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
			var png = new MemoryStream ();
			typeof (StarView).Assembly.GetManifestResourceStream ("__monotouch_content_img_fstar.png").CopyTo (png);
			var images = new[] { new ImageResource { ResourceName = "sky.png", Content = png.ToArray () }, new ImageResource { ResourceName = "junk.png", Content = new byte[] { 1, 2, 3 } } };
			Assert.Equal (204, server.Send (RequestVerb.Post, "/1/session/" + id + "/image", images).Status);
			Assert.Equal (Color.FromArgb (255, 0, 128, 255), Shown (id, "sky.png"));
			var placeholder = Shown (id, "junk.png");
			Assert.NotEqual (Color.FromArgb (255, 0, 128, 255), placeholder);
			Assert.Equal (255, placeholder.A);
		}

		[Fact]
		public void AssemblyGivesItsCustomClasses ()
		{
			var id = server.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
			var asm = typeof (StarView).Assembly;
			var resources = new[] { new AssemblyResource { Name = asm.FullName, Content = File.ReadAllBytes (asm.Location) } };
			var classes = server.Payload<SerializableDictionary<CustomClassInfo>> (RequestVerb.Post, "/1/session/" + id + "/assembly", resources);
			var star = classes ["StarView"];
			Assert.Null (star.StaticCtorException);
			Assert.Equal ("points", star.CustomProperties.Single ().Name);
			Assert.Equal ("number", star.CustomProperties.Single ().Format);
			Assert.Equal ("Star", star.CatalogItem.Name);
			Assert.Equal ("StarView", star.CatalogItem.Snippet.CreateFragmentElements () [0].Attribute ("customClass").Value);
			Assert.Contains ("no stars tonight", classes ["BrokenView"].StaticCtorException.Message);
			Assert.Equal (Color.FromArgb (255, 0, 128, 255), Shown (id, "img/star.png"));
		}

		static void Trip<T> (string text, string expected = null)
		{
			Assert.Equal (expected ?? text, BaseUIKitTypeConverter.ToString<T> (BaseUIKitTypeConverter.FromString<T> (text)));
		}

		[Fact]
		public void ConvertersTurnValuesIntoTextAndBack ()
		{
			Trip<UIColor> ("#800080ff");
			Trip<UIColor> ("#00000000");
			Trip<UIColor> ("#00ff00", "#ff00ff00");
			Trip<bool> ("YES");
			Trip<bool> ("NO");
			Trip<bool> ("maybe", "NO");
			Trip<UIFont> ("Helvetica-Bold 17pt", "<fontDescription name=\"Helvetica-Bold\" pointSize=\"17\" family=\"Helvetica\" />");
			Trip<UIFont> ("HelveticaNeue", "<fontDescription name=\"HelveticaNeue\" pointSize=\"14\" family=\"Helvetica Neue\" type=\"system\" />");
			Trip<SizeF> ("320, 20.5");
			Trip<RectangleF> ("0, 20, 320, 460");
			Trip<NSDate> ("410000000.5");
			Trip<NSLocale> ("fr_FR");
			Trip<UIEdgeInsets> ("MinX=1,MinY=2,MaxX=3,MaxY=4.5");
			Trip<UIViewContentMode> ("scaleAspectFit", "1");
			Trip<UIViewContentMode> ("2");
		}

		[Fact]
		public void SerializerWritesALoadedStoryboardAndOneObject ()
		{
			var id = server.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
			var xml = @"<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='3.0' targetRuntime='iOS.CocoaTouch' useAutolayout='YES'>
	<scenes>
		<scene sceneID='sc1-00-001'>
			<objects>
				<viewController id='vc1-00-001' sceneMemberID='viewController'>
					<view key='view' contentMode='scaleToFill' id='vw1-00-001'>
						<rect key='frame' x='0.0' y='0.0' width='320' height='480'/>
						<subviews>
							<label text='Hello &amp; bye' id='lb1-00-001'>
								<rect key='frame' x='20' y='80' width='42' height='21'/>
							</label>
						</subviews>
						<color key='backgroundColor' white='1' alpha='1' colorSpace='calibratedWhite'/>
					</view>
				</viewController>
			</objects>
		</scene>
	</scenes>
</document>";
			var storyboard = (Storyboard) server.Payload<object[]> (RequestVerb.Post, "/1/session/" + id + "/xml", xml).Single ();
			var writer = new StringWriter ();
			Serializer.Serialize (storyboard, writer);
			var written = XDocument.Parse (writer.ToString ());
			Assert.True (XNode.DeepEquals (storyboard.Element, written.Root), writer.ToString ());
			Assert.Equal ("no", written.Declaration.Standalone);
			var label = storyboard.Scenes.Single ().ViewController.View.Subviews.Single ();
			writer = new StringWriter ();
			Serializer.Serialize (label, writer);
			Assert.True (XNode.DeepEquals (label.Element, XElement.Parse (writer.ToString ())), writer.ToString ());
		}
	}
}
