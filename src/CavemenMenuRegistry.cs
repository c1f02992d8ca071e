/*
 * Keeps one cached instance per menu type. Each menu is loaded from its XML file in the core menu
 * archive on first request and dropped when unloaded. The typed properties, PreloadCommonMenus and
 * LoadMenus all go through LoadMenu, which returns a menu already cached instead of loading it
 * again. GetMenu and SetMenu map a MenuType to its field. UnloadMenus clears fields and, if
 * anything was loaded, rebuilds the resource manager's menu list from the menus still held.
 */
using System.Windows.Forms;

using Cavemen.Engine;


namespace Cavemen
{
	public class CavemenMenuRegistry
	{
		#region Predefined Menu Instances

		/// <summary>
		/// Every getter below follows this pattern: load on first access, then return the cached
		/// menu.
		/// </summary>
		public CMainMenu MainMenuInstance
		{
			get
			{
				if (this.mainMenuInstance == null)
				{
					this.mainMenuInstance = (CMainMenu)LoadMenu(MenuType.MainMenu, CGame.Instance.ResourceManager);
				}
				return this.mainMenuInstance;
			}
		}

		public CGameMenu GameMenuInstance
		{
			get
			{
				if (this.gameMenuInstance == null)
				{
					this.gameMenuInstance = (CGameMenu)LoadMenu(MenuType.GameMenu, CGame.Instance.ResourceManager);
				}
				return this.gameMenuInstance;
			}
		}

		public CUserInterfaceMenu UserInterfaceMenuInstance
		{
			get
			{
				if (this.userInterfaceMenuInstance == null)
				{
					this.userInterfaceMenuInstance = (CUserInterfaceMenu)LoadMenu(MenuType.UserInterfaceMenu, CGame.Instance.ResourceManager);
				}
				return this.userInterfaceMenuInstance;
			}
		}

		public CLevelIntroduction LevelIntroductionMenuInstance
		{
			get
			{
				if (this.levelIntroductionMenuInstance == null)
				{
					this.levelIntroductionMenuInstance = (CLevelIntroduction)LoadMenu(MenuType.LevelIntroductionMenu, CGame.Instance.ResourceManager);
				}
				return this.levelIntroductionMenuInstance;
			}
		}

		public CLevelSummary LevelSummaryMenuInstance
		{
			get
			{
				if (this.levelSummaryMenuInstance == null)
				{
					this.levelSummaryMenuInstance = (CLevelSummary)LoadMenu(MenuType.LevelSummaryMenu, CGame.Instance.ResourceManager);
				}
				return this.levelSummaryMenuInstance;
			}
		}

		public COptionsMenu OptionsMenuInstance
		{
			get
			{
				if (this.optionsMenuInstance == null)
				{
					this.optionsMenuInstance = (COptionsMenu)LoadMenu(MenuType.OptionsMenu, CGame.Instance.ResourceManager);
				}
				return this.optionsMenuInstance;
			}
		}

		public CCredits CreditsMenuInstance
		{
			get
			{
				if (this.creditsMenuInstance == null)
				{
					this.creditsMenuInstance = (CCredits)LoadMenu(MenuType.CreditsMenu, CGame.Instance.ResourceManager);
				}
				return this.creditsMenuInstance;
			}
		}

		public CSlideshow SlideshowMenuInstance
		{
			get
			{
				if (this.slideshowMenuInstance == null)
				{
					this.slideshowMenuInstance = (CSlideshow)LoadMenu(MenuType.SlideshowMenu, CGame.Instance.ResourceManager);
				}
				return this.slideshowMenuInstance;
			}
		}

		public CGenericListMenu GenericListMenuInstance
		{
			get
			{
				if (this.genericListMenuInstance == null)
				{
					this.genericListMenuInstance = (CGenericListMenu)LoadMenu(MenuType.GenericListMenu, CGame.Instance.ResourceManager);
				}
				return this.genericListMenuInstance;
			}
		}

		public CLoadingMenu LoadingMenuInstance
		{
			get
			{
				if (this.loadingMenuInstance == null)
				{
					this.loadingMenuInstance = (CLoadingMenu)LoadMenu(MenuType.LoadingMenu, CGame.Instance.ResourceManager);
				}
				return this.loadingMenuInstance;
			}
		}

		#endregion

		#region Functions

