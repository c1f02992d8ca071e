/*
 * Builds and drives the main menu: a CMainMenuConfig names a background and eight bitmap buttons,
 * its CacheResources turns those names into objects, CreateMenu builds a CMainMenu from it, and
 * Init places the buttons and binds their handlers. Each time the menu becomes current, Activated
 * picks either the normal layout or the reduced custom-campaign layout, and restores the data
 * archive if a custom level was just played. The replay, custom campaign and custom level buttons
 * all reuse one shared CGenericListMenu: a Show method fills it and subscribes a handler pair, and
 * whichever handler fires removes that pair before moving on. Static fields keep the file lists,
 * scroll positions, mode flag and saved archive across activations and across instances.
 */
using System;
using Cavemen.Engine;

namespace Cavemen
{
    /// <summary>
    /// Main menu screen whose layout and navigation state persist between visits through its static
    /// fields.
    /// </summary>
    public class CMainMenu : CMenu
    {
        public CMainMenu(CMainMenuConfig mainMenuConfig)
            : base(mainMenuConfig)
        {
            // Stored before Init runs, because Init reads every cached button from this typed
            // config.
            menuConfig = mainMenuConfig;
            Init();
        }

        /// <summary>
        /// Places and wires each button from the config. Every cached button must exist, since each
        /// is used without a null check, so each button name in the config has to be set before
        /// CacheResources runs.
        /// </summary>
        private void Init()
        {
            // The background bitmap was loaded earlier by CMainMenuConfig.CacheResources.
            Background = menuConfig.cBackground;

            // The start button.

            AddMenuItem(menuConfig.cPlay);
            menuConfig.cPlay.UseAutoTransparency = true;
            menuConfig.cPlay.Position = (System.Drawing.Point)menuConfig.PlayPosition;
            menuConfig.cPlay.Action += OnPlayPressed;

            // Replay.

            AddMenuItem(menuConfig.cReplay);
            menuConfig.cReplay.UseAutoTransparency = true;
            menuConfig.cReplay.Position = (System.Drawing.Point)menuConfig.ReplayPosition;
            menuConfig.cReplay.Action += OnReplayPressed;

            // The custom campaign button.

            AddMenuItem(menuConfig.cCustomCampaign);
            menuConfig.cCustomCampaign.UseAutoTransparency = true;
            menuConfig.cCustomCampaign.Position = (System.Drawing.Point)menuConfig.CustomCampaignPosition;
            menuConfig.cCustomCampaign.Action += OnCustomCampaignPressed;
            // The folder is checked once, at construction, so custom campaigns added later do not
            // enable the button until a new menu is built.
            noCustomCampaigns = CGame.Instance.CheckIsCustomCampaignFolderEmpty();

            // The custom level button.

            AddMenuItem(menuConfig.cCustomLevel);
            menuConfig.cCustomLevel.UseAutoTransparency = true;
            menuConfig.cCustomLevel.Position = (System.Drawing.Point)menuConfig.CustomLevelPosition;
            menuConfig.cCustomLevel.Action += OnCustomLevelPressed;
            // Checked once, like noCustomCampaigns; Activated uses this flag to disable the custom
            // level button.
            noCustomLevels = CGame.Instance.CheckIsCustomLevelFolderEmpty();

            // The options button.

            AddMenuItem(menuConfig.cOptions);
            menuConfig.cOptions.UseAutoTransparency = true;
            menuConfig.cOptions.Position = (System.Drawing.Point)menuConfig.OptionsPosition;
            menuConfig.cOptions.Action += OnOptionsPressed;

            // The credits button.

            AddMenuItem(menuConfig.cCredits);
            menuConfig.cCredits.UseAutoTransparency = true;
            menuConfig.cCredits.Position = (System.Drawing.Point)menuConfig.CreditsPosition;
            menuConfig.cCredits.Action += OnCreditsPressed;

            // The exit button.

            AddMenuItem(menuConfig.cExit);
            menuConfig.cExit.UseAutoTransparency = true;
            menuConfig.cExit.Position = (System.Drawing.Point)menuConfig.ExitPosition;
            menuConfig.cExit.Action += OnExitPressed;

            // The back button in custom campaign mode.

            AddMenuItem(menuConfig.cBack);
            menuConfig.cBack.UseAutoTransparency = true;
            menuConfig.cBack.Position = (System.Drawing.Point)menuConfig.BackPosition;
            menuConfig.cBack.Action += OnBackPressed;
            // Hidden and disabled at start; Activated shows it only in custom-campaign mode.
            menuConfig.cBack.Visible = false;
            menuConfig.cBack.SetState(CButtonMenuItem.State.Disabled);

            // The version number.

            mainMenuLabelConfig = new CLabelMenuItemConfig();
            mainMenuLabelConfig.Color = new CColor(255, 255, 0);
            mainMenuLabelConfig.FontName = "Tahoma";
            mainMenuLabelConfig.FontEMSize = 8;
            mainMenuLabelConfig.FontStyle = System.Drawing.FontStyle.Regular;
            mainMenuLabelConfig.Text = "1.0.0";
            // The label config must cache its font resources before the label is built from it.
            mainMenuLabelConfig.CacheResources(CGame.Instance.ResourceManager);
            version = new CLabelMenuItem(mainMenuLabelConfig);
            AddMenuItem(version);
            // Anchors the label's bottom-right corner at (230, 320) by subtracting its size; a
            // label 30 wide and 10 high lands at (200, 310).
            version.Position = new System.Drawing.Point(230 - version.Size.Width, 320 - version.Size.Height);
        }

