/*
 * Describes a group of sound files read from one data source, and loads, plays and unloads them as
 * a unit through the resource manager and CSoundSystem. A config object supplies the GUID and file
 * names, and a set copies its file names and data source at construction. Load temporarily
 * switches the resource manager to that source to fetch each sound. Play and Stop pass the loaded
 * objects to the sound system under the set's SoundType. Two subclasses fix the file lists for
 * menu effects and menu music.
 */
using System;

namespace Cavemen
{
    /// <summary>
    /// CSoundSystem parses the GUID string with the Guid constructor, so it must be in a format
    /// that constructor accepts.
    /// </summary>
    public class PredefinedSoundSetConfig
    {
        public string GUID = "";
        public String[] SoundFilenames;
    }

    public class PredefinedSoundSet
    {
        #region Variables
        private CResourceManager.DataSource source = null;

        private string[] filenames = null;
        private CResourceManager.SoundResource[] loadedSounds = null;
        private CResourceManager resourceManager = null;
        private CSoundSystem soundSystem = null;
        private CSoundSystem.SoundType sType = CSoundSystem.SoundType.Menu;
        private bool loaded = false;
        private Guid guid;
        #endregion

        #region Public Interface
        public bool Loaded { get { return loaded; } }
        public CSoundSystem.SoundType SoundType { get { return sType; } }
        public Guid GUID { get { return guid; } }
        #endregion

        #region Construction / Destruction
        public PredefinedSoundSet(Guid guid, CResourceManager resourceManager, CSoundSystem soundSystem,
            string[] filenames, CResourceManager.DataSource dataSource, CSoundSystem.SoundType sType)
        {
            this.guid = guid;
            this.resourceManager = resourceManager;
            this.soundSystem = soundSystem;
            this.source = new CResourceManager.DataSource();
            this.source.CopyFrom(dataSource);

            // The caller's file name array is copied, so later changes to it don't alter this set;
            // loadedSounds has the same length and holds nulls until Load.
            this.filenames = new string[filenames.Length];
            Array.Copy(filenames, 0, this.filenames, 0, filenames.Length);

           this.loadedSounds = new CResourceManager.SoundResource[filenames.Length];
           this.sType = sType;
        }
        #endregion

        #region Public interface
        public void Load()
        {
            if (loaded == true)
            {
                return;
            }

            // The resource manager's current source is saved and replaced so file names resolve
            // against this set's source, then restored after the loop.
            this.resourceManager.SaveDataSource();
            resourceManager.SetDataSource(this.source);

            for (int i = 0; i < filenames.Length; ++i)
            {
                hssNET.Music hekkuMusic;
                hssNET.Sound hekkuSound;

                // A null file name leaves its slot null, so Play and Stop on that index do
                // nothing.
                if (filenames[i] != null)
                {
                    loadedSounds[i] = resourceManager.GetSoundUnmanaged(filenames[i]);
                }

                // Loop all music
                if (sType == CSoundSystem.SoundType.Music && loadedSounds[i] != null)
                {
                    // Marking music as looping lets CSoundSystem keep it running, instead of
                    // restarting it, when Play is called again.
                    hekkuSound = loadedSounds[i].Sound as hssNET.Sound;
                    hekkuMusic = loadedSounds[i].Sound as hssNET.Music;

                    if (hekkuSound != null)
                    {
                        hekkuSound.loop(true);
                    }
                    else if (hekkuMusic != null)
                    {
                        hekkuMusic.loop(true);
                    }
                }
            }

            resourceManager.RestoreDataSource();
            loaded = true;
        }

        public bool Play(int soundIndex)
        {
            return Play(soundIndex, false);
        }

        /// <summary>
        /// Returns false when the set is not loaded, the index is past the end, or the slot is
        /// empty; otherwise the sound system picks the channel and may still refuse.
        /// </summary>
        public bool Play(int soundIndex, bool force)
        {
            if (loaded == false || soundIndex >= filenames.Length || loadedSounds[soundIndex] == null)
            {
                return false;
            }

            return soundSystem.PlaySound(loadedSounds[soundIndex].Sound, sType, force);
        }

