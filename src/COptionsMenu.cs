/*
 * Builds the sound options screen from a COptionsMenuConfig whose buttons and label config are
 * already cached, and turns presses into changes on the game's shared user sound options. Music
 * and sound each have an on/off pair of buttons placed at one point, of which only one is shown at
 * a time, plus volume down and up arrows and a two-digit volume label. Each change is pushed to
 * the sound system and the player profile is saved at once. The button objects live in the config,
 * so this menu re-positions and re-states them in place.
 */
namespace Cavemen
{
    using System;

    public class COptionsMenu : CMenu
    {
        /// <summary>
        /// Source of the button instances this menu places; their position, visibility and state
        /// are written through this reference.
        /// </summary>
        private COptionsMenuConfig menuConfig = null;
        /// <summary>
        /// The game's sound options object, read in Init to choose the starting buttons and label
        /// values, and changed by every handler.
        /// </summary>
        private CUserSoundOptions soundOptions = null;
        /// <summary>
        /// Label items made from the config's label config, one per volume, so music and sound can
        /// show different numbers.
        /// </summary>
        private CLabelMenuItem musicVolumeLabel = null;
        private CLabelMenuItem soundVolumeLabel = null;

        public COptionsMenu(COptionsMenuConfig menuConfig) : base(menuConfig)
        {
            this.menuConfig = menuConfig;
            this.Init();
        }

        internal override void Activated()
        {
            // The main menu button is put into the Highlighted state each time this screen is
            // shown, before the base class runs its own activation.
            this.menuConfig.cMainMenu.SetState(CButtonMenuItem.State.Highlighted);
            base.Activated();
        }

        internal override void Deactivated()
        {
            base.Deactivated();
        }