        /// <summary>
        /// Runs each time this menu becomes current, including when the handlers below call
        /// SetAsCurrentMenu to come back here.
        /// </summary>
        internal override void Activated()
        {
            CMenuSystem.Instance.PlayMenuMusic();

            // A non-null value means a custom level replaced the campaign archive; putting it back
            // here restores campaign data, and clearing it lets the next custom level save afresh.
            if (saveCampaignDataArchiveFile != null)
            {
                CGame.Instance.ResourceManager.DataArchiveFile = saveCampaignDataArchiveFile;
                saveCampaignDataArchiveFile = null;
            }

            CMenuSystem.Instance.LastLevelSelectMenu = CMenuSystem.LevelSelectMenu.MainMenu;

            // Returning from a custom level reopens the custom level list at its remembered scroll
            // position instead of showing the main buttons.
            if (CGame.Instance.PlayingCustomLevel)
            {
                CGame.Instance.PlayingCustomLevel = false;
                ShowCustomLevelSelectionMenu();
            }
            else if (customCampaignMenu)
            {
                menuConfig.cCustomCampaign.Visible = false;
                menuConfig.cCustomCampaign.SetState(CButtonMenuItem.State.Disabled);
                menuConfig.cCustomLevel.Visible = false;
                menuConfig.cCustomLevel.SetState(CButtonMenuItem.State.Disabled);
                menuConfig.cOptions.Visible = false;
                menuConfig.cOptions.SetState(CButtonMenuItem.State.Disabled);
                menuConfig.cCredits.Visible = false;
                menuConfig.cCredits.SetState(CButtonMenuItem.State.Disabled);
                menuConfig.cExit.Visible = false;
                menuConfig.cExit.SetState(CButtonMenuItem.State.Disabled);
                menuConfig.cBack.Visible = true;
                menuConfig.cBack.SetState(CButtonMenuItem.State.Default);

                menuConfig.cPlay.SetState(CButtonMenuItem.State.Highlighted);
            }
            else
            {
                menuConfig.cCustomCampaign.Visible = true;
                // The custom buttons stay visible but are disabled when their folder was empty at
                // construction.
                if (noCustomCampaigns)
                    menuConfig.cCustomCampaign.SetState(CButtonMenuItem.State.Disabled);
                else
                    menuConfig.cCustomCampaign.SetState(CButtonMenuItem.State.Default);
                menuConfig.cCustomLevel.Visible = true;
                if (noCustomLevels)
                    menuConfig.cCustomLevel.SetState(CButtonMenuItem.State.Disabled);
                else
                    menuConfig.cCustomLevel.SetState(CButtonMenuItem.State.Default);
                menuConfig.cOptions.Visible = true;
                menuConfig.cOptions.SetState(CButtonMenuItem.State.Default);
                menuConfig.cCredits.Visible = true;
                menuConfig.cCredits.SetState(CButtonMenuItem.State.Default);
                menuConfig.cExit.Visible = true;
                menuConfig.cExit.SetState(CButtonMenuItem.State.Default);
                menuConfig.cBack.Visible = false;
                menuConfig.cBack.SetState(CButtonMenuItem.State.Disabled);

                menuConfig.cPlay.SetState(CButtonMenuItem.State.Highlighted);
            }

            // Called after the button states are set, so the base class sees the final layout.
            base.Activated();
        }