        public void Stop(int soundIndex)
        {
            if (loaded == false || soundIndex >= filenames.Length || loadedSounds[soundIndex] == null)
            {
                return;
            }

            soundSystem.StopSound(loadedSounds[soundIndex].Sound);
        }

        /// <summary>
        /// Disposes each loaded resource and clears its slot, so a later Load fetches them again;
        /// calling it on an unloaded set does nothing.
        /// </summary>
        public void Unload()
        {
            if (loaded == false)
            {
                return;
            }

            for (int i = 0; i < loadedSounds.Length; ++i)
            {
                if (loadedSounds[i] != null)
                {
                    loadedSounds[i].Dispose();
                    loadedSounds[i] = null;
                }
            }

            loaded = false;
        }
        #endregion
    }

    #region PredefinedMenuSounds
    public class PredefinedMenuSounds : PredefinedSoundSet
    {
        // Archive file path
        public const string ARCHIVE_FILE = "Core\\Menu.pak";

        // Predefined set of game sounds
        #region Predefined Game Sounds
        public enum Sounds
        {
            ButtonClick
            , ButtonHighlight
            , LevelFailure
            , LevelSuccess
            , ApplyAbility
            , Bing
            , CampaignComplete
        };
        #endregion

        #region Filenames
        /// <summary>
        /// Indexed by the Sounds enum, so the order must match it. ButtonHighlight maps to null and
        /// never plays, and three entries name the same file but each loads into its own slot.
        /// </summary>
        public static readonly string[] FILENAMES = new string[] {
              "AbilityApply.wav"
            , null
            , "Fail.wav"
            , "Success.wav"
            , "AbilityApply.wav"
            , "AbilityApply.wav"
            , "CompleteCampaign.wav"
        };
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Fixes the GUID, file list and Menu type, reading files from the menu archive at the
        /// kernel's full path.
        /// </summary>
        public PredefinedMenuSounds(CSoundSystem soundSystem) :
            base(new Guid("44a73f0d-8242-47c4-8949-50f0204f53fc"), CGame.Instance.ResourceManager, soundSystem, 
            FILENAMES, new CResourceManager.DataSource(Cavemen.Engine.Kernel.GetFullPath(ARCHIVE_FILE), null, null), CSoundSystem.SoundType.Menu)
        {
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Plays without forcing, so the effect is dropped when both menu slots are busy with other
        /// sounds.
        /// </summary>
        public bool Play(Sounds sound)
        {
            return base.Play((int)sound);
        }
        #endregion
    }
    #endregion

    #region PredefinedMenuMusic
    public class PredefinedMenuMusic : PredefinedSoundSet
    {
        // Archive file path
        public const string ARCHIVE_FILE = "Core\\Menu.pak";

        /// <summary>
        /// Single entry, so index 0 is the only track; Load marks it looping because the set's type
        /// is Music.
        /// </summary>
        public static readonly string[] FILENAMES = new string[] {
              "MenuMusic.wav"
       };

        #region Construction/Destruction
        public PredefinedMenuMusic(CSoundSystem soundSystem) :
            base(new Guid("77b738ac-bc40-4c0f-b5ba-5f2ce24eb5db"), CGame.Instance.ResourceManager, soundSystem,
            FILENAMES, new CResourceManager.DataSource(Cavemen.Engine.Kernel.GetFullPath(ARCHIVE_FILE), null, null), CSoundSystem.SoundType.Music)
        {
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Passes force as false, but CSoundSystem forces every Music request, so this replaces
        /// whatever music is playing unless it is this same looping track.
        /// </summary>
        public bool Play()
        {
            return base.Play(0);
        }
        #endregion
    }
    #endregion
}
