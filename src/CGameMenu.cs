/*
 * Shows the in-game pause menu with back, restart, main menu and quit buttons, built from a
 * CGameMenuConfig whose resources are already cached. Init makes the background transparent
 * wherever it matches its top-left pixel, and gives each button its configured position and
 * handler. Activated highlights the back button each time the menu comes up. Back and restart
 * clear the active menu, and restart also calls CWorld.Instance.Nuke. Main menu deactivates the
 * world and resets its replay count, and quit terminates the menu system.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cavemen.Engine;

namespace Cavemen
{
	public class CGameMenu : CMenu
	{
		// Ref to the CGameMenuConfig
		private CGameMenuConfig gameMenuConfig = null;



		public CGameMenu(CGameMenuConfig gameMenuConfig) : base(gameMenuConfig)
		{
			this.gameMenuConfig = gameMenuConfig;
			Init();
		}

		private void Init()
		{
			// With exclusive input, key and mouse events handled by the base menu are not passed
			// on to the game.
			this.ExclusiveInput  = true;
			this.Background      = gameMenuConfig.cBackground;

			// Set background sprite color for auto-transparency
			if (this.Background != null)
			{
				background.Position    = gameMenuConfig.BackgroundOffset;

				// Whatever color the top-left pixel has becomes transparent, so the bitmap's
				// corner color marks its see-through area.
				Color colorKey       = gameMenuConfig.cBackground.GetPixel(0, 0);
				gameMenuConfig.cBackground.SetTransparentColor(colorKey);
			}


			// BackButton
			this.AddMenuItem(gameMenuConfig.cBackButton);
			gameMenuConfig.cBackButton.Position = gameMenuConfig.BackButtonPos;
			gameMenuConfig.cBackButton.Action   += new CButtonMenuItem.ActionHandler(OnBackPressed);

			// Restart Button
			this.AddMenuItem(gameMenuConfig.cRestartButton);
			gameMenuConfig.cRestartButton.Position = gameMenuConfig.RestartButtonPos;
			gameMenuConfig.cRestartButton.Action   += new CButtonMenuItem.ActionHandler(OnRestartPressed);

			// Do not add the mainMenu button if debugging a specific level
			if (CGame.Instance.GameConfig.TestLevel == null)
			{
				// MainMenu button
				this.AddMenuItem(gameMenuConfig.cMainMenuButton);
				// Reached only when no test level is configured, so going back to the main menu is
				// left out when one level is run directly.
				gameMenuConfig.cMainMenuButton.Position = gameMenuConfig.MainMenuButtonPos;
				gameMenuConfig.cMainMenuButton.Action   += new CButtonMenuItem.ActionHandler(OnMainMenuPressed);
			}

			// Quitbutton
			this.AddMenuItem(gameMenuConfig.cQuitButton);
			gameMenuConfig.cQuitButton.Position = gameMenuConfig.QuitButtonPos;
			gameMenuConfig.cQuitButton.Action   += new CButtonMenuItem.ActionHandler(OnQuitPressed);
		}


		// Client methods
		internal override void Activated()
		{
			//Highlight backbutton when outta pause
			gameMenuConfig.cBackButton.SetState(CButtonMenuItem.State.Highlighted);
			
			base.Activated();
		}
		internal override void Deactivated()
		{
			base.Deactivated();
		}

		// Methods to handle CButtonMenuItem events
		private void OnBackPressed(CButtonMenuItem item)
		{
			CMenuSystem.Instance.ActiveMenu = null;
		}
		private void OnRestartPressed(CButtonMenuItem item)
		{
			CMenuSystem.Instance.ActiveMenu = null;
			CWorld.Instance.Nuke();
		}
		private void OnMainMenuPressed(CButtonMenuItem item)
		{
            CGame.Instance.World.Deactivate();
			CMenuSystem.Instance.GlobalMenuRegistry.MainMenuInstance.SetAsCurrentMenu();
            CWorld.Instance.ReplayCount = 0;
		}
		private void OnQuitPressed(CButtonMenuItem item)
		{
			CMenuSystem.Instance.Terminate();
		}
	}
}
