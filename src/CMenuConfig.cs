using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Describes one menu. CacheResources loads its assets, AddCachedResources registers them, and
	/// CreateMenu builds the menu from the cached objects.
	/// </summary>
	public abstract class CMenuConfig
	{
		protected CMenuConfig()
		{
		}

		// Builds the menu described by this config
		public abstract CMenu CreateMenu();

		internal abstract void CacheResources(CResourceManager resourceManager);

		internal abstract void AddCachedResources(CResourceManager resourceManager);
	}
}
