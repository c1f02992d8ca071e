/*
 * Holds the options screen layout as serialisable resource names and points, next to the runtime
 * objects built from them. CacheResources turns each name into a bitmap, a label config or button
 * objects; each of the up-arrow, down-arrow, selected-radio and unselected-radio configs yields
 * two buttons, one for music and one for sound. AddCachedResources hands the cached bitmap and
 * item configs back to the resource manager under their names. COptionsMenu reads the internal
 * fields, so CacheResources must run before CreateMenu.
 */
namespace Cavemen
{
    using Cavemen.Engine;

    public class COptionsMenuConfig : CMenuConfig
    {
        /// <summary>
        /// Each public string names a resource; when one is null the matching internal field stays
        /// null after CacheResources.
        /// </summary>
        public string Background = null;
        public string MainMenu = null;
        public CPoint MainMenuPosition;
        public string UpArrow = null;
        public string DownArrow = null;
        public CPoint DownMusicPosition;
        public CPoint UpMusicPosition;
        public CPoint DownSoundPosition;
        public CPoint UpSoundPosition;
        /// <summary>
        /// SelectedRadio supplies the "on" buttons and UnSelectedRadio the "off" buttons for both
        /// music and sound.
        /// </summary>
        public string SelectedRadio = null;
        public string UnSelectedRadio = null;
        public CPoint OnMusicPosition;
        public CPoint OnSoundPosition;
        public string VolumeText = null;
        public CPoint MusicVolumePosition;
        public CPoint SoundVolumePosition;
        /// <summary>
        /// Runtime objects filled by CacheResources from the names above; the menu reads and
        /// changes these.
        /// </summary>
        internal CBitmap cBackground = null;
        internal CBitmapButton cMainMenu = null;
        internal CBitmapButton cUpMusic = null;
        internal CBitmapButton cDownMusic = null;
        internal CBitmapButton cUpSound = null;
        internal CBitmapButton cDownSound = null;
        internal CBitmapButton cOnMusic = null;
        internal CBitmapButton cOffMusic = null;
        internal CBitmapButton cOnSound = null;
        internal CBitmapButton cOffSound = null;
        /// <summary>
        /// A label config rather than an item; COptionsMenu creates both volume labels from it.
        /// </summary>
        internal CLabelMenuItemConfig cVolumeText = null;

        internal override void AddCachedResources(CResourceManager resourceManager)
        {
            if (this.cBackground != null)
            {
                resourceManager.AddUniqueMenuBitmap(this.Background, this.cBackground);
            }
            // Only the music button of each pair is passed back, since the sound buttons were
            // created from the same named config.
            if (this.cMainMenu != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.MainMenu, this.cMainMenu.MenuItemConfigRef);
            }
            if (this.cUpMusic != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.UpArrow, this.cUpMusic.MenuItemConfigRef);
            }
            if (this.cDownMusic != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.DownArrow, this.cDownMusic.MenuItemConfigRef);
            }
            if (this.cOnMusic != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.SelectedRadio, this.cOnMusic.MenuItemConfigRef);
            }
            if (this.cOffMusic != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.UnSelectedRadio, this.cOffMusic.MenuItemConfigRef);
            }
            if (this.cVolumeText != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.VolumeText, this.cVolumeText);
            }
        }

        internal override void CacheResources(CResourceManager resourceManager)
        {
            if (this.Background != null)
            {
                this.cBackground = resourceManager.GetMenuBitmap(this.Background);
            }
            if (this.MainMenu != null)
            {
                // The cast requires the named config to create a CBitmapButton; any other item
                // type throws InvalidCastException.
                this.cMainMenu = (CBitmapButton) resourceManager.GetMenuItemConfig(this.MainMenu).CreateMenuItem();
                this.cMainMenu.UseAutoTransparency = true;
            }
            if (this.UpArrow != null)
            {
                // One config is looked up and CreateMenuItem called twice, so the music and sound
                // arrows each get their own button field.
                CMenuItemConfig config = resourceManager.GetMenuItemConfig(this.UpArrow);
                this.cUpMusic = (CBitmapButton) config.CreateMenuItem();
                this.cUpMusic.UseAutoTransparency = true;
                this.cUpSound = (CBitmapButton) config.CreateMenuItem();
                this.cUpSound.UseAutoTransparency = true;
            }
            if (this.DownArrow != null)
            {
                CMenuItemConfig config = resourceManager.GetMenuItemConfig(this.DownArrow);
                this.cDownMusic = (CBitmapButton) config.CreateMenuItem();
                this.cDownMusic.UseAutoTransparency = true;
                this.cDownSound = (CBitmapButton) config.CreateMenuItem();
                this.cDownSound.UseAutoTransparency = true;
            }
            if (this.SelectedRadio != null)
            {
                CMenuItemConfig config = resourceManager.GetMenuItemConfig(this.SelectedRadio);
                this.cOnMusic = (CBitmapButton) config.CreateMenuItem();
                this.cOnMusic.UseAutoTransparency = true;
                this.cOnSound = (CBitmapButton) config.CreateMenuItem();
                this.cOnSound.UseAutoTransparency = true;
            }
            if (this.UnSelectedRadio != null)
            {
                CMenuItemConfig config = resourceManager.GetMenuItemConfig(this.UnSelectedRadio);
                this.cOffMusic = (CBitmapButton) config.CreateMenuItem();
                this.cOffMusic.UseAutoTransparency = true;
                this.cOffSound = (CBitmapButton) config.CreateMenuItem();
                this.cOffSound.UseAutoTransparency = true;
            }
            if (this.VolumeText != null)
            {
                // The label config itself is stored; items are created from it later by the menu.
                this.cVolumeText = (CLabelMenuItemConfig) resourceManager.GetMenuItemConfig(this.VolumeText);
            }
        }

        public override CMenu CreateMenu()
        {
            return new COptionsMenu(this);
        }

        /// <summary>
        /// Writes a sample config with only the background, main menu name and its position set;
        /// every other name is left null.
        /// </summary>
        public static void SaveDefault(string filename)
        {
            COptionsMenuConfig config = new COptionsMenuConfig {
                Background = "Background.bmp",
                MainMenu = "MainMenu.xml.txt",
                MainMenuPosition = new CPoint(0, 0)
            };
            SimpleXmlSerializer.Serialize(config, filename);
        }
    }
}
