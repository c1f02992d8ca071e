/*
 * Builds the screen shown after a level ends. The config type names bitmaps and menu-item files
 * with their positions, loads them into cached fields in CacheResources, and hands itself to
 * CLevelSummary, whose Init places those shared items once. Each activation reads the finished
 * level's details and result. If the level has an outro and was passed, the slideshow plays first;
 * then the counts, background, sound and button states are filled in. The buttons restart,
 * advance, skip or leave the level; all but Replay reset the world's replay count, which Replay
 * raises and which decides when skipping is offered.
 */
using Cavemen.Engine;

namespace Cavemen {
    /// <summary>
    /// Holds the file names and positions read from the serialized config, plus the c-prefixed
    /// fields that CacheResources fills from them; each c field stays null when its name is null.
    /// </summary>
    public class CLevelSummaryConfig : CMenuConfig {

        /// <summary>
        /// Activated shows the success background when the level result allows moving on and the
        /// failure background otherwise.
        /// </summary>
        public string BackgroundSuccess = null;
        public string BackgroundFailure = null;

        public string Replay = null;
        public CPoint ReplayPosition;
        public string NextLevel = null;
        public CPoint NextLevelPosition;
        public string SkipLevel = null;
        public CPoint SkipLevelPosition;
        /// <summary>
        /// Names a label item config, not a button; Init builds its own label from it to show how
        /// many more attempts remain before skipping is allowed.
        /// </summary>
        public string SkipLevelRepeatsText = null;
        public string MainMenu = null;
        public CPoint MainMenuPosition;

        public string TotalCavemenImage = null;
        public CPoint TotalCavemenImagePosition;
        public string MustSurviveImage = null;
        public CPoint MustSurviveImagePosition;
        public string SurvivedImage = null;
        public CPoint SurvivedImagePosition;

        public string TotalCavemen = null;
        public CPoint TotalCavemenPosition;
        public string MustSurvive = null;
        public CPoint MustSurvivePosition;
        public string Survived = null;
        public CPoint SurvivedPosition;

        public string LevelName = null;
        public CPoint LevelNamePosition;
        public string Area = null;
        public CPoint AreaPosition;

        internal CBitmap cBackgroundSuccess = null;
        internal CBitmap cBackgroundFailure = null;

        internal CBitmapButton cReplay = null;
        internal CBitmapButton cNextLevel = null;
        internal CBitmapButton cSkipLevel = null;
        /// <summary>
        /// Kept as a config rather than an item because CLevelSummary.Init creates the label from
        /// it.
        /// </summary>
        internal CLabelMenuItemConfig cSkipLevelRepeatsText = null;
        internal CBitmapButton cMainMenu = null;

        internal CImageMenuItem cTotalCavemenImage = null;
        internal CImageMenuItem cMustSurviveImage = null;
        internal CImageMenuItem cSurvivedImage = null;

        internal CLabelMenuItem cTotalCavemen = null;
        internal CLabelMenuItem cMustSurvive = null;
        internal CLabelMenuItem cSurvived = null;

        internal CLabelMenuItem cLevelName = null;
        /// <summary>
        /// Second label made from the LevelName config, placed one line below cLevelName to take
        /// any wrapped part of the level name.
        /// </summary>
        internal CLabelMenuItem cLevelNameWrap = null;
        internal CLabelMenuItem cArea = null;

