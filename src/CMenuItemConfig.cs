/*
 * Base for menu item configs: subclasses build their item, then load and register its resources.
 */
namespace Cavemen
{
	public abstract class CMenuItemConfig : WorldObjectConfig
	{
		public abstract CMenuItem CreateMenuItem();

		internal abstract void CacheResources(CResourceManager resourceManager);

		internal abstract void AddCachedResources(CResourceManager resourceManager);

		protected CMenuItemConfig()
		{
		}
	}
}