        internal override void Deactivated()
        {
            base.Deactivated();
        }

        /// <summary>
        /// Starts the current campaign position: the level introduction is filled from the game
        /// state and shown.
        /// </summary>
        private void OnPlayPressed(CButtonMenuItem item)
        {
            CLevelIntroduction scLevelIntro = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;

            scLevelIntro.LevelDetails.SetupLevelFromCGame();
            scLevelIntro.SetAsCurrentMenu();
        }

        private void OnReplayPressed(CButtonMenuItem item)
        {
            // Entering from the main button always starts the area list at its top; only returning
            // from the level list keeps the stored scroll row.
            replayLevelAreaTopItem = 0;
            ShowReplayLevelAreaMenu();
        }

        private void OnCustomCampaignPressed(CButtonMenuItem item)
        {
            // Resets the scroll position, so the list opens at the top when entered from this
            // button.
            customCampaignTopItem = 0;
            ShowCustomCampaignSelectionMenu();
        }

        private void OnCustomLevelPressed(CButtonMenuItem item)
        {
            customLevelTopItem = 0;
            ShowCustomLevelSelectionMenu();
        }

        private void OnStatsPressed(CButtonMenuItem item)
        {
        }

        private void OnOptionsPressed(CButtonMenuItem item)
        {
            CMenuSystem.Instance.GlobalMenuRegistry.OptionsMenuInstance.SetAsCurrentMenu();
        }

        private void OnCreditsPressed(CButtonMenuItem item)
        {
            CMenuSystem.Instance.GlobalMenuRegistry.CreditsMenuInstance.SetAsCurrentMenu();
        }

        private void OnExitPressed(CButtonMenuItem item)
        {
            CMenuSystem.Instance.Terminate();
        }

        /// <summary>
        /// Leaves custom-campaign mode and reloads the default campaign; SetAsCurrentMenu then
        /// reactivates this menu so Activated restores the normal layout.
        /// </summary>
        private void OnBackPressed(CButtonMenuItem item)
        {
            customCampaignMenu = false;
            CGame.Instance.LoadDefaultCampaign();
            SetAsCurrentMenu();
        }

