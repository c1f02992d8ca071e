/*
 * Holds a menu item's config name and position. CacheResources builds the item from the resource
 * manager's config and places it; AddCachedResources re-registers that config only once an item
 * has been built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Cavemen.Engine;

namespace Cavemen
{
	public class CGenericMenuItemInstance
	{
		public  String MenuItemConfig = null;
		public CPoint  Position;
		internal CMenuItem cMenuItem  = null;

		internal void CacheResources(CResourceManager resourceManager)
		{
			this.cMenuItem		= resourceManager.GetMenuItemConfig(this.MenuItemConfig).CreateMenuItem();
			this.cMenuItem.Position = (System.Drawing.Point)this.Position;
		}

		internal void AddCachedResources(CResourceManager resourceManager)
		{
			if (this.cMenuItem != null)
			{
				resourceManager.AddUniqueMenuItemConfig(this.MenuItemConfig, this.cMenuItem.MenuItemConfigRef);
			}
		}
	}
}
