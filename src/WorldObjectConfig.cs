/*
 * Base config holding the width and height shared by every menu item config.
 */
namespace Cavemen
{
	public abstract class WorldObjectConfig
	{
		public int Width;
		public int Height;

		protected WorldObjectConfig()
		{
		}
	}
}
