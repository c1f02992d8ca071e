/*
 * Abstract base shared by button configs; it adds nothing to CMenuItemConfig.
 */
namespace Cavemen
{
	public abstract class CButtonMenuItemConfig : CMenuItemConfig
	{
		protected CButtonMenuItemConfig()
		{
		}
	}
}
