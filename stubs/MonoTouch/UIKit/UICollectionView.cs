// Stands in for the iOS toolkit: collection views with their layouts, cells, reusable views and data source.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
	public class UICollectionViewLayout : NSObject
	{
		public UICollectionViewLayout ()
		{
		}

		public UICollectionViewLayout (IntPtr handle) : base (handle)
		{
		}
	}

	public class UICollectionViewFlowLayout : UICollectionViewLayout
	{
		public UICollectionViewFlowLayout ()
		{
			ItemSize = new SizeF (50, 50);
			MinimumInteritemSpacing = MinimumLineSpacing = 10;
		}

		public UICollectionViewFlowLayout (IntPtr handle) : base (handle)
		{
		}

		public SizeF ItemSize { get; set; }
		public SizeF HeaderReferenceSize { get; set; }
		public SizeF FooterReferenceSize { get; set; }
		public UIEdgeInsets SectionInset { get; set; }
		public float MinimumInteritemSpacing { get; set; }
		public float MinimumLineSpacing { get; set; }
		public UICollectionViewScrollDirection ScrollDirection { get; set; }
	}

	public class UICollectionReusableView : UIView
	{
		public UICollectionReusableView ()
		{
		}

		public UICollectionReusableView (RectangleF frame) : base (frame)
		{
		}

		public UICollectionReusableView (IntPtr handle) : base (handle)
		{
		}
	}

	public class UICollectionViewCell : UICollectionReusableView
	{
		readonly UIView contentView = new UIView ();

		public UICollectionViewCell ()
		{
			AddSubview (contentView);
		}

		public UICollectionViewCell (RectangleF frame) : base (frame)
		{
			AddSubview (contentView);
			contentView.Frame = Bounds;
		}

		public UICollectionViewCell (IntPtr handle) : base (handle)
		{
			AddSubview (contentView);
		}

		public UIView ContentView {
			get { return contentView; }
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			contentView.Frame = Bounds;
		}
	}

	public class UICollectionViewDataSource : NSObject
	{
		public UICollectionViewDataSource ()
		{
		}

		public UICollectionViewDataSource (IntPtr handle) : base (handle)
		{
		}

		public virtual int NumberOfSections (UICollectionView collectionView)
		{
			return 1;
		}

		/// <summary>
		/// GetItemsCount answers 0 and GetCell null in this stub; in UIKit these two data-source
		/// methods are required and have no default.
		/// </summary>
		public virtual int GetItemsCount (UICollectionView collectionView, int section)
		{
			return 0;
		}

		public virtual UICollectionViewCell GetCell (UICollectionView collectionView, NSIndexPath indexPath)
		{
			return null;
		}

		public virtual UICollectionReusableView GetViewForSupplementaryElement (UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath)
		{
			return null;
		}
	}

	public class UICollectionView : UIScrollView
	{
		readonly Dictionary<string, Type> cellClasses = new Dictionary<string, Type> ();
		readonly Dictionary<string, Type> supplementaryClasses = new Dictionary<string, Type> ();

		public UICollectionView (RectangleF frame, UICollectionViewLayout layout) : base (frame)
		{
			CollectionViewLayout = layout;
		}

		public UICollectionView (IntPtr handle) : base (handle)
		{
		}

		public UICollectionViewLayout CollectionViewLayout { get; set; }
		/// <summary>
		/// Only stored here: this stub never asks the data source for counts or cells, as a UIKit
		/// collection view does when it loads its items.
		/// </summary>
		public UICollectionViewDataSource DataSource { get; set; }

		public void RegisterClassForCell (Type cellType, NSString reuseIdentifier)
		{
			cellClasses [reuseIdentifier.ToString ()] = cellType;
		}

		public void RegisterClassForSupplementaryView (Type viewType, UICollectionElementKindSection kind, NSString reuseIdentifier)
		{
			supplementaryClasses [kind + "/" + reuseIdentifier] = viewType;
		}
	}
}