        private void Init()
        {
            base.Background = this.menuConfig.cBackground;
            base.PixelChecksEnabled = false;
            this.soundOptions = CGame.Instance.UserSoundOptionsRef;
            // The button matching the current setting is added first, made visible and given the
            // Default state; its partner is added after it, hidden and disabled.
            if (this.soundOptions.MusicOn)
            {
                base.AddMenuItem(this.menuConfig.cOnMusic);
                base.AddMenuItem(this.menuConfig.cOffMusic);
                this.menuConfig.cOnMusic.Visible = true;
                this.menuConfig.cOnMusic.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cOffMusic.Visible = false;
                this.menuConfig.cOffMusic.SetState(CButtonMenuItem.State.Disabled);
            }
            else
            {
                base.AddMenuItem(this.menuConfig.cOffMusic);
                base.AddMenuItem(this.menuConfig.cOnMusic);
                this.menuConfig.cOffMusic.Visible = true;
                this.menuConfig.cOffMusic.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cOnMusic.Visible = false;
                this.menuConfig.cOnMusic.SetState(CButtonMenuItem.State.Disabled);
            }
            // Both music toggle buttons use OnMusicPosition, so switching swaps one image for the
            // other at the same spot; OnSwitchMusicEnabled handles presses on either.
            this.menuConfig.cOnMusic.Position = this.menuConfig.OnMusicPosition;
            this.menuConfig.cOnMusic.Action += new CButtonMenuItem.ActionHandler(this.OnSwitchMusicEnabled);
            this.menuConfig.cOnMusic.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            this.menuConfig.cOffMusic.Position = this.menuConfig.OnMusicPosition;
            this.menuConfig.cOffMusic.Action += new CButtonMenuItem.ActionHandler(this.OnSwitchMusicEnabled);
            this.menuConfig.cOffMusic.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            base.AddMenuItem(this.menuConfig.cDownMusic);
            this.menuConfig.cDownMusic.Position = this.menuConfig.DownMusicPosition;
            this.menuConfig.cDownMusic.Action += new CButtonMenuItem.ActionHandler(this.OnDownMusicPressed);
            this.menuConfig.cDownMusic.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            base.AddMenuItem(this.menuConfig.cUpMusic);
            this.menuConfig.cUpMusic.Position = this.menuConfig.UpMusicPosition;
            this.menuConfig.cUpMusic.Action += new CButtonMenuItem.ActionHandler(this.OnUpMusicPressed);
            this.menuConfig.cUpMusic.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            if (this.soundOptions.SoundOn)
            {
                base.AddMenuItem(this.menuConfig.cOnSound);
                base.AddMenuItem(this.menuConfig.cOffSound);
                this.menuConfig.cOnSound.Visible = true;
                this.menuConfig.cOnSound.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cOffSound.Visible = false;
                this.menuConfig.cOffSound.SetState(CButtonMenuItem.State.Disabled);
            }
            else
            {
                base.AddMenuItem(this.menuConfig.cOffSound);
                base.AddMenuItem(this.menuConfig.cOnSound);
                this.menuConfig.cOffSound.Visible = true;
                this.menuConfig.cOffSound.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cOnSound.Visible = false;
                this.menuConfig.cOnSound.SetState(CButtonMenuItem.State.Disabled);
            }
            // As for music, the on and off sound buttons share OnSoundPosition and one handler.
            this.menuConfig.cOnSound.Position = this.menuConfig.OnSoundPosition;
            this.menuConfig.cOnSound.Action += new CButtonMenuItem.ActionHandler(this.OnSwitchSoundEnabled);
            this.menuConfig.cOnSound.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            this.menuConfig.cOffSound.Position = this.menuConfig.OnSoundPosition;
            this.menuConfig.cOffSound.Action += new CButtonMenuItem.ActionHandler(this.OnSwitchSoundEnabled);
            this.menuConfig.cOffSound.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            base.AddMenuItem(this.menuConfig.cDownSound);
            this.menuConfig.cDownSound.Position = this.menuConfig.DownSoundPosition;
            this.menuConfig.cDownSound.Action += new CButtonMenuItem.ActionHandler(this.OnDownSoundPressed);
            this.menuConfig.cDownSound.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            base.AddMenuItem(this.menuConfig.cUpSound);
            this.menuConfig.cUpSound.Position = this.menuConfig.UpSoundPosition;
            this.menuConfig.cUpSound.Action += new CButtonMenuItem.ActionHandler(this.OnUpSoundPressed);
            this.menuConfig.cUpSound.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
            base.AddMenuItem(this.menuConfig.cMainMenu);
            this.menuConfig.cMainMenu.Position = this.menuConfig.MainMenuPosition;
            this.menuConfig.cMainMenu.Action += new CButtonMenuItem.ActionHandler(this.OnMainMenuPressed);
            // The volume text config is expected to create a CLabelMenuItem, since the label is
            // used below without a further check.
            object musicLabelItem = this.menuConfig.cVolumeText.CreateMenuItem();
            if (musicLabelItem is CLabelMenuItem)
            {
                this.musicVolumeLabel = (CLabelMenuItem) musicLabelItem;
            }
            base.AddMenuItem(this.musicVolumeLabel);
            this.musicVolumeLabel.Position = this.menuConfig.MusicVolumePosition;
            // The "00" format pads to at least two digits: a volume of 7 shows as "07", 10 as
            // "10".
            this.musicVolumeLabel.Text = this.soundOptions.MusicVolume.ToString("00");
            object soundLabelItem = this.menuConfig.cVolumeText.CreateMenuItem();
            if (soundLabelItem is CLabelMenuItem)
            {
                this.soundVolumeLabel = (CLabelMenuItem) soundLabelItem;
            }
            base.AddMenuItem(this.soundVolumeLabel);
            this.soundVolumeLabel.Position = this.menuConfig.SoundVolumePosition;
            this.soundVolumeLabel.Text = this.soundOptions.SoundVolume.ToString("00");
        }

        private void OnDownMusicPressed(CButtonMenuItem menuItem)
        {
            // The true argument picks music; the label is refreshed from the value the options
            // object now holds, so any limits it applies are shown as they are, then the profile
            // is saved.
            this.soundOptions.DecVolume(true, CGame.Instance.SoundSystem);
            this.musicVolumeLabel.Text = this.soundOptions.MusicVolume.ToString("00");
            CGame.Instance.SavePlayerProfile();
        }

        private void OnDownSoundPressed(CButtonMenuItem menuItem)
        {
            // Same as the music arrow with false selecting the sound volume.
            this.soundOptions.DecVolume(false, CGame.Instance.SoundSystem);
            this.soundVolumeLabel.Text = this.soundOptions.SoundVolume.ToString("00");
            CGame.Instance.SavePlayerProfile();
        }

        private void OnMainMenuPressed(CButtonMenuItem item)
        {
            // Returns to the main menu through the global registry rather than through this menu's
            // config.
            CMenuSystem.Instance.GlobalMenuRegistry.MainMenuInstance.SetAsCurrentMenu();
        }

