/*
 * General container view proxy that accepts any view proxy except navigation items, bar button
 * items, segments, tab bar items and collection view cells.
 */
using System;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedViewWithChildren : ProxiedView, IContainer
	{
		public ProxiedViewWithChildren ()
		{
		}

		public override bool CanAddChild (ModelObject child)
		{
			if (child is ProxiedNavigationItem || child is ProxiedBarButtonItem || child is Segment || child is ProxiedTabBarItem)
				return false;
			else if (child is ProxiedCollectionViewCell)
				return false;
			else
				return child is ProxiedView;
		}
	}
}