        /// <summary>
        /// Both handlers are removed, because the list instance is shared and would otherwise also
        /// call these handlers the next time another list uses it.
        /// </summary>
        private void OnCustomCampaignBackPressed()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in ShowCustomCampaignSelectionMenu.
            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnCustomCampaignBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnCustomCampaignListItemPressed);
            SetAsCurrentMenu();
        }

        /// <summary>
        /// itemIndex indexes campaignFilenames, which is parallel to the campaignNames shown in the
        /// list.
        /// </summary>
        private void OnCustomCampaignListItemPressed(string itemName, int itemIndex)
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnCustomCampaignBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnCustomCampaignListItemPressed);

            // The scroll row is saved so the next opening of this list returns to where the user
            // was.
            customCampaignTopItem = scGenericList.TopItemIndex;

            CGame.Instance.LoadCustomCampaign(campaignFilenames[itemIndex]);

            // Setting the mode before SetAsCurrentMenu makes Activated show the reduced
            // custom-campaign layout.
            customCampaignMenu = true;
            SetAsCurrentMenu();
        }

        private void OnReplayLevelAreaBackPressed()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnReplayLevelAreaBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelAreaListItemPressed);
            SetAsCurrentMenu();
        }

        /// <summary>
        /// The chosen area index is stored before the level list is built, because
        /// ShowReplayLevelLevelMenu reads it.
        /// </summary>
        private void OnReplayLevelAreaListItemPressed(string itemName, int itemIndex)
        {
            replayLevelAreaIndex = itemIndex;

            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnReplayLevelAreaBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelAreaListItemPressed);

            replayLevelAreaTopItem = scGenericList.TopItemIndex;
            // A new area always opens its level list at the top.
            replayLevelLevelTopItem = 0;

            ShowReplayLevelLevelMenu();
        }

        /// <summary>
        /// Going back from the level list reopens the area list rather than this menu, at its
        /// stored scroll row.
        /// </summary>
        private void OnReplayLevelLevelBackPressed()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnReplayLevelLevelBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelLevelListItemPressed);
            ShowReplayLevelAreaMenu();
        }

        /// <summary>
        /// Prepares a replay of the chosen level in the area picked earlier and opens its
        /// introduction.
        /// </summary>
        private void OnReplayLevelLevelListItemPressed(string itemName, int itemIndex)
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnReplayLevelLevelBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelLevelListItemPressed);

            replayLevelLevelTopItem = scGenericList.TopItemIndex;

            // Once the campaign is finished, the campaign position is moved to the chosen level,
            // which makes loadedGame below true.
            if (CGame.Instance.CampaignCompleted)
            {
                CGame.Instance.CampaignAreaIndex = replayLevelAreaIndex;
                CGame.Instance.CampaignLevelIndex = itemIndex;
            }

            CLevelIntroduction scLevelIntro = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;

            // True only when the chosen level is the campaign's current position; otherwise the
            // level is a replay of an earlier one.
            bool loadedGame = ((replayLevelAreaIndex == CGame.Instance.CampaignAreaIndex) &&
                               (itemIndex == CGame.Instance.CampaignLevelIndex));
            // Indexes are zero-based but the numbers passed are one-based: area index 0 with item
            // index 2 becomes area 1, level 3.
            scLevelIntro.LevelDetails.SetupLevel(
                replayLevelAreaIndex + 1, itemIndex + 1,
                CGame.Instance.Campaign.Areas[replayLevelAreaIndex].Levels[itemIndex],
                loadedGame);

            scLevelIntro.SetAsCurrentMenu();
        }

        /// <summary>
        /// Leaves the custom level list and returns to this menu's normal buttons.
        /// </summary>
        private void OnCustomLevelBackPressed()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnCustomLevelBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnCustomLevelListItemPressed);
            // Cleared before SetAsCurrentMenu, because Activated would show this list again.
            CGame.Instance.PlayingCustomLevel = false;
            SetAsCurrentMenu();
        }

        /// <summary>
        /// Switches the resource manager to the chosen level's archive and opens the level
        /// introduction for it.
        /// </summary>
        private void OnCustomLevelListItemPressed(string itemName, int itemIndex)
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.BackButtonPressed -= new CGenericListMenu.BackPressedHandler(OnCustomLevelBackPressed);
            scGenericList.ListButtonPressed -= new CGenericListMenu.ListButtonPressedHandler(OnCustomLevelListItemPressed);

            customLevelTopItem = scGenericList.TopItemIndex;

            CLevelIntroduction scLevelIntro = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;

            // Remembers the campaign archive so Activated can restore it after the custom level.
            // It must be read before the assignment below overwrites it, and only once: a second
            // level chosen from the list without passing Activated finds a custom level there.
            if (saveCampaignDataArchiveFile == null)
                saveCampaignDataArchiveFile = CGame.Instance.ResourceManager.DataArchiveFile;
            // levelFilenames is parallel to the levelNames shown in the list, so itemIndex picks
            // the file for the pressed entry.
            CGame.Instance.ResourceManager.DataArchiveFile = levelFilenames[itemIndex];
            // The level is read as "level.xml" from the archive set above, and -1 is passed in
            // place of the area and level numbers that campaign levels use.
            scLevelIntro.LevelDetails.SetupLevel(-1, -1, "level.xml", false);
            // Set so that Activated, when this menu returns, restores the archive and reopens the
            // custom level list.
            CGame.Instance.PlayingCustomLevel = true;

            scLevelIntro.SetAsCurrentMenu();
        }

        /// <summary>
        /// Public entry that reopens the custom level list at its stored scroll position.
        /// </summary>
        public void SetCustomLevelAsActiveMenu()
        {
            ShowCustomLevelSelectionMenu();
        }

        /// <summary>
        /// Public entry that reopens the level list of the area last chosen, at its stored scroll
        /// position.
        /// </summary>
        public void SetSelectLevelLevelAsActiveMenu()
        {
            ShowReplayLevelLevelMenu();
        }

        /// <summary>
        /// Fills the shared list with the campaign's area names and waits for a choice.
        /// </summary>
        private void ShowReplayLevelAreaMenu()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.Items = CGame.Instance.Campaign.GetAreaNames();
            // Until the campaign is finished, only areas up to the current one can be chosen: with
            // CampaignAreaIndex 2, areas 0 to 2 are selectable.
            if (!CGame.Instance.CampaignCompleted)
                scGenericList.MaxSelectableIndex = CGame.Instance.CampaignAreaIndex;
            scGenericList.BackButtonPressed += new CGenericListMenu.BackPressedHandler(OnReplayLevelAreaBackPressed);
            scGenericList.ListButtonPressed += new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelAreaListItemPressed);
            scGenericList.SetAsCurrentMenu();
            // Restores the saved scroll row; zero needs no scrolling.
            if (replayLevelAreaTopItem > 0)
                scGenericList.ScrollDown(replayLevelAreaTopItem);
        }

        /// <summary>
        /// Lists the levels of the area at replayLevelAreaIndex, which must already be set by an
        /// area choice.
        /// </summary>
        private void ShowReplayLevelLevelMenu()
        {
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;

            scGenericList.Items = CGame.Instance.Campaign.Areas[replayLevelAreaIndex].GetLevelNames(CGame.Instance.ResourceManager);
            // Only the current area is limited, to levels up to CampaignLevelIndex; earlier areas
            // are fully selectable.
            if (!CGame.Instance.CampaignCompleted && replayLevelAreaIndex == CGame.Instance.CampaignAreaIndex)
                scGenericList.MaxSelectableIndex = CGame.Instance.CampaignLevelIndex;
            scGenericList.BackButtonPressed += new CGenericListMenu.BackPressedHandler(OnReplayLevelLevelBackPressed);
            scGenericList.ListButtonPressed += new CGenericListMenu.ListButtonPressedHandler(OnReplayLevelLevelListItemPressed);
            scGenericList.SetAsCurrentMenu();

            // Records that the replay level list was the last level selection shown.
            CMenuSystem.Instance.LastLevelSelectMenu = CMenuSystem.LevelSelectMenu.SelectLevel;

            if (replayLevelLevelTopItem > 0)
                scGenericList.ScrollDown(replayLevelLevelTopItem);
        }

        /// <summary>
        /// Opens the custom campaign list, restoring the saved scroll row.
        /// </summary>
        private void ShowCustomCampaignSelectionMenu()
        {
            // The names are loaded once and kept in static fields, so campaigns added later do not
            // appear in the list until restart.
            if (campaignFilenames == null)
                CGame.Instance.GetCustomCampaignNames(out campaignFilenames, out campaignNames);
            
            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;
            
            scGenericList.Items = campaignNames;
            scGenericList.BackButtonPressed += new CGenericListMenu.BackPressedHandler(OnCustomCampaignBackPressed);
            scGenericList.ListButtonPressed += new CGenericListMenu.ListButtonPressedHandler(OnCustomCampaignListItemPressed);
            scGenericList.SetAsCurrentMenu();

            if (customCampaignTopItem > 0)
                scGenericList.ScrollDown(customCampaignTopItem);
        }

        /// <summary>
        /// Opens the custom level list, restoring the saved scroll row, and records it as the last
        /// level selection.
        /// </summary>
        private void ShowCustomLevelSelectionMenu()
        {
            // Loaded once, like the campaign names; both arrays must stay the same length and
            // order because a list index picks the file.
            if (levelFilenames == null)
                CGame.Instance.GetCustomLevelNames(out levelFilenames, out levelNames);

            CGenericListMenu scGenericList = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;
            
            scGenericList.Items = levelNames;
            scGenericList.BackButtonPressed += new CGenericListMenu.BackPressedHandler(OnCustomLevelBackPressed);
            scGenericList.ListButtonPressed += new CGenericListMenu.ListButtonPressedHandler(OnCustomLevelListItemPressed);
            scGenericList.SetAsCurrentMenu();

            CMenuSystem.Instance.LastLevelSelectMenu = CMenuSystem.LevelSelectMenu.CustomLevel;

            if (customLevelTopItem > 0)
                scGenericList.ScrollDown(customLevelTopItem);
        }

        /// <summary>
        /// Typed copy of the config passed to the base constructor, giving access to the cached
        /// buttons.
        /// </summary>
        private CMainMenuConfig menuConfig = null;
        private CLabelMenuItemConfig mainMenuLabelConfig = null;
        private CLabelMenuItem version = null;
        /// <summary>
        /// Captured in Init; used by Activated to disable the custom buttons.
        /// </summary>
        private bool noCustomCampaigns = false;
        private bool noCustomLevels = false;

        /// <summary>
        /// Parallel arrays filled on first use; each filename index matches the display name at the
        /// same index.
        /// </summary>
        private static string[] campaignFilenames = null;
        private static string[] campaignNames = null;
        private static string[] levelFilenames = null;
        private static string[] levelNames = null;

        /// <summary>
        /// Zero-based area chosen in the replay area list; the level list and its handler read it.
        /// </summary>
        private static int replayLevelAreaIndex = 0;
        /// <summary>
        /// Scroll rows saved from the shared list, so each list reopens where it was left.
        /// </summary>
        private static int replayLevelLevelTopItem = 0;
        private static int replayLevelAreaTopItem = 0;
        private static int customLevelTopItem = 0;
        private static int customCampaignTopItem = 0;

        /// <summary>
        /// True while a custom campaign is loaded; chooses the reduced layout in Activated.
        /// </summary>
        private static bool customCampaignMenu = false;
        /// <summary>
        /// Campaign archive saved while a custom level uses the resource manager; null when nothing
        /// is saved.
        /// </summary>
        private static string saveCampaignDataArchiveFile = null;
    };

    /// <summary>
    /// Describes the main menu: resource names and positions for the background and each button,
    /// plus the objects loaded from them.
    /// </summary>
    public class CMainMenuConfig : CMenuConfig
    {
        /// <summary>
        /// Names resolved through the resource manager; a null name leaves its cached object null.
        /// </summary>
        public string Background = null;
        public string Play = null;
        public CPoint PlayPosition;
        public string Replay = null;
        public CPoint ReplayPosition;
        public string CustomCampaign = null;
        public CPoint CustomCampaignPosition;
        public string CustomLevel = null;
        public CPoint CustomLevelPosition;
        public string Options = null;
        public CPoint OptionsPosition;
        public string Credits = null;
        public CPoint CreditsPosition;
        public string Exit = null;
        public CPoint ExitPosition;
        public string Back = null;
        public CPoint BackPosition;

        // Stuff for caching.
        internal CBitmap cBackground = null;
        /// <summary>
        /// Buttons built from the named item configs; the cast requires each config to create a
        /// CBitmapButton.
        /// </summary>
        internal CBitmapButton cPlay = null;
        internal CBitmapButton cReplay = null;
        internal CBitmapButton cCustomCampaign = null;
        internal CBitmapButton cCustomLevel = null;
        internal CBitmapButton cOptions = null;
        internal CBitmapButton cCredits = null;
        internal CBitmapButton cExit = null;
        internal CBitmapButton cBack = null;

        /// <summary>
        /// Writes a template config with every resource name filled in and every position at (0,
        /// 0).
        /// </summary>
        public static void SaveDefault(string filename)
        {
            CMainMenuConfig config = new CMainMenuConfig();

            config.Background = "Background.bmp";
            config.Play = "Play.xml.txt";
            config.PlayPosition = new CPoint(0, 0);
            config.Replay = "Replay.xml.txt";
            config.ReplayPosition = new CPoint(0, 0);
            config.CustomCampaign = "CustomCampaign.xml.txt";
            config.CustomCampaignPosition = new CPoint(0, 0);
            config.CustomLevel = "CustomLevel.xml.txt";
            config.CustomLevelPosition = new CPoint(0, 0);
            config.Options = "Options.xml.txt";
            config.OptionsPosition = new CPoint(0, 0);
            config.Credits = "Credits.xml.txt";
            config.CreditsPosition = new CPoint(0, 0);
            config.Exit = "Exit.xml.txt";
            config.ExitPosition = new CPoint(0, 0);
            config.Back = "Back.xml.txt";
            config.BackPosition = new CPoint(0, 0);

            Cavemen.Engine.SimpleXmlSerializer.Serialize(config, filename);
        }

        /// <summary>
        /// Builds the menu; the cached buttons must already exist, because the CMainMenu
        /// constructor uses them.
        /// </summary>
        public override CMenu CreateMenu()
        {
            return new CMainMenu(this);
        }

        /// <summary>
        /// Resolves each non-null name into a bitmap or a button; a config that creates anything
        /// other than a CBitmapButton throws InvalidCastException at the cast.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager)
        {
            if (Background != null)
                cBackground = resourceManager.GetMenuBitmap(Background);
            if (Play != null)
                cPlay = (CBitmapButton)(resourceManager.GetMenuItemConfig(Play).CreateMenuItem());
            if (Replay != null)
                cReplay = (CBitmapButton)(resourceManager.GetMenuItemConfig(Replay).CreateMenuItem());
            if (CustomCampaign != null)
                cCustomCampaign = (CBitmapButton)(resourceManager.GetMenuItemConfig(CustomCampaign).CreateMenuItem());
            if (CustomLevel != null)
                cCustomLevel = (CBitmapButton)(resourceManager.GetMenuItemConfig(CustomLevel).CreateMenuItem());
            if (Options != null)
                cOptions = (CBitmapButton)(resourceManager.GetMenuItemConfig(Options).CreateMenuItem());
            if (Credits != null)
                cCredits = (CBitmapButton)(resourceManager.GetMenuItemConfig(Credits).CreateMenuItem());
            if (Exit != null)
                cExit = (CBitmapButton)(resourceManager.GetMenuItemConfig(Exit).CreateMenuItem());
            if (Back != null)
                cBack = (CBitmapButton)(resourceManager.GetMenuItemConfig(Back).CreateMenuItem());
        }

        /// <summary>
        /// Registers the cached objects back with the resource manager under their original names,
        /// using each button's item config, and skips any that were not cached.
        /// </summary>
        internal override void AddCachedResources(CResourceManager resourceManager)
        {
            if (cBackground != null)
                resourceManager.AddUniqueMenuBitmap(Background, cBackground);
            if (cPlay != null)
                resourceManager.AddUniqueMenuItemConfig(Play, cPlay.MenuItemConfigRef);
            if (cReplay != null)
                resourceManager.AddUniqueMenuItemConfig(Replay, cReplay.MenuItemConfigRef);
            if (cCustomCampaign != null)
                resourceManager.AddUniqueMenuItemConfig(CustomCampaign, cCustomCampaign.MenuItemConfigRef);
            if (cCustomLevel != null)
                resourceManager.AddUniqueMenuItemConfig(CustomLevel, cCustomLevel.MenuItemConfigRef);
            if (cOptions != null)
                resourceManager.AddUniqueMenuItemConfig(Options, cOptions.MenuItemConfigRef);
            if (cCredits != null)
                resourceManager.AddUniqueMenuItemConfig(Credits, cCredits.MenuItemConfigRef);
            if (cExit != null)
                resourceManager.AddUniqueMenuItemConfig(Exit, cExit.MenuItemConfigRef);
            if (cBack != null)
                resourceManager.AddUniqueMenuItemConfig(Back, cBack.MenuItemConfigRef);
        }
    };
}