        private void OnSwitchMusicEnabled(CButtonMenuItem menuItem)
        {
            // The flag is flipped first, then sent to the sound system and saved, and only then
            // are the buttons swapped to match the new value.
            this.soundOptions.MusicOn = !this.soundOptions.MusicOn;
            this.soundOptions.UpdateSoundSystem(CGame.Instance.SoundSystem);
            CGame.Instance.SavePlayerProfile();
            if (this.soundOptions.MusicOn)
            {
                this.menuConfig.cOnMusic.Visible = true;
                // The newly shown button takes the Highlighted state if the button being hidden
                // was highlighted, so the keyboard highlight stays on the toggle. Example: music
                // on and cOnMusic highlighted; a press sets MusicOn false, shows cOffMusic as
                // Highlighted and hides and disables cOnMusic.
                this.menuConfig.cOnMusic.SetState((this.menuConfig.cOffMusic == base.HighlightedButton) ? CButtonMenuItem.State.Highlighted : CButtonMenuItem.State.Default);
                // MoveForward is applied to the button being shown before its partner is hidden.
                base.MoveForward(this.menuConfig.cOnMusic);
                this.menuConfig.cOffMusic.Visible = false;
                this.menuConfig.cOffMusic.SetState(CButtonMenuItem.State.Disabled);
            }
            else
            {
                this.menuConfig.cOffMusic.Visible = true;
                this.menuConfig.cOffMusic.SetState((this.menuConfig.cOnMusic == base.HighlightedButton) ? CButtonMenuItem.State.Highlighted : CButtonMenuItem.State.Default);
                base.MoveForward(this.menuConfig.cOffMusic);
                this.menuConfig.cOnMusic.Visible = false;
                this.menuConfig.cOnMusic.SetState(CButtonMenuItem.State.Disabled);
            }
        }

        private void OnSwitchSoundEnabled(CButtonMenuItem menuItem)
        {
            // Same sequence as OnSwitchMusicEnabled, applied to the sound flag and buttons.
            this.soundOptions.SoundOn = !this.soundOptions.SoundOn;
            this.soundOptions.UpdateSoundSystem(CGame.Instance.SoundSystem);
            CGame.Instance.SavePlayerProfile();
            if (this.soundOptions.SoundOn)
            {
                this.menuConfig.cOnSound.Visible = true;
                this.menuConfig.cOnSound.SetState((this.menuConfig.cOffSound == base.HighlightedButton) ? CButtonMenuItem.State.Highlighted : CButtonMenuItem.State.Default);
                base.MoveForward(this.menuConfig.cOnSound);
                this.menuConfig.cOffSound.Visible = false;
                this.menuConfig.cOffSound.SetState(CButtonMenuItem.State.Disabled);
                // The click is played only in the branch that turns sound on, after the sound
                // system has been updated with the new flag.
                CMenuSystem.Instance.PlaySound(PredefinedMenuSounds.Sounds.ButtonClick);
            }
            else
            {
                this.menuConfig.cOffSound.Visible = true;
                this.menuConfig.cOffSound.SetState((this.menuConfig.cOnSound == base.HighlightedButton) ? CButtonMenuItem.State.Highlighted : CButtonMenuItem.State.Default);
                base.MoveForward(this.menuConfig.cOffSound);
                this.menuConfig.cOnSound.Visible = false;
                this.menuConfig.cOnSound.SetState(CButtonMenuItem.State.Disabled);
            }
        }

        private void OnUpMusicPressed(CButtonMenuItem menuItem)
        {
            this.soundOptions.IncVolume(true, CGame.Instance.SoundSystem);
            // The true argument picks music; the label shows whatever value IncVolume leaves in
            // the options.
            this.musicVolumeLabel.Text = this.soundOptions.MusicVolume.ToString("00");
            CGame.Instance.SavePlayerProfile();
        }

        private void OnUpSoundPressed(CButtonMenuItem menuItem)
        {
            this.soundOptions.IncVolume(false, CGame.Instance.SoundSystem);
            // Same as the music arrow with false selecting the sound volume.
            this.soundVolumeLabel.Text = this.soundOptions.SoundVolume.ToString("00");
            CGame.Instance.SavePlayerProfile();
        }
    }
}
