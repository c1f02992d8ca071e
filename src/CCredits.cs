/*
 * Builds the credits screen from a CCreditsConfig whose CacheResources has already loaded the
 * background and the main menu button. The constructor stores the config, then Init shows the
 * background and wires the button so that pressing it makes the main menu current again.
 */
using System;
using Cavemen.Engine;

namespace Cavemen
{
	public class CCredits : CMenu
	{
		// Ref to the CCreditsConfig
		private CCreditsConfig menuConfig = null;

		public CCredits(CCreditsConfig menuConfig) : base(menuConfig)
		{
			// Must be stored before Init, which reads every value from it.
			this.menuConfig = menuConfig;
			Init();
			
		}

		private void Init()
		{
			this.Background = menuConfig.cBackground;

			// MainMenu button
			this.AddMenuItem(menuConfig.cMainMenu);
			menuConfig.cMainMenu.Position = menuConfig.MainMenuPosition;
			menuConfig.cMainMenu.Action   += new CButtonMenuItem.ActionHandler(OnMainMenuPressed);
		}


		// Client methods
		internal override void Activated()
		{
			base.Activated();
		}
		internal override void Deactivated()
		{
			base.Deactivated();
		}

		// Methods to handle CButtonMenuItem events
		private void OnMainMenuPressed(CButtonMenuItem item)
		{
			//---------------------------------------------------------------------
			// Pull back up the main menu
			CMenuSystem.Instance.GlobalMenuRegistry.MainMenuInstance.SetAsCurrentMenu();
			//---------------------------------------------------------------------
		}
	}
}
