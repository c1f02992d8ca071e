/*
 * Holds the player's on/off choices and 1-10 volume steps and pushes them into the sound system,
 * scaling each volume to the system's 0-64 range.
 */
namespace Cavemen
{
    public class CUserSoundOptions
    {
        #region Member Variables
        public bool MusicOn = true;
        public bool SoundOn = true;
        public int MusicVolume = 5;
        public int SoundVolume = 10;
        #endregion

        #region Operations

        /// <summary>
        /// Sets the enable flags before the volumes. Each volume is scaled by 64/10 with integer
        /// division: 10 gives 64, 5 gives 32 and 1 gives 6.
        /// </summary>
        public void UpdateSoundSystem(CSoundSystem soundSystem)
        {
            soundSystem.EnableMusic = this.MusicOn;
            soundSystem.EnableSound = this.SoundOn;

            // Volume is set between 0 and 64
            soundSystem.MenuVolume = (ushort)((this.SoundVolume * 64) / 10);
            soundSystem.GameVolume = (ushort)((this.SoundVolume * 64) / 10);
            soundSystem.MusicVolume = (ushort)(((this.MusicVolume)* 64) / 10);
        }

        /// <summary>
        /// Steps stop at 10, and the sound system is only updated when the value actually changes.
        /// </summary>
        public void IncVolume(bool music, CSoundSystem soundSystem)
        {
            if (music == true)
            {
                if (MusicVolume < 10)
                {
                    MusicVolume++;
                    UpdateSoundSystem(soundSystem);
                }
            }
            else
            {
                if (SoundVolume < 10)
                {
                    SoundVolume++;
                    UpdateSoundSystem(soundSystem);
                }
            }
        }

        /// <summary>
        /// The floor here is 1, not 0, so this path never mutes; at SoundVolume 1 the menu and game
        /// volume stays at 6.
        /// </summary>
        public void DecVolume(bool music, CSoundSystem soundSystem)
        {
            if (music == true)
            {
                if (MusicVolume > 1)
                {
                    MusicVolume--;
                    UpdateSoundSystem(soundSystem);
                }
            }
            else
            {
                if (SoundVolume > 1)
                {
                    SoundVolume--;
                    UpdateSoundSystem(soundSystem);
                }
            }
        }
        #endregion
    }
}