        /// <summary>
        /// Writes to filename a config with fixed default file names and every position at (0, 0).
        /// </summary>
        public static void SaveDefault(string filename) {
            CLevelSummaryConfig config = new CLevelSummaryConfig();

            config.BackgroundSuccess = "BackgroundSuccess.bmp"; 
            config.BackgroundFailure = "BackgroundFailure.bmp"; 

            config.Replay = "Replay.xml.txt"; 
            config.ReplayPosition = new CPoint(0, 0); 
            config.NextLevel = "NextLevel.xml.txt"; 
            config.NextLevelPosition = new CPoint(0, 0); 
            config.SkipLevel = "SkipLevel.xml.txt";
            config.SkipLevelPosition = new CPoint(0, 0);
            config.SkipLevelRepeatsText = "SkipText.xml.txt"; 
            config.MainMenu = "MainMenu.xml.txt"; 
            config.MainMenuPosition = new CPoint(0, 0); 

            config.TotalCavemenImage = "TotalCavemenImage.bmp"; 
            config.TotalCavemenImagePosition = new CPoint(0, 0); 
            config.MustSurviveImage = "MustSurviveImage.bmp";
            config.MustSurviveImagePosition = new CPoint(0, 0); 
            config.SurvivedImage = "SurvivedImage.bmp";
            config.SurvivedImagePosition = new CPoint(0, 0); 

            config.TotalCavemen = "TotalCavemen.xml.txt";
            config.TotalCavemenPosition = new CPoint(0, 0);
            config.MustSurvive = "MustSurvive.xml.txt";
            config.MustSurvivePosition = new CPoint(0, 0);
            config.Survived = "Survived.xml.txt";
            config.SurvivedPosition = new CPoint(0, 0);

            config.LevelName = "LevelName.xml.txt"; 
            config.LevelNamePosition = new CPoint(0, 0); 
            config.Area = "Area.xml.txt";
            config.AreaPosition = new CPoint(0, 0); 

            Engine.SimpleXmlSerializer.Serialize(config, filename);
        }

        /// <summary>
        /// The menu's Init reads the cached fields, so CacheResources must have run before this is
        /// called.
        /// </summary>
        public override CMenu CreateMenu() {
            return new CLevelSummary(this);
        }

        /// <summary>
        /// Buttons and count labels are built from their item configs with direct casts, so a
        /// config of another item type throws InvalidCastException; the repeats text uses as and
        /// stays null instead. Buttons and images get auto transparency.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager) {
            if (BackgroundSuccess != null) {
                cBackgroundSuccess = resourceManager.GetMenuBitmap(BackgroundSuccess);
            }
            if (BackgroundFailure != null) {
                cBackgroundFailure = resourceManager.GetMenuBitmap(BackgroundFailure);
            }
         
            if (Replay != null) {
                cReplay = (CBitmapButton)resourceManager.GetMenuItemConfig(Replay).CreateMenuItem();
                cReplay.UseAutoTransparency = true;
            }
            if (NextLevel != null) {
                cNextLevel = (CBitmapButton)resourceManager.GetMenuItemConfig(NextLevel).CreateMenuItem();
                cNextLevel.UseAutoTransparency = true;
            }
            if (SkipLevel != null) {
                cSkipLevel = (CBitmapButton)resourceManager.GetMenuItemConfig(SkipLevel).CreateMenuItem();
                cSkipLevel.UseAutoTransparency = true;
            }
            if (SkipLevelRepeatsText != null) {
                cSkipLevelRepeatsText = resourceManager.GetMenuItemConfig(SkipLevelRepeatsText) as CLabelMenuItemConfig;
            }
            if (MainMenu != null) {
                cMainMenu = (CBitmapButton)resourceManager.GetMenuItemConfig(MainMenu).CreateMenuItem();
                cMainMenu.UseAutoTransparency = true;
            }
           
            if (TotalCavemenImage != null) {
                cTotalCavemenImage = new CImageMenuItem(resourceManager.GetMenuBitmap(TotalCavemenImage));
                cTotalCavemenImage.UseAutoTransparency = true;
            }
            if (MustSurviveImage != null) {
                cMustSurviveImage = new CImageMenuItem(resourceManager.GetMenuBitmap(MustSurviveImage));
                cMustSurviveImage.UseAutoTransparency = true;
            }
            if (SurvivedImage != null) {
                cSurvivedImage = new CImageMenuItem(resourceManager.GetMenuBitmap(SurvivedImage));
                cSurvivedImage.UseAutoTransparency = true;
            }
           
