using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using MonoTouch.Design.Types;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using Xunit;

namespace Server.Tests
{
	// Test data for the xml loads: custom views that travel to the server in this assembly.
	[Register ("PaintView")]
	public class PaintView : UIView
	{
		public PaintView (IntPtr handle) : base (handle)
		{
		}

		[Export ("stripe")]
		public int Stripe { get; set; }

		public override void Draw (RectangleF rect)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			ctx.SetFillColor (UIColor.FromRGB (0, 1, 0).CGColor);
			ctx.FillRect (new RectangleF (0, 0, rect.Width, Stripe));
		}
	}

	[Register ("FaultyView")]
	public class FaultyView : UIView
	{
		public FaultyView (IntPtr handle) : base (handle)
		{
		}

		public override void Draw (RectangleF rect)
		{
			throw new InvalidOperationException ("out of paint");
		}
	}

	/// <summary>
	/// POST /1/session/{id}/xml: documents go to the server and come back as models with frames,
	/// PNG images, errors and constraints.
	/// </summary>
	public class LoadXmlTests : IClassFixture<ServerProcess>
	{
		const string Storyboard = "<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='3.0' targetRuntime='iOS.CocoaTouch' useAutolayout='YES'><scenes>{0}</scenes></document>";
		const string Xib = "<document type='com.apple.InterfaceBuilder3.CocoaTouch.XIB' version='3.0' targetRuntime='iOS.CocoaTouch' useAutolayout='YES'><objects>{0}</objects></document>";
		readonly ServerProcess server;
		readonly string session;

		public LoadXmlTests (ServerProcess server)
		{
			this.server = server;
			session = server.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
		}

		// The documents below write [x y w h] for a frame and #rgb (each 0 or 1) for a background colour.
		static string Expand (string xml)
		{
			xml = Regex.Replace (xml, @"\[(\S+) (\S+) (\S+) (\S+)\]", "<rect key='frame' x='$1' y='$2' width='$3' height='$4'/>");
			return Regex.Replace (xml, "#([01])([01])([01])", "<color key='backgroundColor' red='$1' green='$2' blue='$3' alpha='1' colorSpace='calibratedRGB'/>");
		}

		object[] Load (string xml, string hide = null)
		{
			var parameters = hide == null ? null : new Dictionary<string, string> { { "viewstohide", hide } };
			return server.Payload<object[]> (RequestVerb.Post, "/1/session/" + session + "/xml", Expand (xml), parameters);
		}

		static Bitmap Image (VisualObject model)
		{
			Assert.Null (model.Error);
			return new Bitmap (new MemoryStream (model.RenderedImage));
		}

		static void AssertPixel (Color expected, VisualObject model, float x, float y, bool equal = true)
		{
			using (var image = Image (model)) {
				var actual = image.GetPixel ((int)x, (int)y);
				Assert.True (equal == (expected.ToArgb () == actual.ToArgb ()), actual + " at " + x + "," + y);
			}
		}

		static Size SizeOf (VisualObject model)
		{
			using (var image = Image (model))
				return image.Size;
		}

		const string RootScene = @"<scene sceneID='s1'><objects><viewController id='vc' sceneMemberID='viewController'>
	<layoutGuides><viewControllerLayoutGuide type='top' id='top'/><viewControllerLayoutGuide type='bottom' id='bot'/></layoutGuides>
	<view key='view' id='vw'>[0 0 320 480]#001<subviews>
		<label text='Hello' id='lbl'>[20 80 100 21]#100</label>
		<button buttonType='roundedRect' id='btn'>[20 120 80 30]<state key='normal' title='Go'/><state key='highlighted' title='Going'/></button>
		<imageView id='img'>[20 160 40 40]</imageView>
		<textField borderStyle='roundedRect' placeholder='Name' id='txt'>[20 210 200 30]</textField>
		<switch on='YES' id='swi'>[20 250 51 31]</switch>
		<slider value='0.5' minValue='0' maxValue='1' id='sld'>[20 290 200 34]</slider>
		<segmentedControl selectedSegmentIndex='0' id='seg'>[20 330 200 29]<segments><segment title='One'/><segment title='Two'/></segments></segmentedControl>
	</subviews><constraints>
		<constraint firstItem='lbl' firstAttribute='top' secondItem='top' secondAttribute='bottom' constant='36' id='c1'/>
		<constraint firstItem='bot' firstAttribute='top' secondItem='seg' secondAttribute='bottom' constant='77' id='c2'/>
		<constraint firstItem='lbl' firstAttribute='leading' secondItem='vw' secondAttribute='leading' constant='20' id='c3'/>
	</constraints></view>
	<navigationItem key='navigationItem' title='Root' id='nvi'><barButtonItem key='rightBarButtonItem' systemItem='add' id='add'/></navigationItem>
</viewController></objects></scene>";

		const string NavigationScene = @"<scene sceneID='s2'><objects><navigationController id='nav' sceneMemberID='viewController' {0}>
	<navigationBar key='navigationBar' id='nbr'>[0 0 320 44]</navigationBar>
	<toolbar key='toolbar' id='tlb'>[0 436 320 44]</toolbar>
	<connections><segue destination='vc' kind='relationship' relationship='rootViewController' id='g1'/></connections>
</navigationController></objects></scene>";

		const string OtherScenes = @"<scene sceneID='s3'><objects><tabBarController id='tbc' sceneMemberID='viewController'>
	<tabBar key='tabBar' id='tbr'>[0 431 320 49]</tabBar>
	<connections><segue destination='tv1' kind='relationship' relationship='viewControllers' id='g2'/><segue destination='tv2' kind='relationship' relationship='viewControllers' id='g3'/></connections>
</tabBarController></objects></scene>
<scene sceneID='s4'><objects><tableViewController id='tv1' sceneMemberID='viewController'>
	<tableView key='view' dataMode='prototypes' style='plain' rowHeight='44' id='tb1'>[0 0 320 480]<prototypes>
		<tableViewCell reuseIdentifier='Cell' textLabel='ctl' style='IBUITableViewCellStyleDefault' id='ce1'>[0 22 320 44]
			<tableViewCellContentView key='contentView' id='cc1'>[0 0 320 43]<subviews><label text='Title' id='ctl'>[15 0 290 43]</label></subviews></tableViewCellContentView>
		</tableViewCell></prototypes></tableView>
	<tabBarItem key='tabBarItem' title='Items' id='ti1'/>
</tableViewController></objects></scene>
<scene sceneID='s5'><objects><tableViewController id='tv2' sceneMemberID='viewController'>
	<tableView key='view' dataMode='static' style='grouped' rowHeight='44' id='tb2'>[0 0 320 480]<sections>
		<tableViewSection headerTitle='Head' footerTitle='Foot' id='sec'><cells>
			<tableViewCell id='ce2'>[0 0 320 44]<tableViewCellContentView key='contentView' id='cc2'>[0 0 320 43]#010</tableViewCellContentView></tableViewCell>
			<tableViewCell rowHeight='60' id='ce3'>[0 0 320 60]<tableViewCellContentView key='contentView' id='cc3'>[0 0 320 59]</tableViewCellContentView></tableViewCell>
		</cells></tableViewSection></sections></tableView>
	<tabBarItem key='tabBarItem' systemItem='favorites' id='ti2'/>
</tableViewController></objects></scene>
<scene sceneID='s6'><objects><collectionViewController id='cvc' sceneMemberID='viewController'>
	<collectionView key='view' dataMode='prototypes' id='col'>[0 0 320 480]#110
		<collectionViewFlowLayout key='collectionViewLayout' minimumLineSpacing='10' id='cfl'><size key='itemSize' width='50' height='50'/></collectionViewFlowLayout>
		<cells><collectionViewCell reuseIdentifier='Cell' id='ccl'>[0 0 50 50]<view key='contentView' id='ccc'>[0 0 50 50]</view>#101</collectionViewCell></cells>
	</collectionView>
</collectionViewController></objects></scene>
<scene sceneID='s7'><objects><pageViewController transitionStyle='scroll' navigationOrientation='horizontal' spineLocation='none' id='pvc' sceneMemberID='viewController'/></objects></scene>";

		[Fact]
		public void StoryboardScenesComeBackRenderedWithFramesDefaultsAndConstraints ()
		{
			var storyboard = (Storyboard) Load (string.Format (Storyboard, RootScene + string.Format (NavigationScene, "") + OtherScenes)).Single ();
			var controllers = storyboard.Scenes.Select (s => s.ViewController).ToArray ();
			Assert.Equal (new[] { "vc", "nav", "tbc", "tv1", "tv2", "cvc", "pvc" }, controllers.Select (c => c.Id));
			foreach (var c in controllers) {
				Assert.Equal (new Size (320, 480), SizeOf (c));
				Assert.NotEmpty (c.DefaultPropertyValues);
			}
			var root = controllers [0];
			var views = root.View.Subviews;
			Assert.Equal (new[] { "lbl", "btn", "img", "txt", "swi", "sld", "seg" }, views.Select (v => v.Id));
			Assert.All (views, v => Assert.Equal (v.Frame.Size, SizeOf (v)));
			Assert.All (views, v => Assert.Equal ("YES", v.DefaultPropertyValues ["autoresizesSubviews"]));
			Assert.Equal (new RectangleF (20, 80, 100, 21), views [0].Frame);
			AssertPixel (Color.Red, root, 110, 90);
			AssertPixel (Color.Blue, root, 300, 240);
			// The root is shown under the navigation controller's bar, above its toolbar.
			Assert.Equal (new RectangleF (0, 0, 320, 44), root.TopBarFrame);
			AssertPixel (Color.Blue, root, 10, 20, false);
			Assert.Equal (new[] { "c1", "c2", "c3" }, root.View.Constraints.Select (c => c.Id));
			Assert.Equal (new[] { 44f, 44f }, root.LayoutGuides.Select (g => g.Length));
			// The tab segues give the tab bar its items, the first one selected.
			AssertPixel (Color.FromArgb (0, 122, 255), controllers [2], 80, 450);
			var cells = controllers [4].View.Subviews.Single ().Subviews;
			Assert.Equal (new[] { 44f, 60f }, cells.Select (c => c.Frame.Height));
			AssertPixel (Color.Lime, controllers [4], 160, cells [0].Frame.Y + 10);
			AssertPixel (Color.Magenta, controllers [5], 25, 25);
			AssertPixel (Color.Yellow, controllers [5], 200, 200);
		}

		[Fact]
		public void SeguesFromACellAButtonOrABarButtonItemLeaveFromTheirController ()
		{
			var storyboard = (Storyboard) Load (@"<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='3.0' targetRuntime='iOS.CocoaTouch' useAutolayout='YES'><scenes>
<scene sceneID='p1'><objects><navigationController id='N01' sceneMemberID='viewController'><navigationBar key='navigationBar' id='pnb'>[0 0 320 44]</navigationBar>
	<connections><segue destination='T01' kind='relationship' relationship='rootViewController' id='pg1'/></connections></navigationController></objects></scene>
<scene sceneID='p2'><objects><tableViewController id='T01' sceneMemberID='viewController'>
	<tableView key='view' dataMode='prototypes' style='plain' rowHeight='44' id='ptv'>[0 0 320 568]<prototypes><tableViewCell reuseIdentifier='Item' id='pce'>[0 22 320 44]
		<tableViewCellContentView key='contentView' id='pcc'>[0 0 320 43]</tableViewCellContentView>
		<connections><segue destination='D01' kind='push' id='pg2'/></connections></tableViewCell></prototypes></tableView>
	<navigationItem key='navigationItem' title='Fruit' prompt='Pick one' id='pn1'/></tableViewController></objects></scene>
<scene sceneID='p3'><objects><viewController id='D01' sceneMemberID='viewController'><view key='view' id='pv1'>[0 0 320 568]#001<subviews>
		<button buttonType='roundedRect' id='pbt'>[20 300 80 30]<state key='normal' title='More'/><connections><segue destination='D02' kind='push' id='pg3'/></connections></button></subviews></view>
	<navigationItem key='navigationItem' title='Detail' id='pn2'><barButtonItem key='rightBarButtonItem' title='Buy' id='pbb'><connections><segue destination='D03' kind='push' id='pg4'/></connections></barButtonItem></navigationItem>
</viewController></objects></scene>
<scene sceneID='p4'><objects><viewController id='D02' sceneMemberID='viewController'><view key='view' id='pv2'>[0 0 320 568]#001</view><navigationItem key='navigationItem' title='More' id='pn3'/></viewController></objects></scene>
<scene sceneID='p5'><objects><viewController id='D03' sceneMemberID='viewController'><view key='view' id='pv3'>[0 0 320 568]#001</view><navigationItem key='navigationItem' title='Paid' id='pn4'/></viewController></objects></scene>
</scenes><simulatedMetricsContainer key='defaultSimulatedMetrics'><simulatedStatusBarMetrics key='statusBar'/><simulatedOrientationMetrics key='orientation'/>
	<simulatedScreenMetrics key='destination' type='retina4'/></simulatedMetricsContainer></document>").Single ();
			var controllers = storyboard.Scenes.Select (s => s.ViewController).ToArray ();
			foreach (var pushed in controllers.Skip (2)) {
				Assert.Equal (new RectangleF (0, 20, 320, 44), pushed.TopBarFrame);
				Assert.Equal (pushed.TopBarFrame, pushed.NavigationItem.Frame);
				AssertPixel (Color.Blue, pushed, 10, 40, false);
				AssertPixel (Color.Blue, pushed, 10, 200);
			}
		}

		[Fact]
		public void APadServerRendersAPadStoryboardAtThePadsSize ()
		{
			using (var pad = new ServerProcess (false, "iPad4,1")) {
				var id = pad.Payload<DesignSession> (RequestVerb.Put, "/1/session").Id;
				var storyboard = (Storyboard) pad.Payload<object[]> (RequestVerb.Post, "/1/session/" + id + "/xml", Expand (@"<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='3.0' targetRuntime='iOS.CocoaTouch.iPad' useAutolayout='YES'><scenes>
<scene sceneID='a1'><objects><viewController id='A01' sceneMemberID='viewController'><view key='view' id='av1'>[0 0 768 1024]#001</view></viewController></objects></scene>
<scene sceneID='a2'><objects><viewController id='A02' sceneMemberID='viewController'><view key='view' id='av2'>[0 0 1024 768]#001</view>
	<simulatedOrientationMetrics key='simulatedOrientationMetrics' orientation='landscapeRight'/></viewController></objects></scene>
</scenes><simulatedMetricsContainer key='defaultSimulatedMetrics'><simulatedStatusBarMetrics key='statusBar'/><simulatedOrientationMetrics key='orientation'/>
	<simulatedScreenMetrics key='destination'/></simulatedMetricsContainer></document>")).Single ();
				var controllers = storyboard.Scenes.Select (s => s.ViewController).ToArray ();
				Assert.Equal (new Size (768, 1024), SizeOf (controllers [0]));
				Assert.Equal (new RectangleF (0, 0, 768, 20), controllers [0].StatusBarFrame);
				AssertPixel (Color.Blue, controllers [0], 760, 1000);
				Assert.Equal (new Size (1024, 768), SizeOf (controllers [1]));
				Assert.Equal (new RectangleF (0, 0, 1024, 768), controllers [1].View.Frame);
			}
		}

		[Fact]
		public void XibObjectsOfEveryKindComeBackRendered ()
		{
			var xib = (Xib) Load (string.Format (Xib, @"<placeholder placeholderIdentifier='IBFilesOwner' id='-1'/>
<view id='x1'>[0 0 200 100]#100<subviews><label text='Hi' id='x2'>[10 10 50 20]</label></subviews></view>
<button buttonType='roundedRect' id='x3'>[0 0 80 30]#010<fontDescription key='fontDescription' name='Helvetica-Bold' family='Helvetica' pointSize='15'/><state key='normal' title='OK' image='none.png'/><state key='selected' title='On'/></button>
<viewController id='x4'><view key='view' id='x5'>[0 20 320 460]#001</view><toolbarItems><barButtonItem title='T' id='x6'/></toolbarItems><simulatedToolbarMetrics key='simulatedBottomBarMetrics'/></viewController>
<activityIndicatorView animating='YES' style='gray' id='e1'>[0 0 20 20]</activityIndicatorView>
<adBannerView id='e2'>[0 0 320 50]</adBannerView>
<datePicker datePickerMode='dateAndTime' id='e3'>[0 0 320 162]<date key='date' timeIntervalSinceReferenceDate='408000000'/><locale key='locale' localeIdentifier='en_US'/><timeZone key='timeZone' name='Europe/Paris'><mutableData key='data'>VFppZgAA</mutableData></timeZone></datePicker>
<glkView drawableStencilFormat='none' drawableMultisample='4X' id='e4'>[0 0 50 50]</glkView>
<mapView id='e5'>[0 0 100 100]</mapView>
<pageControl numberOfPages='3' id='e6'>[0 0 39 37]</pageControl>
<pickerView id='e7'>[0 0 320 162]</pickerView>
<progressView progress='0.5' id='e8'>[0 0 150 2]</progressView>
<scrollView id='e9'>[0 0 100 100]<subviews><label text='in' id='e10'>[0 0 20 20]</label></subviews></scrollView>
<searchBar placeholder='find' showsScopeBar='YES' id='e11'>[0 0 320 88]<scopeButtonTitles><string>One</string><string>Two</string></scopeButtonTitles></searchBar>
<stepper id='e12'>[0 0 94 29]</stepper>
<textView text='Some text' id='e13'>[0 0 240 128]<fontDescription key='fontDescription' type='system' pointSize='14'/></textView>
<toolbar id='e14'>[0 0 320 44]<items><barButtonItem title='Item' id='e15'/><barButtonItem systemItem='flexibleSpace' id='e16'/><barButtonItem width='42' systemItem='fixedSpace' id='e17'/><barButtonItem systemItem='done' id='e18'/></items></toolbar>
<tabBar id='e19'>[0 0 320 49]<items><tabBarItem systemItem='favorites' id='e20'/><tabBarItem title='Item' id='e21'/></items></tabBar>
<navigationBar id='e22'>[0 0 320 44]<items><navigationItem title='Title' id='e23'><barButtonItem key='leftBarButtonItem' title='Left' id='e24'/></navigationItem></items></navigationBar>
<webView id='e25'>[0 0 100 100]</webView>
<control id='e26'>[0 0 50 50]</control>
<containerView id='e27'>[0 0 200 100]</containerView>
<label text='Label' textAlignment='center' id='e28'>[0 0 42 21]<fontDescription key='fontDescription' type='boldSystem' pointSize='17'/><color key='textColor' cocoaTouchSystemColor='darkTextColor'/><nil key='highlightedColor'/></label>
<label id='e46'>[0 0 100 21]<attributedString key='attributedText'><fragment content='Rich'><attributes><font key='NSFont' size='17' name='Helvetica'/><paragraphStyle key='NSParagraphStyle' alignment='natural'/></attributes></fragment></attributedString></label>
<textField borderStyle='roundedRect' id='e29'>[0 0 97 30]<fontDescription key='fontDescription' type='system' pointSize='14'/></textField>
<imageView image='none.png' id='e30'>[0 0 40 40]</imageView>
<collectionReusableView id='e31'>[0 0 320 50]</collectionReusableView>
<window id='e32'>[0 0 320 480]</window>
<collectionView dataMode='prototypes' id='e33'>[0 0 320 200]<collectionViewFlowLayout key='collectionViewLayout' id='e34'><size key='itemSize' width='50' height='50'/><size key='headerReferenceSize' width='50' height='50'/></collectionViewFlowLayout><cells/><collectionReusableView key='sectionHeaderView' id='e35'>[0 0 320 50]</collectionReusableView></collectionView>
<tapGestureRecognizer id='e36'/><panGestureRecognizer id='e37'/><swipeGestureRecognizer id='e38'/><pinchGestureRecognizer id='e39'/><rotationGestureRecognizer id='e40'/><longPressGestureRecognizer id='e41'/><customObject id='e42'/>
<glkViewController id='e43'><glkView key='view' id='e44'>[0 0 320 480]</glkView></glkViewController>
<splitViewController id='e45'/>")).Single ();
			Assert.Equal (37, xib.Objects.Count ());
			foreach (var o in xib.Objects) {
				Assert.Null (o.Error);
				var model = (VisualObject) o;
				if (o is ProxiedViewController)
					Assert.Equal (new Size (320, 480), SizeOf (model));
				else if (o is ProxiedView)
					Assert.Equal (model.Frame.Size, SizeOf (model));
				else
					Assert.Null (model.RenderedImage);
			}
			var objects = xib.Objects.Cast<VisualObject> ().ToArray ();
			AssertPixel (Color.Red, objects [0], 150, 50);
			AssertPixel (Color.Lime, objects [1], 2, 2);
			AssertPixel (Color.Blue, objects [2], 10, 10);
			AssertPixel (Color.Blue, objects [2], 10, 470, false);
		}

		[Fact]
		public void BatchGivesOneResultEachHidesViewsAndReplacesScenes ()
		{
			var storyboard = (Storyboard) Load (string.Format (Storyboard, RootScene + string.Format (NavigationScene, ""))).Single ();
			AssertPixel (Color.Blue, storyboard.Scenes.First ().ViewController, 10, 20, false);
			var results = Load ("<batch>" + string.Format (NavigationScene, "navigationBarHidden='YES' toolbarHidden='YES'") + RootScene
				+ "<view id='v1'>[0 0 100 100]#100<subviews><view id='v2'>[0 0 50 50]#010</view></subviews></view>"
				+ string.Format (Xib, "<label text='x' id='l1'>[0 0 40 20]</label>") + "</batch>", "v2");
			Assert.Equal (4, results.Length);
			// Each reloaded scene took its twin's place, so the root now follows a controller without bars.
			var scenes = ((Storyboard) ((Scene) results [0]).Storyboard).Scenes;
			Assert.Equal (new[] { results [1], results [0] }, scenes);
			var root = ((Scene) results [1]).ViewController;
			Assert.Equal (RectangleF.Empty, root.TopBarFrame);
			AssertPixel (Color.Blue, root, 10, 20);
			AssertPixel (Color.Red, (VisualObject) results [2], 10, 10);
			Assert.Equal (new Size (40, 20), SizeOf (((Xib) results [3]).Objects.Cast<VisualObject> ().Single ()));
		}

		[Fact]
		public void CustomClassesRenderAndFailuresAreReported ()
		{
			var asm = typeof (PaintView).Assembly;
			server.Payload<SerializableDictionary<CustomClassInfo>> (RequestVerb.Post, "/1/session/" + session + "/assembly", new[] { new AssemblyResource { Name = asm.FullName, Content = File.ReadAllBytes (asm.Location) } });
			// A value element of a custom property in the second scene leaves the first one's view in place.
			var scenes = ((Storyboard) Load (string.Format (Storyboard, @"<scene sceneID='k1'><objects><viewController id='vk1' sceneMemberID='viewController'><view key='view' id='c0'>[0 0 320 480]#001</view></viewController></objects></scene>
<scene sceneID='k2'><objects><viewController id='vk2' sceneMemberID='viewController'><view key='view' id='c1'>[0 0 320 480]#001<subviews>
	<view customClass='PaintView' id='c2'>[0 0 100 50]<userDefinedRuntimeAttributes><userDefinedRuntimeAttribute type='number' keyPath='stripe'><integer key='value' value='20'/></userDefinedRuntimeAttribute></userDefinedRuntimeAttributes></view>
	<view customClass='FaultyView' id='c3'>[0 50 100 50]</view>
	<view id='c4'>[0 100 10 10]<frobnicator key='backgroundColor'/></view></subviews></view></viewController></objects></scene>")).Single ()).Scenes.Select (s => s.ViewController).ToArray ();
			AssertPixel (Color.Blue, scenes [0], 50, 30);
			var views = scenes [1].View.Subviews;
			AssertPixel (Color.Lime, scenes [1], 50, 10);
			AssertPixel (Color.Blue, scenes [1], 50, 30);
			// The faulty view is reported and drawn as a placeholder.
			Assert.Equal ("out of paint", views [1].Error.Message);
			AssertPixel (Color.Blue, scenes [1], 50, 75, false);
			Assert.Equal ("Could not parse element 'frobnicator'", views [2].Error.Message);
			var unknown = server.Send (RequestVerb.Post, "/1/session/" + session + "/xml", "<frobnicator/>");
			Assert.Equal (500, unknown.Status);
			Assert.Equal ("Could not parse element 'frobnicator'", unknown.Exception.Message);
			Assert.NotNull (((ProxiedView) Load ("<view id='ok'>[0 0 5 5]</view>").Single ()).RenderedImage);
		}

		[Fact]
		public void SimulatedMetricsShapeTheWindowAndFrames ()
		{
			var controllers = Load (@"<batch>
<viewController id='m1'><view key='view' id='w1'>[0 0 320 568]#001</view><simulatedStatusBarMetrics key='simulatedStatusBarMetrics'/>
	<simulatedNavigationBarMetrics key='simulatedTopBarMetrics' prompted='NO'/><simulatedTabBarMetrics key='simulatedBottomBarMetrics'/>
	<simulatedScreenMetrics key='simulatedDestinationMetrics' type='retina4'/></viewController>
<viewController id='m2'><view key='view' id='w2'>[0 0 320 568]#001</view><simulatedToolbarMetrics key='simulatedBottomBarMetrics'/>
	<simulatedOrientationMetrics key='simulatedOrientationMetrics' orientation='landscapeRight'/><simulatedScreenMetrics key='simulatedDestinationMetrics' type='retina4'/></viewController>
<viewController id='m3'><view key='view' id='w3'>[0 0 200 300]#001</view><simulatedStatusBarMetrics key='simulatedStatusBarMetrics'/>
	<freeformSimulatedSizeMetrics key='simulatedDestinationMetrics'/></viewController>
</batch>").Cast<ProxiedViewController> ().ToArray ();
			var bars = controllers [0];
			Assert.Equal (new Size (320, 568), SizeOf (bars));
			Assert.Equal (new RectangleF (0, 0, 320, 568), bars.View.Frame);
			Assert.Equal (new RectangleF (0, 0, 320, 20), bars.StatusBarFrame);
			Assert.Equal (new RectangleF (0, 20, 320, 44), bars.TopBarFrame);
			Assert.Equal (49, bars.BottomBarFrame.Height);
			AssertPixel (Color.Blue, bars, 10, 40, false);
			AssertPixel (Color.Blue, bars, 10, 300);
			AssertPixel (Color.Blue, bars, 10, 560, false);
			var landscape = controllers [1];
			Assert.Equal (new Size (568, 320), SizeOf (landscape));
			Assert.Equal (new RectangleF (0, 0, 568, 320), landscape.View.Frame);
			AssertPixel (Color.Blue, landscape, 560, 10);
			AssertPixel (Color.Blue, landscape, 560, 300, false);
			Assert.Equal (new Size (200, 300), SizeOf (controllers [2]));
			Assert.Equal (new RectangleF (0, 0, 200, 300), controllers [2].View.Frame);
		}
	}
}
