/*
 * Describes the in-game interface menu as serializable data: public fields hold file names,
 * positions and colors, and matching internal fields hold the bitmaps, label config and button
 * items loaded from those names. SaveDefault writes an instance with default file names.
 * CacheResources turns each non-null name into a loaded object through the resource manager, and
 * AddCachedResources hands those objects back to a resource manager under the same names.
 * CacheResources has to run first, because AddCachedResources only registers the fields it filled
 * in. CreateMenu wraps this config in a CUserInterfaceMenu.
 */
using System;

namespace Cavemen
{
    #region The User Interface Menu

    /// <summary>
    /// The public fields carry the data that SaveDefault writes out; the internal c-prefixed fields
    /// start null and are filled only by CacheResources.
    /// </summary>
    [Serializable()]
    public class CUserInterfaceMenuConfig : CMenuConfig
    {
        /// <summary>
        /// The only field here with a non-null starting value; SaveDefault does not touch it, so
        /// the default instance it serializes holds (0, 240).
        /// </summary>
        public CPoint TopLeftMenuPos = new CPoint(0, 240);

        /// <summary>
        /// Name of a menu bitmap, loaded with GetMenuBitmap; a null name leaves cBackground null.
        /// </summary>
        public string Background = null;

        // Statusboard
        public string StatusNeutralBackboardImage = null;
        public string StatusSuccessBackboardImage = null;
        public string StatusFailureBackboardImage = null;
        /// <summary>
        /// These positions and the three colors below are plain data: CacheResources and
        /// AddCachedResources leave them alone, and SaveDefault leaves them null.
        /// </summary>
        public CPoint StatusBackboardPos = null;
        public CPoint StatusCavemenRemainPos = null;
        public CPoint StatusCavemenSavedPos = null;
        public CPoint StatusCavemenDeadPos = null;
        public string StatusTextConfig = null; // Upon serialization, should refer to a menu item config of type CLabelMenuItemConfig
        /// <summary>
        /// The three text colors pair with the three backboard states; nothing in this class picks
        /// between them.
        /// </summary>
        public CColor NeutralStatusTextColor = null;
        public CColor SuccessStatusTextColor = null;
        public CColor FailureStatusTextColor = null;

        /// <summary>
        /// Cursor images are loaded as they are, without the transparent-color step that the
        /// backboards get.
        /// </summary>
        public string CursorDefaultImage = null;
        public string CursorHighlightedImage = null;

        /// <summary>
        /// Each button field names a menu item config file; CacheResources builds one button item
        /// per non-null name.
        /// </summary>
        public string MenuButton = null;
        public string PauseButton = null;
        public string PlayButton = null;
        public string FastForwardButton = null;
        public string NormalSpeedButton = null;
        public string ScrollLeftButton = null;
        public string ScrollRightButton = null;
        public string AbilityButtonBlocker = null;
        public string AbilityButtonTunneler = null;
        public string AbilityButtonDigger = null;
        public string AbilityButtonBurrower = null;
        public string AbilityButtonParachuter = null;
        public string AbilityButtonGlider = null;
        public string AbilityButtonClimber = null;
        public string AbilityButtonThrower = null;
        public string AbilityButtonLongJumper = null;
        public string AbilityButtonSlingShotter = null;
        public string AbilityButtonPusher = null;
        public string AbilityButtonExploder = null;

        /// <summary>
        /// Each cached field is paired with the public name it was loaded from, and
        /// AddCachedResources uses that name as its key.
        /// </summary>
        internal Engine.CBitmap cBackground = null;

        // Statusboard
        internal Engine.CBitmap cStatusNeutralBackboardImage = null;
        internal Engine.CBitmap cStatusSuccessBackboardImage = null;
        internal Engine.CBitmap cStatusFailureBackboardImage = null;
        /// <summary>
        /// Stays null when the config found under StatusTextConfig is not a CLabelMenuItemConfig,
        /// because of the as cast in CacheResources.
        /// </summary>
        internal CLabelMenuItemConfig cStatusTextConfig = null;

        internal Engine.CBitmap cCursorDefaultImage = null;
        internal Engine.CBitmap cCursorHighlightedImage = null;

