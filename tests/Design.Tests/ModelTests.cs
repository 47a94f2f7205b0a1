using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Layout;
using Xunit;

namespace Design.Tests
{
	public class ModelTests
	{
		const string StoryboardXml = @"<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' useAutolayout='YES'>
	<scenes>
		<scene sceneID='sc1-00-001'>
			<objects>
				<navigationController id='nc1-00-001' sceneMemberID='viewController'>
					<navigationBar key='navigationBar' id='nb1-00-001'/>
					<connections>
						<segue destination='vc1-00-001' kind='relationship' relationship='rootViewController' id='sg1-00-001'/>
					</connections>
				</navigationController>
			</objects>
		</scene>
		<scene sceneID='sc2-00-001'>
			<objects>
				<viewController id='vc1-00-001' sceneMemberID='viewController'>
					<layoutGuides>
						<viewControllerLayoutGuide type='top' id='lg1-00-001'/>
					</layoutGuides>
					<view key='view' id='vw1-00-001'>
						<subviews>
							<label text='Hello' id='lb1-00-001'>
								<rect key='frame' x='20' y='80' width='42' height='21'/>
							</label>
							<tableView dataMode='static' id='tv1-00-001'>
								<sections>
									<tableViewSection headerTitle='First' id='ts1-00-001'>
										<cells>
											<tableViewCell rowHeight='50' id='tc1-00-001'>
												<tableViewCellContentView key='contentView' id='cv1-00-001'/>
											</tableViewCell>
										</cells>
									</tableViewSection>
									<tableViewSection id='ts2-00-001'>
										<cells>
											<tableViewCell id='tc2-00-001'/>
										</cells>
									</tableViewSection>
								</sections>
							</tableView>
							<toolbar id='tb1-00-001'>
								<items/>
							</toolbar>
							<navigationBar id='nb2-00-001'>
								<rect key='frame' x='0' y='340' width='320' height='44'/>
								<items>
									<navigationItem title='Old' id='ni2-00-001'/>
								</items>
							</navigationBar>
							<containerView id='cn1-00-001'/>
						</subviews>
						<constraints>
							<constraint firstItem='lb1-00-001' firstAttribute='top' secondItem='lg1-00-001' secondAttribute='bottom' constant='20' id='co1-00-001'/>
						</constraints>
					</view>
					<navigationItem key='navigationItem' title='Root' id='ni1-00-001'/>
					<simulatedStatusBarMetrics key='simulatedStatusBarMetrics' statusBarStyle='lightContent'/>
					<connections>
						<outlet property='label' destination='lb1-00-001' id='ou1-00-001'/>
						<segue destination='vc2-00-001' kind='push' id='sg2-00-001'/>
					</connections>
				</viewController>
			</objects>
		</scene>
		<scene sceneID='sc3-00-001'>
			<objects>
				<tableViewController id='vc2-00-001' sceneMemberID='viewController'>
					<tableView key='view' dataMode='prototypes' id='tv2-00-001'>
						<prototypes>
							<tableViewCell reuseIdentifier='Cell' id='tc2-00-001'>
								<tableViewCellContentView key='contentView' id='cv2-00-001'/>
							</tableViewCell>
						</prototypes>
					</tableView>
				</tableViewController>
			</objects>
		</scene>
	</scenes>
	<simulatedMetricsContainer key='defaultSimulatedMetrics'>
		<simulatedScreenMetrics key='destination' type='retina4'/>
	</simulatedMetricsContainer>
</document>";

		const string XibXml = @"<document type='com.apple.InterfaceBuilder3.CocoaTouch.XIB'>
	<objects>
		<placeholder placeholderIdentifier='IBFilesOwner' id='-1'/>
		<view id='1'>
			<subviews>
				<button id='2'/>
			</subviews>
			<simulatedStatusBarMetrics key='simulatedStatusBarMetrics'/>
		</view>
	</objects>
</document>";

		internal static ModelObject Load (string xml, Parser parser = null)
		{
			var context = new ParseContext (null, null, XElement.Parse (xml), null, null);
			(parser ?? Parser.Instance).Parse (context);
			return context.ModelObject;
		}

		static Storyboard LoadStoryboard ()
		{
			var storyboard = (Storyboard)Load (StoryboardXml);
			storyboard.Match (storyboard.Element, storyboard);
			return storyboard;
		}