            if (TotalCavemen != null) {
                cTotalCavemen = (CLabelMenuItem)resourceManager.GetMenuItemConfig(TotalCavemen).CreateMenuItem();
            }
            if (MustSurvive != null) {
                cMustSurvive = (CLabelMenuItem)resourceManager.GetMenuItemConfig(MustSurvive).CreateMenuItem();
            }
            if (Survived != null) {
                cSurvived = (CLabelMenuItem)resourceManager.GetMenuItemConfig(Survived).CreateMenuItem();
            }
           
            // Two items come from one config: the second is the wrap line that Init places under
            // the first.
            if (LevelName != null) {
                CMenuItemConfig itemConfig = resourceManager.GetMenuItemConfig(LevelName);
                cLevelName = itemConfig.CreateMenuItem() as CLabelMenuItem;
                cLevelNameWrap = itemConfig.CreateMenuItem() as CLabelMenuItem;
            }
            if (Area != null) {
                cArea = (CLabelMenuItem)resourceManager.GetMenuItemConfig(Area).CreateMenuItem();
            }
        }

        /// <summary>
        /// Registers each cached resource back under its file name, skipping any that was not
        /// loaded; buttons and labels go in through their MenuItemConfigRef. cLevelNameWrap is not
        /// registered on its own, since it came from the same config name as cLevelName.
        /// </summary>
        internal override void AddCachedResources(CResourceManager resourceManager) {
            if (cBackgroundSuccess != null) {
                resourceManager.AddUniqueMenuBitmap(BackgroundSuccess, cBackgroundSuccess);
            }
            if (cBackgroundFailure != null) {
                resourceManager.AddUniqueMenuBitmap(BackgroundFailure, cBackgroundFailure);
            }
            
            if (cReplay != null) {
                resourceManager.AddUniqueMenuItemConfig(Replay, cReplay.MenuItemConfigRef);
            }
            if (cNextLevel != null) {
                resourceManager.AddUniqueMenuItemConfig(NextLevel, cNextLevel.MenuItemConfigRef);
            }
            if (cSkipLevel != null) {
                resourceManager.AddUniqueMenuItemConfig(SkipLevel, cSkipLevel.MenuItemConfigRef);
            }
            if (cSkipLevelRepeatsText != null) {
                resourceManager.AddUniqueMenuItemConfig(SkipLevelRepeatsText, cSkipLevelRepeatsText);
            }
            if (cMainMenu != null) {
                resourceManager.AddUniqueMenuItemConfig(MainMenu, cMainMenu.MenuItemConfigRef);
            }
            
            if (cTotalCavemenImage != null) {
                resourceManager.AddUniqueMenuBitmap(TotalCavemenImage, cTotalCavemenImage.Image);
            }
            if (cMustSurviveImage != null) {
                resourceManager.AddUniqueMenuBitmap(MustSurviveImage, cMustSurviveImage.Image);
            }
            if (cSurvivedImage != null) {
                resourceManager.AddUniqueMenuBitmap(SurvivedImage, cSurvivedImage.Image);
            }
            
            if (cTotalCavemen != null) {
                resourceManager.AddUniqueMenuItemConfig(TotalCavemen, cTotalCavemen.MenuItemConfigRef);
            }
            if (cMustSurvive != null) {
                resourceManager.AddUniqueMenuItemConfig(MustSurvive, cMustSurvive.MenuItemConfigRef);
            }
            if (cSurvived != null) {
                resourceManager.AddUniqueMenuItemConfig(Survived, cSurvived.MenuItemConfigRef);
            }
           
            if (cLevelName != null) {
                resourceManager.AddUniqueMenuItemConfig(LevelName, cLevelName.MenuItemConfigRef);
            }
            if (cArea != null) {
                resourceManager.AddUniqueMenuItemConfig(Area, cArea.MenuItemConfigRef);
            }
        }
    }

    public class CLevelSummary : CMenu {

        /// <summary>
        /// Attempts needed before Skip is enabled on a failed campaign level; the attempt just
        /// finished counts, so with 4 Skip appears once ReplayCount reaches 3.
        /// </summary>
        public const int MINIMUM_SKIP_REPEATS = 4;

        private CLevelSummaryConfig menuConfig = null;
        private CLevelConfig levelConfig = null;
        /// <summary>
        /// Set when the outro slideshow starts, so the reactivation that follows the slideshow
        /// shows the summary instead of replaying it; the summary path clears it again.
        /// </summary>
        private bool playedOutroSlideshow = false;
        /// <summary>
        /// Shows the remaining attempts before Skip, centred on the skip button.
        /// </summary>
        private CLabelMenuItem repeatsLeftLabel = null;


        public CLevelSummary(CLevelSummaryConfig menuConfig)
            : base(menuConfig) {
            this.menuConfig = menuConfig;
            Init();
        }

        /// <summary>
        /// Places the shared items once per menu instance. It dereferences the cached config fields
        /// without null checks, so every field used here must have been loaded.
        /// </summary>
        private void Init() {
            AddMenuItem(menuConfig.cReplay);
            menuConfig.cReplay.Position = menuConfig.ReplayPosition;
            menuConfig.cReplay.Action += new CButtonMenuItem.ActionHandler(OnReplayPressed);

            AddMenuItem(menuConfig.cNextLevel);
            menuConfig.cNextLevel.Position = menuConfig.NextLevelPosition;
            menuConfig.cNextLevel.Action += new CButtonMenuItem.ActionHandler(OnNextLevelPressed);

            AddMenuItem(menuConfig.cSkipLevel);
            menuConfig.cSkipLevel.Position = menuConfig.SkipLevelPosition;
            menuConfig.cSkipLevel.Action += new CButtonMenuItem.ActionHandler(OnSkipLevelPressed);

            repeatsLeftLabel = new CLabelMenuItem(menuConfig.cSkipLevelRepeatsText);
            AddMenuItem(repeatsLeftLabel);
            // A one-character text gives a single line's height: with a skip button at Y 100 and
            // height 40 and a label height of 16, Y becomes 100 + (40 - 16) / 2 = 112. X is set in
            // Activated once the real text is known.
            repeatsLeftLabel.Text = "I";
            repeatsLeftLabel.Position = new System.Drawing.Point(0, menuConfig.cSkipLevel.Position.Y +
                (menuConfig.cSkipLevel.Size.Height - repeatsLeftLabel.Size.Height) / 2);
            repeatsLeftLabel.Visible = false;
            repeatsLeftLabel.Text = "";
            MoveForward(repeatsLeftLabel);

            // In test-level mode there is no main menu button, and nothing else in this class
            // reads cMainMenu.
            if (CGame.Instance.GameConfig.TestLevel == null) {
                AddMenuItem(menuConfig.cMainMenu);
                menuConfig.cMainMenu.Position = menuConfig.MainMenuPosition;
                menuConfig.cMainMenu.Action += new CButtonMenuItem.ActionHandler(OnMainMenuPressed);
            }

            menuConfig.cTotalCavemenImage.Position = menuConfig.TotalCavemenImagePosition;
            AddMenuItem(menuConfig.cTotalCavemenImage);
            menuConfig.cMustSurviveImage.Position = menuConfig.MustSurviveImagePosition;
            AddMenuItem(menuConfig.cMustSurviveImage);
            menuConfig.cSurvivedImage.Position = menuConfig.SurvivedImagePosition;
            AddMenuItem(menuConfig.cSurvivedImage);

            menuConfig.cTotalCavemen.Position = menuConfig.TotalCavemenPosition;
            AddMenuItem(menuConfig.cTotalCavemen);
            menuConfig.cMustSurvive.Position = menuConfig.MustSurvivePosition;
            AddMenuItem(menuConfig.cMustSurvive);
            menuConfig.cSurvived.Position = menuConfig.SurvivedPosition;
            AddMenuItem(menuConfig.cSurvived);

            menuConfig.cLevelName.Position = menuConfig.LevelNamePosition;
            AddMenuItem(menuConfig.cLevelName);
            // A one-character text gives one line's height, so the wrap label sits just below it:
            // with the name at Y 50 and height 20, the wrap goes to Y 70. Both texts are cleared
            // until Activated fills them.
            menuConfig.cLevelName.Text = "I";
            System.Drawing.Point pos = menuConfig.cLevelName.Position;
            pos.Y += menuConfig.cLevelName.Size.Height;
            menuConfig.cLevelNameWrap.Position = pos;
            AddMenuItem(menuConfig.cLevelNameWrap);
            menuConfig.cLevelNameWrap.Text = "";
            menuConfig.cLevelName.Text = "";
            menuConfig.cArea.Position = menuConfig.AreaPosition;
            AddMenuItem(menuConfig.cArea);
        }

        /// <summary>
        /// Runs every time the summary becomes current, including the return from the outro
        /// slideshow; either the outro path or the summary path runs, then base.Activated.
        /// </summary>
        internal override void Activated() {
            CLevelDetails levelDetails = CGame.Instance.World.LevelDetails;

            levelConfig = CGame.Instance.ResourceManager.GetLevelConfigUnmanagedChecked(levelDetails.LevelFilename);

            // The outro plays only for a passed level that has one, and only once per visit: the
            // flag is set here and cleared by the summary path after the slideshow hands control
            // back.
            if (levelConfig.Outro != null && CGame.Instance.World.LevelResult.CanMoveOn() && !playedOutroSlideshow) {
                CCampaignConfig campaign = CGame.Instance.Campaign;
                // Reaching the last level of the last area counts as finishing the campaign. The -1
                // checks keep out levels that are not part of the campaign.
                if (levelDetails.LevelAreaNumber != -1 && levelDetails.LevelNumber != -1 &&
                    levelDetails.LevelAreaNumber == campaign.Areas.Length && 
                    levelDetails.LevelNumber == campaign.Areas[campaign.Areas.Length - 1].Levels.Length) {
                        CGame.Instance.SoundSystem.MenuSounds.Play(
                            (int)PredefinedMenuSounds.Sounds.CampaignComplete, true);
                }
                // The end handler is attached before switching menus so OnSlideshowEnd can bring
                // this menu back; it detaches itself there.
                CMenuSystem.Instance.DrawHourGlass();
                CSlide[] slides = CGame.Instance.ResourceManager.GetSlideArray(levelConfig.Outro, null);
                CSlideshow slideshow = CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance;
                slideshow.SlideshowEnd += new CSlideshow.SlideshowEndHandler(OnSlideshowEnd);
                slideshow.Slides = slides;
                slideshow.SetAsCurrentMenu();
                playedOutroSlideshow = true;
            } else {
                playedOutroSlideshow = false;
                // Numbers below 1 leave the area label empty; otherwise area 2, level 3 gives the
                // string form of Areas[1] followed by ", Level 3".
                if (levelDetails.LevelNumber < 1 || levelDetails.LevelAreaNumber < 1) {
                    menuConfig.cArea.Text = null;
                } else {
                    menuConfig.cArea.Text = CGame.Instance.Campaign.Areas[levelDetails.LevelAreaNumber - 1]
                        + ", Level " + levelDetails.LevelNumber;
                }

                // The level name is handed to both name labels along with the camera width.
                CLevelIntroduction.SetTextWrap(menuConfig.cLevelName, menuConfig.cLevelNameWrap, levelConfig.LevelName, CGame.Instance.RenderSystem.Camera.Size.Width, true);
                menuConfig.cMustSurvive.Text = levelConfig.Survivors.ToString();
                menuConfig.cSurvived.Text = CGame.Instance.World.LevelResult.TotalSurvived.ToString();
                menuConfig.cTotalCavemen.Text = levelConfig.TotalCavemen.ToString();

                bool canMoveOn = CGame.Instance.World.LevelResult.CanMoveOn();

                if (canMoveOn) {
                    Background = menuConfig.cBackgroundSuccess;
                    menuConfig.cSurvived.TextColor = System.Drawing.Color.Yellow;

                    CCampaignConfig campaign = CGame.Instance.Campaign;
                    // The campaign-complete sound plays here only when there is no outro, because
                    // the outro path already played it before the slideshow.
                    if (levelDetails.LevelAreaNumber != -1 && levelDetails.LevelNumber != -1 &&
                        levelDetails.LevelAreaNumber == campaign.Areas.Length &&
                        levelDetails.LevelNumber == campaign.Areas[campaign.Areas.Length - 1].Levels.Length &&
                        levelConfig.Outro == null) {
                            CGame.Instance.SoundSystem.MenuSounds.Play(
                                (int)PredefinedMenuSounds.Sounds.CampaignComplete, true);
                    } else {
                        CGame.Instance.SoundSystem.MenuSounds.Play(
                            (int)PredefinedMenuSounds.Sounds.LevelSuccess, true);
                    }
                } else {
                    Background = menuConfig.cBackgroundFailure;
                    menuConfig.cSurvived.TextColor = System.Drawing.Color.Red;
                    CGame.Instance.SoundSystem.MenuSounds.Play(
                        (int)PredefinedMenuSounds.Sounds.LevelFailure, true);
                }

                // In test-level mode Next shows but is disabled and Skip is hidden. Next is
                // offered when the campaign is finished and this is a campaign level, when the
                // current level was just passed, or when a campaign level that is not the current
                // one was played. Otherwise Replay is highlighted and Skip depends on the attempt
                // count.
                if (CGame.Instance.GameConfig.TestLevel != null) {
                    menuConfig.cNextLevel.SetState(CButtonMenuItem.State.Disabled);
                    menuConfig.cNextLevel.Visible = true;
                    menuConfig.cSkipLevel.SetState(CButtonMenuItem.State.Disabled);
                    menuConfig.cSkipLevel.Visible = false;
                    menuConfig.cReplay.SetState(CButtonMenuItem.State.Highlighted);
                } else if ((CGame.Instance.CampaignCompleted && levelDetails.LevelNumber != -1) ||
                    (levelDetails.CurrentLevel && canMoveOn) ||
                    (!levelDetails.CurrentLevel && levelDetails.LevelNumber != -1)) {
                    menuConfig.cNextLevel.SetState(CButtonMenuItem.State.Highlighted);
                    menuConfig.cNextLevel.Visible = true;
                    repeatsLeftLabel.Visible = false;
                    menuConfig.cSkipLevel.SetState(CButtonMenuItem.State.Disabled);
                    menuConfig.cSkipLevel.Visible = false;
                } else {
                    menuConfig.cNextLevel.SetState(CButtonMenuItem.State.Disabled);
                    menuConfig.cNextLevel.Visible = true;
                    menuConfig.cReplay.SetState(CButtonMenuItem.State.Highlighted);
                    if (levelDetails.LevelNumber != -1) {
                        // ReplayCount counts replays, so + 1 includes the attempt just finished.
                        // With ReplayCount 1 the label reads "2 more attempts", with 2 it reads "1
                        // more attempt" without the s, and from 3 on Skip is enabled.
                        if (CWorld.Instance.ReplayCount + 1 >= MINIMUM_SKIP_REPEATS) {
                            repeatsLeftLabel.Visible = false;
                            menuConfig.cSkipLevel.SetState(CButtonMenuItem.State.Default);
                            menuConfig.cSkipLevel.Visible = true;
                        } else {
                            repeatsLeftLabel.Visible = true;
                            int numRepeats = MINIMUM_SKIP_REPEATS - CWorld.Instance.ReplayCount - 1;
                            string text = "" + numRepeats + " more attempt";
                            if (numRepeats > 1) {
                                text += "s";
                            }
                            repeatsLeftLabel.Text = text;
                            // Centred horizontally on the skip button now that the text width is
                            // known: button X 60, width 80 and label width 50 give 60 + 15 = 75; Y
                            // keeps the value set in Init.
                            repeatsLeftLabel.Position = new System.Drawing.Point(menuConfig.cSkipLevel.Position.X +
                                (menuConfig.cSkipLevel.Size.Width - repeatsLeftLabel.Size.Width) / 2,
                                repeatsLeftLabel.Position.Y);
                            menuConfig.cSkipLevel.SetState(CButtonMenuItem.State.Disabled);
                            menuConfig.cSkipLevel.Visible = true;
                        }
                    } else {
                        repeatsLeftLabel.Visible = false;
                        menuConfig.cSkipLevel.SetState(CButtonMenuItem.State.Disabled);
                        menuConfig.cSkipLevel.Visible = false;
                    }
                }

                // Campaign progress moves forward here, and CurrentLevel is cleared so the Next
                // and Skip handlers do not increment it a second time.
                if (canMoveOn && levelDetails.CurrentLevel) {
                    CGame.Instance.IncrementCurrentLevel();
                    levelDetails.CurrentLevel = false;
                }
            }

            base.Activated();
        }

        internal override void Deactivated() {
            base.Deactivated();
        }

        /// <summary>
        /// Restarts the same level and counts one more replay toward the skip threshold.
        /// </summary>
        private void OnReplayPressed(CButtonMenuItem item) {
            CLevelDetails levelDetails = CGame.Instance.World.LevelDetails;
            CMenuSystem.Instance.StartLevel(levelDetails);
            CWorld.Instance.ReplayCount++;
        }

        /// <summary>
        /// Increments progress only if Activated did not already. The details are copied into the
        /// introduction menu's own object and advanced there. Landing on area 1, level 1 is treated
        /// as the end of the campaign: custom campaigns go to the main menu, others to the credits.
        /// The replay count restarts for the next level.
        /// </summary>
        private void OnNextLevelPressed(CButtonMenuItem item) {
            if (CWorld.Instance.LevelDetails.CurrentLevel) {
                CGame.Instance.IncrementCurrentLevel();
            }
            CLevelIntroduction levelIntroduction = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;
            levelIntroduction.LevelDetails.CopyFrom(CWorld.Instance.LevelDetails);
            CGame.Instance.AdvanceLevel(levelIntroduction.LevelDetails);
            if (levelIntroduction.LevelDetails.LevelAreaNumber == 1 && levelIntroduction.LevelDetails.LevelNumber == 1) {
                if (CGame.Instance.PlayingCustomCampaign) {
                    CMenuSystem.Instance.GlobalMenuRegistry.MainMenuInstance.SetAsCurrentMenu();
                } else {
                    CMenuSystem.Instance.GlobalMenuRegistry.CreditsMenuInstance.SetAsCurrentMenu();
                }
            } else {
                levelIntroduction.SetAsCurrentMenu();
            }
            CWorld.Instance.ReplayCount = 0;
        }

        /// <summary>
        /// Same advance as Next, but always goes to the introduction, with no end-of-campaign
        /// check.
        /// </summary>
        private void OnSkipLevelPressed(CButtonMenuItem item) {
            if (CWorld.Instance.LevelDetails.CurrentLevel) {
                CGame.Instance.IncrementCurrentLevel();
            }
            CLevelIntroduction levelIntroduction = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;
            levelIntroduction.LevelDetails.CopyFrom(CWorld.Instance.LevelDetails);
            CGame.Instance.AdvanceLevel(levelIntroduction.LevelDetails);
            levelIntroduction.SetAsCurrentMenu();
            CWorld.Instance.ReplayCount = 0;
        }

        /// <summary>
        /// Leaves the level; the replay count resets so a later attempt starts counting from zero.
        /// </summary>
        private void OnMainMenuPressed(CButtonMenuItem item) {
            CMenuSystem.Instance.ActivateLastLevelSelectMenu();
            CWorld.Instance.ReplayCount = 0;
        }

        /// <summary>
        /// Detaching with a new delegate removes the one added, since delegates compare by target
        /// and method; without this each outro would add another handler. SetAsCurrentMenu
        /// reactivates this menu, and with playedOutroSlideshow set, Activated now shows the
        /// summary.
        /// </summary>
        private void OnSlideshowEnd(CSlideshow.SlideshowEndCondition condition) {
            CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance.Slides = null;
            CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance.SlideshowEnd -= new CSlideshow.SlideshowEndHandler(OnSlideshowEnd);
            // Return after slideshow to level summary
            SetAsCurrentMenu();
        }
    }
}
