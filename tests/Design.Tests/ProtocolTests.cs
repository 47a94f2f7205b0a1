using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Types;
using Xunit;

namespace Design.Tests
{
	public class ProtocolTests
	{
		class CountingIdProvider : IIdProvider
		{
			int next;

			public string CreateId ()
			{
				next++;
				return string.Format ("n{0:00}-00-{0:000}", next);
			}

			public System.Drawing.SizeF GetDefaultSize (string name)
			{
				return System.Drawing.SizeF.Empty;
			}
		}

		[Fact]
		public void CatalogFindsNearestItemAndCreatesModelsWithNewIds ()
		{
			Assert.Equal ("UIView", Catalog.MainCatalog.GetItemForClass ("UIWebView").Class);
			Assert.Equal ("UITableViewController", Catalog.MainCatalog.GetItemForClass ("UITableViewController").Class);
			Assert.Null (Catalog.MainCatalog.GetItemForClass ("MyView"));
			Assert.Null (Catalog.UtilityCatalog.GetItemForClass ("UIView"));

			var provider = new CountingIdProvider ();
			var section = Catalog.UtilityCatalog.CreateInstanceForClass ("UITableViewSection", provider).First ();
			Assert.IsType<ProxiedTableViewSection> (section);
			Assert.Equal ("n01-00-001", section.Id);
			Assert.Same (provider, section.IdProvider);
			var again = Catalog.UtilityCatalog.CreateInstanceForClass ("UITableViewSection", provider).First ();
			Assert.Equal ("n02-00-002", again.Id);

			var scene = Catalog.MainCatalog.CreateInstanceForClass ("UIViewController", provider).First ();
			var ids = scene.Element.DescendantsAndSelf ().Attributes ().Where (a => a.Name == "id" || a.Name == "sceneID").Select (a => a.Value);
			Assert.All (ids, id => Assert.StartsWith ("n", id));
		}

		[Fact]
		public void CatalogLeavesOutItemsNewerThanTheSelectedVersion ()
		{
			try {
				Catalog.SelectVersion (new Version (5, 1));
				Assert.Equal ("NSObject", Catalog.MainCatalog.GetItemForClass ("UICollectionViewFlowLayout").Class);
				Catalog.SelectVersion (new Version (7, 0));
				Assert.Equal ("UICollectionViewLayout", Catalog.MainCatalog.GetItemForClass ("UICollectionViewFlowLayout").Class);
			} finally {
				Catalog.SelectVersion (null);
			}
		}

		[Fact]
		public void StringConversions ()
		{
			Assert.Equal (20.5f, "20.5".ToDesignerFloat ());
			Assert.Equal (0f, ((string) null).ToDesignerFloat ());
			Assert.Throws<FormatException> (() => "wide".ToDesignerFloat ());
			float f;
			Assert.False ("wide".ToDesignerFloatIfPossible (out f));
			Assert.Equal (new [] { "320", "20.5", "0.33333334" }, new [] { 320f, 20.5f, 1 / 3f }.Select (v => v.ToDesignerString ()));
			Assert.Equal ("0.1", 0.1.ToDesignerString ());
			Assert.Equal (LayoutRelation.GreaterThanOrEqual, "greaterThanOrEqual".ToDesignerEnum<LayoutRelation> ());
			Assert.Equal ("My Custom View", "MyCustomView".ToHumanString ());
			Assert.Equal ("My UI View", "MyUIView".ToHumanString ());
		}

		class TrickleStream : MemoryStream
		{
			public TrickleStream (byte[] data) : base (data)
			{
			}

			public override int Read (byte[] buffer, int offset, int count)
			{
				return base.Read (buffer, offset, Math.Min (count, 1));
			}
		}

		[Fact]
		public void RobustifiedStreamReadsFullCountAcrossShortReads ()
		{
			var stream = new RobustifiedStream (new TrickleStream (Enumerable.Range (0, 10).Select (i => (byte) i).ToArray ()));
			var buffer = new byte [8];
			Assert.Equal (8, stream.Read (buffer, 0, 8));
			Assert.Equal (7, buffer [7]);
			Assert.Equal (2, stream.Read (buffer, 0, 8));
		}

		[Fact]
		public void FileFormatFollowsDocumentTypeAndConvertsThroughTool ()
		{
			Assert.IsType<StoryboardFormat> (FileFormat.GetFormat (XElement.Parse ("<document type=\"com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB\"/>")));
			Assert.IsType<XibFormat> (FileFormat.GetFormat (XElement.Parse ("<document type=\"com.apple.InterfaceBuilder3.CocoaTouch.XIB\"/>")));

			var tool = Path.GetTempFileName ();
			try {
				// Stands in for the document tool: "--upgrade IN --write OUT".
				File.WriteAllText (tool, "#!/bin/sh\ncase \"$2\" in *.xib) sed s/old/new/ \"$2\" > \"$4\";; *) exit 1;; esac\n");
				Process.Start ("chmod", "+x " + tool).WaitForExit ();
				Assert.Equal ("<document version=\"new\"/>", new XibFormat ().TryConvert (tool, "<document version=\"old\"/>"));
				Assert.Null (new StoryboardFormat ().TryConvert (tool, "<document/>"));
			} finally {
				File.Delete (tool);
			}
		}

		[Fact]
		public void CustomClassInfoTravelsWithoutUserTypes ()
		{
			var info = new CustomClassInfo { Type = typeof (ProtocolTests), ObjCTypeName = "MyView", StaticCtorException = new InvalidOperationException ("static failed") };
			var stream = new MemoryStream ();
			new BinaryFormatter ().Serialize (stream, info);
			stream.Position = 0;
			var copy = (CustomClassInfo) new BinaryFormatter ().Deserialize (stream);
			Assert.Null (copy.Type);
			Assert.IsType<ProxiedException> (copy.StaticCtorException);
			Assert.Equal ("static failed", copy.StaticCtorException.Message);
			Assert.IsType<InvalidOperationException> (info.StaticCtorException);
		}

		[Fact]
		public void XcodeStyleXmlWriterIndentsAndClosesEmptyElements ()
		{
			var doc = new XDocument (new XDeclaration ("1.0", "UTF-8", "no"), XElement.Parse ("<document><scenes><label text=\"a &amp; &quot;b&quot;\"><string key=\"text\">Hi</string></label><rect/></scenes></document>"));
			var writer = new StringWriter ();
			var xml = new XcodeStyleXmlWriter (writer);
			doc.Save (xml);
			xml.Close ();
			Assert.Equal ("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>\n<document>\n    <scenes>\n        <label text=\"a &amp; &quot;b&quot;\">\n"
				+ "            <string key=\"text\">Hi</string>\n        </label>\n        <rect/>\n    </scenes>\n</document>\n", writer.ToString ());
		}
	}
}