		[Fact]
		public void ParsesStoryboardAndXib ()
		{
			var storyboard = (Storyboard)Load (StoryboardXml);
			var scenes = storyboard.Scenes.ToArray ();
			Assert.True (storyboard.UseAutolayout);
			Assert.Equal (3, scenes.Length);
			var navigation = (ProxiedNavigationController)scenes [0].ViewController;
			Assert.True (navigation.NavigationBar.IsOwnedByController);

			var vc = scenes [1].ViewController;
			Assert.Same (scenes [1], vc.Parent);
			Assert.Equal (new[] { typeof (ProxiedView), typeof (ProxiedTableView), typeof (ProxiedToolbar), typeof (ProxiedNavigationBar), typeof (ProxiedContainerView) },
				vc.View.Subviews.Select (v => v.GetType ()));
			Assert.Equal (new RectangleF (20, 80, 42, 21), vc.View.Subviews [0].Frame);
			var constraint = vc.View.Constraints.Single ();
			Assert.Equal (LayoutAttribute.Top, constraint.FirstAttribute);
			Assert.Equal ("lg1-00-001", constraint.SecondItem);
			Assert.Equal (20, constraint.Constant);
			Assert.Same (vc, vc.LayoutGuides.Single ().Parent);
			Assert.Equal ("lb1-00-001", vc.Outlets.Single ().Destination);

			var section = (ProxiedTableViewSection)vc.View.Subviews [1].Subviews [0];
			Assert.Equal ("First", section.HeaderTitle);
			var cell = (ProxiedTableViewCell)section.Subviews.Single ();
			Assert.Equal (50, cell.RowHeight);
			Assert.IsType<ProxiedViewWithChildren> (cell.Subviews.Single ());
			var prototypes = (ProxiedTableView)scenes [2].ViewController.View;
			Assert.True (prototypes.IsPrototype);
			Assert.Equal (-1, ((ProxiedTableViewCell)prototypes.Subviews.Single ()).RowHeight);

			var metrics = storyboard.CalculateMetrics (vc);
			Assert.True (metrics.TopBarSet && metrics.TopBar != null);
			Assert.Equal ("retina4", ((SimulatedScreenMetrics)metrics.Destination).Type);
			Assert.Equal ("lightContent", vc.ReparseSimulatedMetrics ().StatusBar.StatusBarStyle);

			var xib = (Xib)Load (XibXml);
			var view = (ProxiedView)xib.Objects.Single ();
			Assert.Same (xib, view.Parent);
			Assert.IsType<ProxiedButton> (view.Subviews.Single ());
			Assert.NotNull (view.SimulatedStatusBarMetrics);
		}

		[Fact]
		public void MetricsAreInferredAlongSegues ()
		{
			var storyboard = (Storyboard)Load (StoryboardXml);
			var scenes = storyboard.Scenes.ToArray ();
			var pushed = storyboard.CalculateMetrics (scenes [2].ViewController);
			Assert.Same (scenes [1].ViewController.NavigationItem, pushed.TopBar.ParentNavigationItem);
			Assert.Equal ("lightContent", pushed.StatusBar.StatusBarStyle);
			Assert.False (storyboard.CalculateMetrics (scenes [0].ViewController).TopBarSet);
		}

		[Fact]
		public void EditsTheModel ()
		{
			var view = LoadStoryboard ().Scenes.ElementAt (1).ViewController.View;
			var table = (ProxiedTableView)view.Subviews [1];
			var toolbar = view.Subviews [2];
			var bar = view.Subviews [3];
			var container = view.Subviews [4];

			var button = Load ("<button id='bt9-00-001'/>");
			Assert.True (toolbar.CanAddChild (button));
			toolbar.AddChild (button);
			var item = (ProxiedBarButtonItem)toolbar.Subviews.Single ();
			Assert.Same (item, button.Parent);
			Assert.Same (item.Element, button.Element.Parent);
			Assert.Equal ("customView", button.Element.Attribute ("key").Value);
			Assert.NotEqual ("TfA-rG-Cmq", item.Id);

			bar.AddChild (Load ("<navigationItem title='New' prompt='Hi' id='ni9-00-001'/>"));
			Assert.Equal ("New", bar.Subviews.Single ().Element.Attribute ("title").Value);
			Assert.Equal (74, bar.Frame.Height);
			Assert.Equal ("74", bar.Element.GetRect ("frame").Value.Height.ToDesignerString ());

			var cell = Load ("<tableViewCell id='tc9-00-001'/>");
			table.AddChild (cell);
			Assert.Same (table.Subviews [1], cell.Parent);
			Assert.Equal (2, table.Subviews [1].Subviews.Length);
			var atTop = Load ("<tableViewCell id='tc9-00-003'/>");
			table.AddChild (atTop, 0);
			Assert.Same (atTop, table.Subviews [1].Subviews.Last ());
			var empty = (ProxiedTableView)Load ("<tableView dataMode='static' id='tv9-00-001'/>");
			empty.Match (empty.Element, (IIdProvider)view.Storyboard);
			empty.AddChild (Load ("<tableViewCell id='tc9-00-002'/>"));
			var section = (ProxiedTableViewSection)empty.Subviews.Single ();
			Assert.Single (section.Subviews);
			Assert.Same (empty.Element.Element ("sections"), section.Element.Parent);

			Assert.False (container.CanAddChild (button));
			Assert.Throws<NotSupportedException> (() => container.AddChild (Load ("<label id='lb9-00-001'/>")));
		}