		private CMainMenu		mainMenuInstance				= null;
		private CGameMenu		gameMenuInstance				= null;
		private CUserInterfaceMenu	userInterfaceMenuInstance	= null;
		private CLevelIntroduction	levelIntroductionMenuInstance	= null;
		private CLevelSummary	levelSummaryMenuInstance		= null;
		private COptionsMenu	optionsMenuInstance				= null;
		private CCredits		creditsMenuInstance				= null;
		private CSlideshow		slideshowMenuInstance			= null;
		private CGenericListMenu genericListMenuInstance		= null;
		private CLoadingMenu	loadingMenuInstance				= null;

		/// <summary>
		/// Loads the main, user-interface and game menus, skipping any already cached.
		/// </summary>
		public void PreloadCommonMenus()
		{
			if (this.mainMenuInstance == null)
			{
				this.mainMenuInstance = (CMainMenu)LoadMenu(MenuType.MainMenu, CGame.Instance.ResourceManager);
			}

			if (this.userInterfaceMenuInstance == null)
			{
				this.userInterfaceMenuInstance = (CUserInterfaceMenu)LoadMenu(MenuType.UserInterfaceMenu, CGame.Instance.ResourceManager);
			}

			if (this.gameMenuInstance == null)
			{
				this.gameMenuInstance = (CGameMenu)LoadMenu(MenuType.GameMenu, CGame.Instance.ResourceManager);
			}
		}

		/// <summary>
		/// LoadMenu returns a menu already cached, so listing a loaded type reloads nothing and
		/// SetMenu stores the same object again.
		/// </summary>
		public void LoadMenus(params MenuType[] menusToLoad)
		{
			CResourceManager resourceLoader	= CGame.Instance.ResourceManager;

			for (int i = 0; i < menusToLoad.Length; ++i)
			{
				CMenu  menu = LoadMenu(menusToLoad[i], resourceLoader);
				SetMenu(menusToLoad[i], menu);
			}
		}

		/// <summary>
		/// Clears each listed slot; duplicates are harmless. The resource manager is reset only if
		/// at least one listed menu was actually loaded, so unloading empty slots does no further
		/// work.
		/// </summary>
		public void UnloadMenus(params MenuType[] menusToUnload)
		{
			bool  reset = false;

			for (int i = 0; i < menusToUnload.Length; ++i)
			{
				// Determine whether the resource manager will need to be reset.
				if (reset == false && this.GetMenu(menusToUnload[i]) != null)
				{
					reset = true;
				}

				SetMenu(menusToUnload[i], null);
			}

			if (reset == true)
			{
				ResetResourceManager();
			}
		}

		private CMenu LoadMenu(MenuType menuToLoad)
		{
			CResourceManager resourceLoader	= CGame.Instance.ResourceManager;
			return LoadMenu(menuToLoad, resourceLoader);
		}

		/// <summary>
		/// A cached menu is returned without touching the resource manager.
		/// </summary>
		private CMenu LoadMenu(MenuType menuToLoad, CResourceManager resourceLoader)
		{
			// Check for and return if already loaded, otherwise lets go load it!!
			CMenu  menu = GetMenu(menuToLoad);
			if (menu != null)
			{
				return menu;
			}

			// The archive and directory settings are saved, switched to the core menu archive, and
			// restored after the load, so the caller's settings come back unchanged.
			string dataArchiveFile = resourceLoader.DataArchiveFile;
			string dataDirectory = resourceLoader.DataDirectory;

			resourceLoader.DataArchiveFile	= Kernel.GetFullPath("Core\\Menu.pak");
			resourceLoader.DataDirectory = null;

			// The hour glass is drawn before the load; it shows nothing until the menu system has
			// been activated.
			CMenuSystem.Instance.DrawHourGlass();
			// MENU_FILENAMES is indexed by the enum value, so its order must match MenuType.
			menu = resourceLoader.GetMenu(CavemenMenuRegistry.MENU_FILENAMES[(int)menuToLoad]);

			resourceLoader.DataArchiveFile = dataArchiveFile;
			resourceLoader.DataDirectory = dataDirectory;

			return menu;
		}