        /// <summary>
        /// Each holds an item built by calling CreateMenuItem on the named config;
        /// AddCachedResources later reaches that config again through MenuItemConfigRef.
        /// </summary>
        internal CButtonMenuItem cMenuButton = null;
        internal CButtonMenuItem cPauseButton = null;
        internal CButtonMenuItem cPlayButton = null;
        internal CButtonMenuItem cFastForwardButton = null;
        internal CButtonMenuItem cNormalSpeedButton = null;
        internal CButtonMenuItem cStartGameButton = null;
        internal CButtonMenuItem cScrollLeftButton = null;
        internal CButtonMenuItem cScrollRightButton = null;
        internal CButtonMenuItem cAbilityButtonBlocker = null;
        internal CButtonMenuItem cAbilityButtonTunneler = null;
        internal CButtonMenuItem cAbilityButtonDigger = null;
        internal CButtonMenuItem cAbilityButtonBurrower = null;
        internal CButtonMenuItem cAbilityButtonParachuter = null;
        internal CButtonMenuItem cAbilityButtonGlider = null;
        internal CButtonMenuItem cAbilityButtonClimber = null;
        internal CButtonMenuItem cAbilityButtonThrower = null;
        internal CButtonMenuItem cAbilityButtonLongJumper = null;
        internal CButtonMenuItem cAbilityButtonSlingShotter = null;
        internal CButtonMenuItem cAbilityButtonPusher = null;
        internal CButtonMenuItem cAbilityButtonExploder = null;

        /// <summary>
        /// Builds a default instance and writes it to filename with SimpleXmlSerializer. The status
        /// board images, text config, positions and colors stay null, so a file made this way has
        /// no status board, and CacheResources skips those entries.
        /// </summary>
        public static void SaveDefault(string filename)
        {
            CUserInterfaceMenuConfig config = new CUserInterfaceMenuConfig();

            config.Background = "Background.bmp";

            config.CursorDefaultImage = "CursorDefault.bmp";
            config.CursorHighlightedImage = "CursorHighlighted.bmp";

            // Button entries name item config files (.xml.txt), not bitmaps; CacheResources
            // resolves them with GetMenuItemConfig.
            config.MenuButton = "MenuButton.xml.txt";
            config.PauseButton = "PauseButton.xml.txt";
            config.PlayButton = "PlayButton.xml.txt";
            config.FastForwardButton = "FastForwardButton.xml.txt";
            config.NormalSpeedButton = "NormalSpeedButton.xml.txt";

            config.ScrollLeftButton = "ScrollLeftButton.xml.txt";
            config.ScrollRightButton = "ScrollRightButton.xml.txt";

            config.AbilityButtonBlocker = "AbilityButtonBlocker.xml.txt";
            config.AbilityButtonTunneler = "AbilityButtonTunneler.xml.txt";
            config.AbilityButtonDigger = "AbilityButtonDigger.xml.txt";
            config.AbilityButtonBurrower = "AbilityButtonBurrower.xml.txt";
            config.AbilityButtonParachuter = "AbilityButtonParachuter.xml.txt";
            config.AbilityButtonGlider = "AbilityButtonGlider.xml.txt";
            config.AbilityButtonClimber = "AbilityButtonClimber.xml.txt";
            config.AbilityButtonThrower = "AbilityButtonThrower.xml.txt";
            config.AbilityButtonLongJumper = "AbilityButtonLongJumper.xml.txt";
            config.AbilityButtonSlingShotter = "AbilityButtonSlingShotter.xml.txt";
            config.AbilityButtonPusher = "AbilityButtonPusher.xml.txt";
            config.AbilityButtonExploder = "AbilityButtonExploder.xml.txt";

            Engine.SimpleXmlSerializer.Serialize(config, filename);
        }

        /// <summary>
        /// Each call builds a new CUserInterfaceMenu around this same config object.
        /// </summary>
        public override CMenu CreateMenu()
        {
            return new CUserInterfaceMenu(this);
        }

