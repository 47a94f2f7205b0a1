/*
 * Tab bar proxy that accepts tab bar items as its only children.
 */
using System;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedTabBar : ProxiedBar
	{
		public ProxiedTabBar ()
		{
		}

		public override bool CanAddChild (ModelObject child)
		{
			return child is ProxiedTabBarItem;
		}
	}
}