		/// <summary>
		/// Num_MenuTypes falls to the default branch and is ignored. Passing null clears the slot.
		/// </summary>
		private void SetMenu(MenuType menuType, CMenu menu)
		{
			switch (menuType)
			{
				default:
				{
					break;
				}
				case MenuType.OptionsMenu:
				{
					this.optionsMenuInstance = (COptionsMenu)menu;
					break;
				}
				case MenuType.CreditsMenu:
				{
					this.creditsMenuInstance = (CCredits)menu;
					break;
				}
				case MenuType.GameMenu:
				{
					this.gameMenuInstance = (CGameMenu)menu;
					break;
				}
				case MenuType.GenericListMenu:
				{
					this.genericListMenuInstance = (CGenericListMenu)menu;
					break;
				}
				case MenuType.LevelIntroductionMenu:
				{
					this.levelIntroductionMenuInstance = (CLevelIntroduction)menu;
					break;
				}
				case MenuType.LevelSummaryMenu:
				{
					this.levelSummaryMenuInstance = (CLevelSummary)menu;
					break;
				}
				case MenuType.LoadingMenu:
				{
					this.loadingMenuInstance = (CLoadingMenu)menu;
					break;
				}
				case MenuType.MainMenu:
				{
					this.mainMenuInstance = (CMainMenu)menu;
					break;
				}
				case MenuType.SlideshowMenu:
				{
					this.slideshowMenuInstance = (CSlideshow)menu;
					break;
				}
				case MenuType.UserInterfaceMenu:
				{
					this.userInterfaceMenuInstance = (CUserInterfaceMenu)menu;
					break;
				}
			}
		}

		private CMenu GetMenu(MenuType menuType)
		{
			switch (menuType)
			{
				case MenuType.OptionsMenu:
				{
					return this.optionsMenuInstance;
				}
				case MenuType.CreditsMenu:
				{
					return this.creditsMenuInstance;
				}
				case MenuType.GameMenu:
				{
					return this.gameMenuInstance;
				}
				case MenuType.GenericListMenu:
				{
					return this.genericListMenuInstance;
				}
				case MenuType.LevelIntroductionMenu:
				{
					return this.levelIntroductionMenuInstance;
				}
				case MenuType.LevelSummaryMenu:
				{
					return this.levelSummaryMenuInstance;
				}
				case MenuType.LoadingMenu:
				{
					return this.loadingMenuInstance;
				}
				case MenuType.MainMenu:
				{
					return this.mainMenuInstance;
				}
				case MenuType.SlideshowMenu:
				{
					return this.slideshowMenuInstance;
				}
				case MenuType.UserInterfaceMenu:
				{
					return this.userInterfaceMenuInstance;
				}
				default:
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The re-registration is bracketed by StartMenuUnload and FinishMenuUnload. Each menu
		/// still held is added back under its file name together with its config reference.
		/// </summary>
		private void ResetResourceManager()
		{
			CResourceManager resourceLoader	= CGame.Instance.ResourceManager;

			resourceLoader.StartMenuUnload();

			CMenu menu = null;
			// Visits every real type from 0 to 9, which relies on Num_MenuTypes being declared
			// last.
			for (int i = 0; i < (int)MenuType.Num_MenuTypes; ++i)
			{
				menu = GetMenu((MenuType)i);

				if (menu != null)
				{
					resourceLoader.AddUniqueMenu(CavemenMenuRegistry.MENU_FILENAMES[i], menu.MenuConfigRef, menu);
				}
			}

			resourceLoader.FinishMenuUnload();
		}

		#endregion

		public enum MenuType
		{
			MainMenu,
			GameMenu,
			UserInterfaceMenu,
			LevelIntroductionMenu,
			LevelSummaryMenu,
			OptionsMenu,
			CreditsMenu,
			SlideshowMenu,
			GenericListMenu,
			LoadingMenu,
			/// <summary>
			/// A count of the real types (10), not a menu; it has no filename entry.
			/// </summary>
			Num_MenuTypes
		};

		/// <summary>
		/// One entry per MenuType, in declaration order.
		/// </summary>
		public static string[] MENU_FILENAMES =
		{
			"MainMenu.xml",
			"GameMenu.xml",
			"UserInterfaceMenu.xml",
			"LevelIntroduction.xml",
			"LevelSummary.xml",
			"OptionsMenu.xml",
			"Credits.xml",
			"Slideshow.xml",
			"GenericListMenu.xml",
			"LoadingMenu.xml"
		};
	}
}