        /// <summary>
        /// Loads every resource whose name is set. A null name is skipped, so its cached field
        /// keeps whatever it held before, which is null on a fresh instance. A second call reloads
        /// and replaces every cached object whose name is set.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager)
        {
            // Top level menu - cache all its resources

            if (Background != null) {
                cBackground = resourceManager.GetMenuBitmap(Background);
            }
            if (StatusNeutralBackboardImage != null) {
                cStatusNeutralBackboardImage = resourceManager.GetMenuBitmap(StatusNeutralBackboardImage);
                // Makes the top-left pixel's color transparent across the whole backboard, so the
                // corner pixel must hold the backdrop color. For example, a backboard framed in
                // magenta then shows only its non-magenta parts. Only the three backboards get
                // this step.
                cStatusNeutralBackboardImage.SetTransparentColor(cStatusNeutralBackboardImage.GetPixel(0, 0));
            }
            if (StatusSuccessBackboardImage != null) {
                cStatusSuccessBackboardImage = resourceManager.GetMenuBitmap(StatusSuccessBackboardImage);
                cStatusSuccessBackboardImage.SetTransparentColor(cStatusSuccessBackboardImage.GetPixel(0, 0));
            }
            if (StatusFailureBackboardImage != null) {
                cStatusFailureBackboardImage = resourceManager.GetMenuBitmap(StatusFailureBackboardImage);
                cStatusFailureBackboardImage.SetTransparentColor(cStatusFailureBackboardImage.GetPixel(0, 0));
            }
            if (StatusTextConfig != null) {
                // The as cast yields null instead of throwing when the named config is some other
                // item type.
                cStatusTextConfig = resourceManager.GetMenuItemConfig(StatusTextConfig) as CLabelMenuItemConfig;
            }

            if (CursorDefaultImage != null) {
                cCursorDefaultImage = resourceManager.GetMenuBitmap(CursorDefaultImage);
            }
            if (CursorHighlightedImage != null) {
                cCursorHighlightedImage = resourceManager.GetMenuBitmap(CursorHighlightedImage);
            }

            if (MenuButton != null) {
                // Each button is made in two steps: fetch the named config, then call
                // CreateMenuItem on it. If the created item is not a CButtonMenuItem, the field
                // ends up null. A null config from GetMenuItemConfig would make the CreateMenuItem
                // call throw.
                cMenuButton = resourceManager.GetMenuItemConfig(MenuButton).CreateMenuItem() as CButtonMenuItem;
            }
            if (PauseButton != null) {
                cPauseButton = resourceManager.GetMenuItemConfig(PauseButton).CreateMenuItem() as CButtonMenuItem;
            }
            if (PlayButton != null) {
                cPlayButton = resourceManager.GetMenuItemConfig(PlayButton).CreateMenuItem() as CButtonMenuItem;
            }
            if (FastForwardButton != null) {
                cFastForwardButton = resourceManager.GetMenuItemConfig(FastForwardButton).CreateMenuItem() as CButtonMenuItem;
            }
            if (NormalSpeedButton != null) {
                cNormalSpeedButton = resourceManager.GetMenuItemConfig(NormalSpeedButton).CreateMenuItem() as CButtonMenuItem;
            }

            if (ScrollLeftButton != null) {
                cScrollLeftButton = resourceManager.GetMenuItemConfig(ScrollLeftButton).CreateMenuItem() as CButtonMenuItem;
            }
            if (ScrollRightButton != null) {
                cScrollRightButton = resourceManager.GetMenuItemConfig(ScrollRightButton).CreateMenuItem() as CButtonMenuItem;
            }

            // The twelve ability buttons follow the same pattern, one item per non-null name.
            if (AbilityButtonBlocker != null) {
                cAbilityButtonBlocker = resourceManager.GetMenuItemConfig(AbilityButtonBlocker).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonTunneler != null) {
                cAbilityButtonTunneler = resourceManager.GetMenuItemConfig(AbilityButtonTunneler).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonDigger != null) {
                cAbilityButtonDigger = resourceManager.GetMenuItemConfig(AbilityButtonDigger).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonBurrower != null) {
                cAbilityButtonBurrower = resourceManager.GetMenuItemConfig(AbilityButtonBurrower).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonParachuter != null) {
                cAbilityButtonParachuter = resourceManager.GetMenuItemConfig(AbilityButtonParachuter).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonGlider != null) {
                cAbilityButtonGlider = resourceManager.GetMenuItemConfig(AbilityButtonGlider).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonClimber != null) {
                cAbilityButtonClimber = resourceManager.GetMenuItemConfig(AbilityButtonClimber).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonThrower != null) {
                cAbilityButtonThrower = resourceManager.GetMenuItemConfig(AbilityButtonThrower).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonLongJumper != null) {
                cAbilityButtonLongJumper = resourceManager.GetMenuItemConfig(AbilityButtonLongJumper).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonSlingShotter != null) {
                cAbilityButtonSlingShotter = resourceManager.GetMenuItemConfig(AbilityButtonSlingShotter).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonPusher != null) {
                cAbilityButtonPusher = resourceManager.GetMenuItemConfig(AbilityButtonPusher).CreateMenuItem() as CButtonMenuItem;
            }
            if (AbilityButtonExploder != null) {
                cAbilityButtonExploder = resourceManager.GetMenuItemConfig(AbilityButtonExploder).CreateMenuItem() as CButtonMenuItem;
            }
        }

