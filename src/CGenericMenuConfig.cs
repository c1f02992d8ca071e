/*
 * Turns a menu description into a plain CMenu built from a list of item instances and an optional
 * background bitmap. CacheResources resolves the Background name into a bitmap and lets each item
 * instance cache its own resources. CreateMenu then uses those cached objects, so caching must run
 * first. AddCachedResources hands the cached bitmap back to the resource manager under its name
 * and forwards the call to every item.
 */
namespace Cavemen
{
    using Cavemen.Engine;

    public class CGenericMenuConfig : CMenuConfig
    {
        public CGenericMenuItemInstance[] MenuItems = null;
        public string Background = null;
        internal CBitmap cBackground = null;

        internal override void AddCachedResources(CResourceManager resourceManager)
        {
            if (this.cBackground != null)
            {
                resourceManager.AddUniqueMenuBitmap(this.Background, this.cBackground);
            }
            // MenuItems must be set before this runs, as in CacheResources and CreateMenu, since
            // its Length is read without a null check.
            for (int i = 0; i < this.MenuItems.Length; i++)
            {
                this.MenuItems[i].AddCachedResources(resourceManager);
            }
        }

        internal override void CacheResources(CResourceManager resourceManager)
        {
            if (this.Background != null)
            {
                this.cBackground = resourceManager.GetMenuBitmap(this.Background);
            }
            for (int i = 0; i < this.MenuItems.Length; i++)
            {
                this.MenuItems[i].CacheResources(resourceManager);
            }
        }

        public override CMenu CreateMenu()
        {
            CMenu instance = new CMenu(null);
            for (int i = 0; i < this.MenuItems.Length; i++)
            {
                instance.AddMenuItem(this.MenuItems[i].cMenuItem);
            }
            instance.Background = this.cBackground;
            return instance;
        }
    }
}
