/*
 * Holds the whole catalog as one XML text that Catalog.SelectVersion parses afresh on each call.
 * Each class element with a base attribute adds a name-to-base pair, and GetItemForClass climbs
 * those pairs until it finds an item, so UISegmentedControl, which has no children, resolves
 * through UIControl to the View item of UIView. Only class elements with children become items,
 * and their children are the snippet. With a version selected, ios='6.0' drops the collection view
 * items for 5.1, since 5.1 is lower; catalog='utility' sends the section item to the utility
 * catalog.
 */
namespace MonoTouch.Design
{
	/// <summary>
	/// The catalog's data. Each class names its base class; a class with XML children is an item whose
	/// snippet is those children. "title" is the item's name, "ios" the first system version that offers
	/// it, and catalog='utility' puts it in the utility catalog. Controllers are rooted at a scene.
	/// </summary>
	static class CatalogData
	{
		/// <summary>
		/// A base must name another class here, and each chain must end at a class without a base,
		/// as NSObject does, because GetItemForClass climbs until an item is found or a base lookup
		/// fails, so a cycle without items would never end. Two classes with the same name and a
		/// base make ToDictionary throw; two items of one name in one catalog keep the later. An
		/// ios value is parsed with Version.Parse only when a version is selected, so a malformed
		/// one throws just then. Snippets keep these fixed ids until CreateInstanceForClass matches
		/// each parsed copy with the id provider.
		/// </summary>
		public const string Xml = @"<catalog>
	<class name='NSObject' title='Object'>
		<customObject id='obj-00-001'/>
	</class>
	<class name='UIResponder' base='NSObject'/>
	<class name='UIView' base='UIResponder' title='View'>
		<view contentMode='scaleToFill' id='vw1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='240' height='128'/>
		</view>
	</class>
	<class name='UIControl' base='UIView'/>
	<class name='UIButton' base='UIControl' title='Button'>
		<button opaque='NO' contentMode='scaleToFill' buttonType='roundedRect' id='bt1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='46' height='30'/>
			<state key='normal' title='Button'/>
		</button>
	</class>
	<class name='UISegmentedControl' base='UIControl'/>
	<class name='UITextField' base='UIControl' title='Text Field'>
		<textField opaque='NO' contentMode='scaleToFill' borderStyle='roundedRect' minimumFontSize='17' id='tf1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='97' height='30'/>
		</textField>
	</class>
	<class name='UISlider' base='UIControl'/>
	<class name='UISwitch' base='UIControl'/>
	<class name='UIStepper' base='UIControl'/>
	<class name='UIPageControl' base='UIControl'/>
	<class name='UIDatePicker' base='UIControl'/>
	<class name='UILabel' base='UIView' title='Label'>
		<label opaque='NO' contentMode='left' text='Label' id='lb1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='42' height='21'/>
		</label>
	</class>
	<class name='UIImageView' base='UIView' title='Image View'>
		<imageView contentMode='scaleToFill' id='iv1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='240' height='128'/>
		</imageView>
	</class>
	<class name='UIProgressView' base='UIView'/>
	<class name='UIActivityIndicatorView' base='UIView'/>
	<class name='UIPickerView' base='UIView'/>
	<class name='UIWebView' base='UIView'/>
	<class name='UIToolbar' base='UIView'/>
	<class name='UINavigationBar' base='UIView'/>
	<class name='UITabBar' base='UIView'/>
	<class name='UISearchBar' base='UIView'/>
	<class name='UIWindow' base='UIView'/>
	<class name='MKMapView' base='UIView'/>
	<class name='GLKView' base='UIView'/>
	<class name='ADBannerView' base='UIView'/>
	<class name='UIScrollView' base='UIView' title='Scroll View'>
		<scrollView clipsSubviews='YES' multipleTouchEnabled='YES' contentMode='scaleToFill' id='sv1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='240' height='128'/>
		</scrollView>
	</class>
	<class name='UITextView' base='UIScrollView'/>
	<class name='UITableView' base='UIScrollView' title='Table View'>
		<tableView clipsSubviews='YES' contentMode='scaleToFill' dataMode='prototypes' style='plain' rowHeight='44' id='tv1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='320' height='320'/>
		</tableView>
	</class>
	<class name='UITableViewCell' base='UIView' title='Table View Cell'>
		<tableViewCell contentMode='scaleToFill' selectionStyle='blue' id='tc1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='320' height='44'/>
			<view key='contentView' opaque='NO' clipsSubviews='YES' contentMode='center' id='tc1-00-002'>
				<rect key='frame' x='0.0' y='0.0' width='320' height='43'/>
			</view>
		</tableViewCell>
	</class>
	<class name='UITableViewSection' base='NSObject' title='Table View Section' catalog='utility'>
		<tableViewSection id='ts1-00-001'>
			<cells/>
		</tableViewSection>
	</class>
	<class name='UICollectionView' base='UIScrollView' title='Collection View' ios='6.0'>
		<collectionView clipsSubviews='YES' multipleTouchEnabled='YES' contentMode='scaleToFill' dataMode='prototypes' id='cv1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='320' height='320'/>
			<collectionViewFlowLayout key='collectionViewLayout' minimumLineSpacing='10' minimumInteritemSpacing='10' id='cv1-00-002'>
				<size key='itemSize' width='50' height='50'/>
			</collectionViewFlowLayout>
		</collectionView>
	</class>
	<class name='UICollectionReusableView' base='UIView'/>
	<class name='UICollectionViewCell' base='UICollectionReusableView' title='Collection View Cell' ios='6.0'>
		<collectionViewCell opaque='NO' clipsSubviews='YES' multipleTouchEnabled='YES' contentMode='center' id='cc1-00-001'>
			<rect key='frame' x='0.0' y='0.0' width='50' height='50'/>
			<view key='contentView' id='cc1-00-002'>
				<rect key='frame' x='0.0' y='0.0' width='50' height='50'/>
			</view>
		</collectionViewCell>
	</class>
	<class name='UICollectionViewLayout' base='NSObject' title='Collection View Layout' ios='6.0'>
		<collectionViewLayout key='collectionViewLayout' id='cl1-00-001'/>
	</class>
	<class name='UICollectionViewFlowLayout' base='UICollectionViewLayout'/>
	<class name='UIViewController' base='UIResponder' title='View Controller'>
		<scene sceneID='sc1-00-001'>
			<objects>
				<viewController id='vc1-00-001' sceneMemberID='viewController'>
					<view key='view' contentMode='scaleToFill' id='vc1-00-002'>
						<rect key='frame' x='0.0' y='0.0' width='320' height='568'/>
					</view>
				</viewController>
			</objects>
		</scene>
	</class>
	<class name='UITableViewController' base='UIViewController' title='Table View Controller'>
		<scene sceneID='sc2-00-001'>
			<objects>
				<tableViewController id='vc2-00-001' sceneMemberID='viewController'>
					<tableView key='view' clipsSubviews='YES' contentMode='scaleToFill' dataMode='prototypes' style='plain' rowHeight='44' id='vc2-00-002'>
						<rect key='frame' x='0.0' y='0.0' width='320' height='568'/>
					</tableView>
				</tableViewController>
			</objects>
		</scene>
	</class>
	<class name='UICollectionViewController' base='UIViewController' title='Collection View Controller' ios='6.0'>
		<scene sceneID='sc3-00-001'>
			<objects>
				<collectionViewController id='vc3-00-001' sceneMemberID='viewController'>
					<collectionView key='view' clipsSubviews='YES' multipleTouchEnabled='YES' contentMode='scaleToFill' dataMode='prototypes' id='vc3-00-002'>
						<rect key='frame' x='0.0' y='0.0' width='320' height='568'/>
						<collectionViewFlowLayout key='collectionViewLayout' minimumLineSpacing='10' minimumInteritemSpacing='10' id='vc3-00-003'>
							<size key='itemSize' width='50' height='50'/>
						</collectionViewFlowLayout>
					</collectionView>
				</collectionViewController>
			</objects>
		</scene>
	</class>
	<class name='UINavigationController' base='UIViewController'/>
	<class name='UITabBarController' base='UIViewController'/>
	<class name='UIPageViewController' base='UIViewController'/>
	<class name='UISplitViewController' base='UIViewController'/>
	<class name='GLKViewController' base='UIViewController'/>
</catalog>";
	}
}