        /// <summary>
        /// Registers the cached objects with resourceManager, keyed by the name strings they were
        /// loaded from. Only non-null cached fields are added, so a skipped name or a failed cast
        /// contributes nothing. How a repeated name is handled is left to the AddUnique methods.
        /// </summary>
        internal override void AddCachedResources(CResourceManager resourceManager)
        {
            // Top level menu - add all its resources to a resource collection

            if (cBackground != null) {
                // The key is read from the name field at this moment, so changing Background after
                // CacheResources files the old bitmap under the new name.
                resourceManager.AddUniqueMenuBitmap(Background, cBackground);
            }
            if (cStatusNeutralBackboardImage != null) {
                resourceManager.AddUniqueMenuBitmap(StatusNeutralBackboardImage, cStatusNeutralBackboardImage);
            }
            if (cStatusSuccessBackboardImage != null) {
                resourceManager.AddUniqueMenuBitmap(StatusSuccessBackboardImage, cStatusSuccessBackboardImage);
            }
            if (cStatusFailureBackboardImage != null) {
                resourceManager.AddUniqueMenuBitmap(StatusFailureBackboardImage, cStatusFailureBackboardImage);
            }
            if (cStatusTextConfig != null) {
                // The label config itself is added, since it was fetched directly rather than
                // turned into an item.
                resourceManager.AddUniqueMenuItemConfig(StatusTextConfig, cStatusTextConfig);
            }

            if (cCursorDefaultImage != null) {
                resourceManager.AddUniqueMenuBitmap(CursorDefaultImage, cCursorDefaultImage);
            }
            if (cCursorHighlightedImage != null) {
                resourceManager.AddUniqueMenuBitmap(CursorHighlightedImage, cCursorHighlightedImage);
            }

            if (cMenuButton != null) {
                // For buttons, the item's MenuItemConfigRef is added rather than the item, so the
                // registered object is the button's config and not the button.
                resourceManager.AddUniqueMenuItemConfig(MenuButton, cMenuButton.MenuItemConfigRef);
            }
            if (cPauseButton != null) {
                resourceManager.AddUniqueMenuItemConfig(PauseButton, cPauseButton.MenuItemConfigRef);
            }
            if (cPlayButton != null) {
                resourceManager.AddUniqueMenuItemConfig(PlayButton, cPlayButton.MenuItemConfigRef);
            }
            if (cFastForwardButton != null) {
                resourceManager.AddUniqueMenuItemConfig(FastForwardButton, cFastForwardButton.MenuItemConfigRef);
            }
            if (cNormalSpeedButton != null) {
                resourceManager.AddUniqueMenuItemConfig(NormalSpeedButton, cNormalSpeedButton.MenuItemConfigRef);
            }

            if (cScrollLeftButton != null) {
                resourceManager.AddUniqueMenuItemConfig(ScrollLeftButton, cScrollLeftButton.MenuItemConfigRef);
            }
            if (cScrollRightButton != null) {
                resourceManager.AddUniqueMenuItemConfig(ScrollRightButton, cScrollRightButton.MenuItemConfigRef);
            }

            // The ability buttons use the same pairing of name field and MenuItemConfigRef.
            if (cAbilityButtonBlocker != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonBlocker, cAbilityButtonBlocker.MenuItemConfigRef);
            }
            if (cAbilityButtonTunneler != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonTunneler, cAbilityButtonTunneler.MenuItemConfigRef);
            }
            if (cAbilityButtonDigger != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonDigger, cAbilityButtonDigger.MenuItemConfigRef);
            }
            if (cAbilityButtonBurrower != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonBurrower, cAbilityButtonBurrower.MenuItemConfigRef);
            }
            if (cAbilityButtonParachuter != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonParachuter, cAbilityButtonParachuter.MenuItemConfigRef);
            }
            if (cAbilityButtonGlider != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonGlider, cAbilityButtonGlider.MenuItemConfigRef);
            }
            if (cAbilityButtonClimber != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonClimber, cAbilityButtonClimber.MenuItemConfigRef);
            }
            if (cAbilityButtonThrower != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonThrower, cAbilityButtonThrower.MenuItemConfigRef);
            }
            if (cAbilityButtonLongJumper != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonLongJumper, cAbilityButtonLongJumper.MenuItemConfigRef);
            }
            if (cAbilityButtonSlingShotter != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonSlingShotter, cAbilityButtonSlingShotter.MenuItemConfigRef);
            }
            if (cAbilityButtonPusher != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonPusher, cAbilityButtonPusher.MenuItemConfigRef);
            }
            if (cAbilityButtonExploder != null) {
                resourceManager.AddUniqueMenuItemConfig(AbilityButtonExploder, cAbilityButtonExploder.MenuItemConfigRef);
            }
        }
    }

    #endregion

}