		[Fact]
		public void TableAndCollectionPlaceSupportViews ()
		{
			var table = (ProxiedTableView)Load ("<tableView rowHeight='44' id='tv8-00-001'><rect key='frame' x='0' y='0' width='300' height='400'/></tableView>");
			var footer = Load ("<view key='tableFooterView' id='vw8-00-001'><rect key='frame' x='0' y='0' width='10' height='10'/></view>");
			var header = Load ("<view id='vw8-00-002'/>");
			table.AddChild (footer);
			table.AddChild (header);
			Assert.Same (footer, table.TableFooterView);
			Assert.Same (header, table.TableHeaderView);
			Assert.Equal (new RectangleF (0, 0, 300, 44), ((ProxiedView)footer).Frame);
			table.AddChild (Load ("<view key='tableFooterView' id='vw8-00-003'/>"));
			Assert.Null (footer.Element.Parent);
			Assert.Empty (table.Subviews);

			var collection = (ProxiedCollectionView)Load ("<collectionView id='cv8-00-001'/>");
			var cell = Load ("<collectionViewCell id='cc8-00-001'><view key='contentView' id='cc8-00-002'/></collectionViewCell>");
			collection.AddChild (cell);
			collection.AddChild (Load ("<collectionReusableView key='sectionHeaderView' id='cr8-00-001'/>"));
			collection.AddChild (Load ("<collectionViewFlowLayout key='collectionViewLayout' id='cl8-00-001'/>"));
			collection.AddChild (Load ("<collectionReusableView key='sectionFooterView' id='cr8-00-002'/>"));
			Assert.Equal (new[] { "collectionViewLayout", null, "sectionFooterView", "sectionHeaderView" }, collection.Element.Elements ().Select (e => (string)e.Attribute ("key")));
			Assert.Same (cell, collection.Subviews.Single ());
		}

		[Fact]
		public void ModelTravelsThenMatchesAndGetsNewIds ()
		{
			var storyboard = (Storyboard)Load (StoryboardXml);
			Storyboard copy;
			using (var stream = new MemoryStream ()) {
				var formatter = new BinaryFormatter ();
				formatter.Serialize (stream, storyboard);
				stream.Position = 0;
				copy = (Storyboard)formatter.Deserialize (stream);
			}
			var view = copy.Scenes.ElementAt (1).ViewController.View;
			Assert.Equal ("Hello", view.Subviews [0].Element.Attribute ("text").Value);
			Assert.Null (view.Element.Parent);

			copy.Match (storyboard.Element, copy);
			var original = storyboard.Scenes.ElementAt (1).ViewController.View;
			Assert.Same (original.Subviews [0].Element, view.Subviews [0].Element);
			Assert.Same (original.Constraints.Single ().Element, view.Constraints.Single ().Element);

			var oldIds = view.WalkUsedIds ().ToList ();
			ModelObject.ResetIds (new[] { view });
			var newIds = view.WalkUsedIds ().ToList ();
			Assert.Equal (oldIds.Count, newIds.Count);
			Assert.Empty (newIds.Intersect (oldIds));
			Assert.All (newIds, id => Assert.Matches ("^[A-Za-z0-9]{3}-[A-Za-z0-9]{2}-[A-Za-z0-9]{3}$", id));
			Assert.Equal (view.Subviews [0].Id, view.Constraints.Single ().FirstItem);
		}

		[Fact]
		public void FramesInConstraintPhaseAreConstrainedFrames ()
		{
			var label = (ProxiedView)Load ("<label id='lb7-00-001'><rect key='frame' x='0' y='0' width='10' height='10'/></label>");
			using (ProxiedView.StartConstraintUpdatePhase ())
				label.Frame = new RectangleF (5, 5, 20, 20);
			Assert.Equal (new RectangleF (0, 0, 10, 10), label.Frame);
			Assert.Equal (new RectangleF (5, 5, 20, 20), label.ConstrainedFrame);
			label.Frame = new RectangleF (1, 2, 30, 40);
			Assert.Equal ("30", label.Element.Element ("rect").Attribute ("width").Value);
		}
	}
}
