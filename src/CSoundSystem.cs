/*
 * Plays sounds and music through a single hssNET speaker. Each request goes to a small fixed pool
 * of channel wrappers for its category (menu, game or music). The sound sets that feed the pools
 * are loaded only while the system is active and the matching category is enabled. Activate opens
 * the speaker and loads sets, Deactivate unloads them and closes it, and Update polls the wrappers
 * so that finished sounds free their slots. Sound sets call back into PlaySound and StopSound,
 * which pick a slot, replay or keep a sound already playing, and apply the category volume. Game
 * sets are swapped by calling StartLoadGameSoundSets, then LoadGameSoundSet for each needed set,
 * then FinishLoadGameSoundSets.
 */
using System;
using System.Collections;
using hssNET;

namespace Cavemen
{
    /// <summary>
    /// Manages loading music and sounds, and playing them.
    /// </summary>
    public class CSoundSystem : Cavemen.Engine.ISystem, Cavemen.Engine.IUpdate, IDisposable
    {
        #region SoundType
        /// <summary>
        /// Selects the channel pool, volume and enable flag for a request: Menu and Game are both
        /// gated by EnableSound, Music by EnableMusic.
        /// </summary>
        public enum SoundType
        {
            Menu,
            Game,
            Music
        };
        #endregion

        #region Constants
        /// <summary>
        /// Pool sizes per category; with a single music channel, any new music replaces the current
        /// one because music requests are always forced.
        /// </summary>
        public const int NUM_MENU_CHANNELS = 2;
        public const int NUM_GAME_CHANNELS = 2;
        public const int NUM_MUSIC_CHANNELS = 1;
        #endregion

        #region CSoundChannel
        /// <summary>
        /// Bookkeeping for one pool slot: it records which Sound or Music object it started and the
        /// speaker channel number that object got, with a null instance meaning the slot is free
        /// and -1000 meaning no native channel.
        /// </summary>
        private class CSoundChannel
        {
            #region Member Variables
            private hssNET.Speaker speaker = null;
            private object soundInstance = null;
            private int nativeChannel = -1000;
            #endregion

            #region Public Interface
            public object SoundInstance { get { return soundInstance; } }
            public int NativeChannel { get { return nativeChannel; } }
            /// <summary>
            /// A slot counts as free as soon as its instance is cleared, which happens on Stop,
            /// MarkStopped or when CheckHasFinished sees the native channel idle.
            /// </summary>
            public bool IsAvailable { get { return soundInstance == null; } }
            #endregion

            #region Construction / Destruction
            public CSoundChannel(hssNET.Speaker speaker)
            {
                this.speaker = speaker;
            }
            #endregion

            #region Play/Stop Sound Interface
            /// <summary>
            /// Returns true if sound is being played on this channel.  False otherwise.
            /// </summary>
            /// <param name="sound"></param>
            /// <returns></returns>
            public bool Play(object sound)
            {
                // Check to see if this channel is playing a sound
                if (soundInstance != null)  // Already playing a sound
                {
                    // A busy slot never preempts itself; callers Stop it first when they want to
                    // reuse it.
                    return false;
                }

                // Try to play the sound on this channel
                hssNET.Sound hekkuSound = sound as hssNET.Sound;
                // Objects that are neither Sound nor Music leave nativeChannel at -1000 and fall
                // through to the failure return below.
                hssNET.Music hekkuMusic = sound as hssNET.Music;

                // This local shadows the field so the slot is only updated once the speaker has
                // accepted the sound.
                int nativeChannel = -1000;

                if (hekkuSound != null)
                {
                    nativeChannel = speaker.playSound(hekkuSound);
                }
                else if (hekkuMusic != null)
                {
                    nativeChannel = speaker.playMusic(hekkuMusic);
                }

                // Check to see if play succeeded
                if (nativeChannel == -1000)
                {
                    return false;
                }

                soundInstance = sound;
                this.nativeChannel = nativeChannel;
                return true;
            }

            /// <summary>
            /// Stops the native channel through the speaker and frees the slot; calling it on a
            /// free slot does nothing, so callers can Stop without checking first.
            /// </summary>
            public void Stop()
            {
                if (soundInstance == null)
                {
                    return;
                }

                speaker.channel(nativeChannel).stop();
                soundInstance = null;
                nativeChannel = -1000;
            }

            /// <summary>
            /// Frees the slot without touching the speaker, for when the native channel now carries
            /// another slot's sound and stopping it would cut that sound off.
            /// </summary>
            public void MarkStopped()
            {
                soundInstance = null;
                nativeChannel = -1000;
            }

            /// <summary>
            /// If this channel had a sound playing and it is done playing, then this channel is marked as not playing.
            /// </summary>
            /// <returns>True if the channel had a sound playing and that sound just finished.</returns>
            public bool CheckHasFinished()
            {
                // A free slot reports true as well, so the return value alone cannot tell a
                // just-finished sound from an idle slot.
                if (soundInstance == null)
                {
                    return true;
                }

                // Polls the speaker; when the channel has stopped playing, the slot is released
                // here, which is how finished sounds free their slots for reuse.
                bool isPlaying = speaker.channel(nativeChannel).playing();

                if (isPlaying == false)
                {
                    soundInstance = null;
                    nativeChannel = -1000;
                }

                return isPlaying == false;
            }

            /// <summary>
            /// Volume is only pushed to a busy slot; a free slot gets its volume when the next
            /// sound starts, through the SetVolume calls in the private PlaySound.
            /// </summary>
            public void SetVolume(ushort volume)
            {
                if (soundInstance == null)
                {
                    return; // Do Nothing
                }

                speaker.channel(nativeChannel).volume(volume);
            }
            #endregion
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Set only at the end of Activate and cleared at the end of Deactivate; while false,
        /// PlaySound refuses everything and set assignments skip loading.
        /// </summary>
        private bool isActive = false;
        /// <summary>
        /// One speaker is shared by every channel wrapper, so native channel numbers from it are
        /// compared across all three pools.
        /// </summary>
        private hssNET.Speaker hekkusSpeaker = new hssNET.Speaker();

        /// <summary>
        /// Both flags start false, so nothing is loaded or played until they are switched on, for
        /// example through CUserSoundOptions.
        /// </summary>
        private bool enableSound = false;
        private bool enableMusic = false;

        private UInt16 menuVolume = 64; // Volume is a value from 0-64
        private UInt16 gameVolume = 64; // Volume is a value from 0-64
        private UInt16 musicVolume = 64; // Volume is a value from 0-64

        /// <summary>
        /// Filled with wrappers in the constructor; these arrays hold no null entries after
        /// construction.
        /// </summary>
        private CSoundChannel[] menuSoundChannels = new CSoundChannel[NUM_MENU_CHANNELS];
        private CSoundChannel[] gameSoundChannels = new CSoundChannel[NUM_GAME_CHANNELS];
        private CSoundChannel[] musicSoundChannels = new CSoundChannel[NUM_MUSIC_CHANNELS];

        // These are special sets that we use for common game functions used by the
        // game engine but by most games (Menu and Music)
        private PredefinedSoundSet predefinedMenuSounds = null;
        private PredefinedSoundSet predefinedMusicSounds = null;

        // These sets are specific to the game and are defined in the game specific code.
        private ArrayList gameSoundSetList = new ArrayList();
        /// <summary>
        /// gameSoundSetList holds PredefinedSoundSet objects found by GUID through GetGameSoundSet;
        /// this list holds the GUIDs requested since the last StartLoadGameSoundSets, and
        /// FinishLoadGameSoundSets drops any game set whose GUID is not in it.
        /// </summary>
        private ArrayList loadedGameSoundSetGUIDs = new ArrayList();
        #endregion

        #region Public Interface
        /// <summary>
        /// Setting a new value stores it and re-applies it to menu channels that are currently
        /// playing; an equal value is ignored and no clamping happens here.
        /// </summary>
        public UInt16 MenuVolume
        {
            get
            {
                return menuVolume;
            }

            set
            {
                if (this.menuVolume == value)
                {
                    return;
                }

                menuVolume = value;
                AdjustVolume(value, menuSoundChannels);
            }
        }

        /// <summary>
        /// Same pattern as MenuVolume, for the game channel pool.
        /// </summary>
        public UInt16 GameVolume
        {
            get
            {
                return gameVolume;
            }

            set
            {
                if (this.gameVolume == value)
                {
                    return;
                }

                gameVolume = value;
                AdjustVolume(value, gameSoundChannels);
            }
        }

        /// <summary>
        /// Same pattern as MenuVolume, for the music channel pool.
        /// </summary>
        public UInt16 MusicVolume
        {
            get
            {
                return musicVolume;
            }

            set
            {
                if (this.musicVolume == value)
                {
                    return;
                }

                musicVolume = value;
                AdjustVolume(value, musicSoundChannels);
            }
        }

        /// <summary>
        /// Assigning a set unloads the previous one first, then loads the new one only when the
        /// system is active and sound is enabled; otherwise Activate or EnableSound loads it later.
        /// Assigning null just unloads the current set.
        /// </summary>
        public PredefinedSoundSet MenuSounds
        {
            get
            {
                return predefinedMenuSounds;
            }

            set
            {
                if (predefinedMenuSounds == value)
                {
                    return; 
                }

                if (predefinedMenuSounds != null)
                {
                    predefinedMenuSounds.Unload();
                }

                predefinedMenuSounds = value;

                if (this.isActive && this.enableSound && predefinedMenuSounds != null)
                {
                    predefinedMenuSounds.Load();
                }
            }
        }

        /// <summary>
        /// Mirrors MenuSounds but is gated by EnableMusic; the new set is loaded but not started.
        /// </summary>
        public PredefinedSoundSet MusicSounds
        {
            get
            {
                return predefinedMusicSounds;
            }

            set
            {
                if (predefinedMusicSounds == value)
                {
                    return;
                }

                if (predefinedMusicSounds != null)
                {
                    predefinedMusicSounds.Unload();
                }

                predefinedMusicSounds = value;

                if (this.isActive && this.enableMusic && predefinedMusicSounds != null)
                {
                    predefinedMusicSounds.Load();
                }
            }
        }

        public bool IsActive { get { return isActive; } }

        /// <summary>
        /// Turning sound on while active loads the menu set and every game set. Any other change,
        /// including turning it on while inactive, unloads them, and Activate reloads them later if
        /// the flag is still set.
        /// </summary>
        public bool EnableSound
        {
            get
            {
                return this.enableSound;
            }

            set
            {
                if (enableSound == value)
                {
                    return;
                }

                enableSound = value;

                if (isActive && enableSound)
                {
                    if (this.predefinedMenuSounds != null)
                    {
                        this.predefinedMenuSounds.Load();
                    }

                    for (int i = 0; i < this.gameSoundSetList.Count; ++i)
                    {
                        (gameSoundSetList[i] as PredefinedSoundSet).Load();
                    }
                }
                else
                {
                    if (this.predefinedMenuSounds != null)
                    {
                        this.predefinedMenuSounds.Unload();
                    }

                    for (int i = 0; i < this.gameSoundSetList.Count; ++i)
                    {
                        (gameSoundSetList[i] as PredefinedSoundSet).Unload();
                    }
                }
            }
        }

        public bool EnableMusic
        {
            get
            {
                return this.enableMusic;
            }

            set
            {
                if (enableMusic == value)
                {
                    return;
                }

                // Music stays off on devices flagged as low-memory; the request is ignored and the
                // flag keeps its old value.
                if (value && CGame.Instance.DeviceManager.LowMemDisableMusic)
                {
                    return;
                }

                enableMusic = value;

                if (isActive && enableMusic)
                {
                    if (predefinedMusicSounds != null)
                    {
                        // Reload the music each time in this case because music has to be managed fairly specially as it 
                        // isn't managed like sounds
                        predefinedMusicSounds.Load();
                        // Starts the first track of the music set right away, so re-enabling music
                        // restarts it from index 0.
                        predefinedMusicSounds.Play(0);
                    }
                }
                else
                {
                    // Disabling, or enabling while inactive, unloads the music set; Activate loads
                    // it again if music is enabled by then.
                    if (predefinedMusicSounds != null)
                    {
                        predefinedMusicSounds.Unload();
                    }
                }
            }
        }
        #endregion

        #region Construction / Destruction
        /// <summary>
        /// Every slot of all three pools gets a wrapper bound to the same speaker.
        /// </summary>
        public CSoundSystem()
        {
            int i = 0;

            for (i = 0; i < menuSoundChannels.Length; ++i)
            {
                menuSoundChannels[i] = new CSoundChannel(hekkusSpeaker);
            }

            for (i = 0; i < musicSoundChannels.Length; ++i)
            {
                musicSoundChannels[i] = new CSoundChannel(hekkusSpeaker);
            }

            for (i = 0; i < gameSoundChannels.Length; ++i)
            {
                gameSoundChannels[i] = new CSoundChannel(hekkusSpeaker);
            }
        }
        #endregion

        #region CService overrides
        /// <summary>
        /// Repeated calls are ignored until Deactivate runs. The speaker is opened before any set
        /// loads, and isActive is set last.
        /// </summary>
        public void Activate()
        {
            if (isActive == true)
            {
                return;
            }

            hekkusSpeaker.open(44100, 16, true, 1, 5);

            // Sets are loaded here only for enabled categories; the EnableSound and EnableMusic
            // setters load the rest when their flags are switched on.
            if (enableSound)
            {
                // Always load the menu sounds
                if (predefinedMenuSounds != null)
                {
                    predefinedMenuSounds.Load();
                }

                for (int i = 0; i < this.gameSoundSetList.Count; ++i)
                {
                    (gameSoundSetList[i] as PredefinedSoundSet).Load(); 
                }
            }

            if (enableMusic)
            {
                // Always load the music for a level
                if (predefinedMusicSounds != null)
                {
                    predefinedMusicSounds.Load();
                }
            }

            isActive = true;
        }

        /// <summary>
        /// Unloads every set while the speaker is still open, then closes it; calling it when
        /// inactive does nothing.
        /// </summary>
        public void Deactivate()
        {
            if (isActive == false)
            {
                return;
            }

            if (predefinedMenuSounds != null)
            {
                predefinedMenuSounds.Unload();
            }

            for (int i = 0; i < this.gameSoundSetList.Count; ++i)
            {
                (gameSoundSetList[i] as PredefinedSoundSet).Unload();
            }

            if (predefinedMusicSounds != null)
            {
                predefinedMusicSounds.Unload();
            }

            hekkusSpeaker.close();
            isActive = false;
        }

        /// <summary>
        /// Called each frame so slots whose sounds ended are released even when nothing new is
        /// played.
        /// </summary>
        public void Update(float dt)
        {
            CheckChannelsForCompleteSounds();
        }

        /// <summary>
        /// Disposing is the same as deactivating, so a second Dispose or a Dispose after Deactivate
        /// does nothing more.
        /// </summary>
        public void Dispose()
        {
            Deactivate();
        }
        #endregion

        #region PredefinedSoundSet interface
        /// <summary>
        /// Begins a set swap by clearing the list of requested GUIDs, without unloading anything
        /// yet.
        /// </summary>
        public void StartLoadGameSoundSets()
        {
            this.loadedGameSoundSetGUIDs.Clear();
        }

        /// <summary>
        /// Records the GUID as needed, then reuses an existing game set with that GUID so a set
        /// kept across a swap is not reloaded. Otherwise it reads the config, builds a Game-type
        /// set using the resource manager's current data source, adds it to the list and loads it
        /// if the system is active and sound is on. The new set takes its GUID from the config, not
        /// from the guid argument.
        /// </summary>
        public PredefinedSoundSet LoadGameSoundSet(Guid guid, string configFilename)
        {
            loadedGameSoundSetGUIDs.Add(guid);
            PredefinedSoundSet ss = GetGameSoundSet(guid);

            if (ss == null)
            {
                PredefinedSoundSetConfig sounds = CGame.Instance.ResourceManager.GetPredefinedSoundSetConfigUnmanaged(configFilename);
                CResourceManager.DataSource dataSource = new CResourceManager.DataSource();
                dataSource.CopyFrom(CGame.Instance.ResourceManager);

                ss = new PredefinedSoundSet(new Guid(sounds.GUID), CGame.Instance.ResourceManager, this, sounds.SoundFilenames, dataSource, SoundType.Game);
                gameSoundSetList.Add(ss);

                if (isActive && enableSound)
                {
                    ss.Load();
                }
            }

            return ss;
        }

        /// <summary>
        /// Ends the swap: any game set whose GUID was not passed to LoadGameSoundSet since
        /// StartLoadGameSoundSets is unloaded and removed. Example: sets A and B are loaded and
        /// only A is requested, so B is dropped.
        /// </summary>
        public void FinishLoadGameSoundSets()
        {
            // Removals are collected first because removing from gameSoundSetList inside the index
            // loop would shift later entries and skip one.
            ArrayList unloadSets = new ArrayList(); // List of sounds to unload

            // Figure out which sound sets to unload
            for (int i = 0; i < this.gameSoundSetList.Count; ++i)
            {
                bool found = false;
                PredefinedSoundSet ss = gameSoundSetList[i] as PredefinedSoundSet;

                for (int j = 0; j < this.loadedGameSoundSetGUIDs.Count; ++j)
                {
                    if (((Guid)loadedGameSoundSetGUIDs[j]).CompareTo(ss.GUID) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    unloadSets.Add(ss);
                }
            }

            // Unload the appropriate sound sets
            for (int i = 0; i < unloadSets.Count; ++i)
            {
                PredefinedSoundSet ss = unloadSets[i] as PredefinedSoundSet;

                ss.Unload();
                gameSoundSetList.Remove(ss);
            }
        }

        /// <summary>
        /// Unloads and forgets every game set, regardless of the requested GUID list.
        /// </summary>
        public void ClearGameSoundSets()
        {
            PredefinedSoundSet ss;

            for (int i = 0; i < this.gameSoundSetList.Count; ++i)
            {
                ss = gameSoundSetList[i] as PredefinedSoundSet;
                ss.Unload();
            }

            gameSoundSetList.Clear();
        }


        /// <summary>
        /// Builds a set of the given type from a config without tracking or loading it. The caller
        /// loads it or hands it to MenuSounds or MusicSounds, which load it when the system is
        /// active and the category is enabled.
        /// </summary>
        public PredefinedSoundSet LoadNonGameSoundSet(string configFilename, SoundType sType)
        {
            PredefinedSoundSetConfig sounds = CGame.Instance.ResourceManager.GetPredefinedSoundSetConfigUnmanaged(configFilename);
            CResourceManager.DataSource dataSource = new CResourceManager.DataSource();
            dataSource.CopyFrom(CGame.Instance.ResourceManager);

            PredefinedSoundSet ss = new PredefinedSoundSet(new Guid(sounds.GUID), CGame.Instance.ResourceManager, this,
                sounds.SoundFilenames, dataSource, sType);

            return ss;
        }
        #endregion

        #region Load/Play/Unload Sound Interface
        /// <summary>
        /// Pins the byte array so its address can be passed to hssNET. A nonzero result from load
        /// is treated as failure, and the half-built object is disposed and null returned. An empty
        /// array throws at soundData[0] before anything is loaded.
        /// </summary>
        public unsafe hssNET.Sound LoadSound(byte[] soundData)
        {
            hssNET.Sound mySound = new hssNET.Sound();

            // MUST have been created with the fixed keyword
            fixed (byte* d = &soundData[0])
            {
                IntPtr soundPtr = new IntPtr(d);

                if (mySound.load(soundPtr) != 0)
                {
                    mySound.Dispose();
                    mySound = null;
                }
            }

            return mySound;
        }
        
        /// <summary>
        /// Same as LoadSound, but produces a Music object from the data.
        /// </summary>
        public unsafe hssNET.Music LoadMusic(byte[] musicData)
        {
            hssNET.Music myMusic = new hssNET.Music();

            fixed (byte* d = &musicData[0])
            {
                IntPtr musicPtr = new IntPtr(d);

                if (myMusic.load(musicPtr) != 0)
                {
                    myMusic.Dispose();
                    myMusic = null;
                }
            }

            return myMusic;
        }

        /// <summary>
        /// Detaches the object from every slot in all pools before disposing it, so no slot keeps a
        /// reference to a disposed sound; objects of other types are only detached.
        /// </summary>
        public void UnloadSound(object sound)
        {
            this.RemoveFromChannel(sound, this.menuSoundChannels);
            this.RemoveFromChannel(sound, this.gameSoundChannels);
            this.RemoveFromChannel(sound, this.musicSoundChannels);

            hssNET.Sound hekkuSound = sound as hssNET.Sound;
            hssNET.Music hekkuMusic = sound as hssNET.Music;

            if (hekkuSound != null)
            {
                hekkuSound.Dispose();
            }
            else if (hekkuMusic != null)
            {
                hekkuMusic.Dispose();
            }
        }

        /// <summary>
        /// Returns false without touching any channel when the system is inactive or the category
        /// is disabled. Otherwise it picks the category's volume and pool and delegates. Music
        /// always forces, so with one music channel a new track replaces the current one.
        /// </summary>
        public bool PlaySound(object sound, SoundType stype, bool force)
        {
            UInt16 volume = UInt16.MaxValue;
            CSoundChannel[] channels = null;

            if (!isActive ||
                (stype == SoundType.Music && enableMusic == false) ||
                (stype == SoundType.Game && enableSound == false) ||
                (stype == SoundType.Menu && enableSound == false))
            {
                return false; // No one can hear us, why go through the rest
            }

            switch (stype)
            {
                case SoundType.Menu:
                    volume = menuVolume;
                    channels = menuSoundChannels;
                    break;

                case SoundType.Game:
                    volume = gameVolume;
                    channels = gameSoundChannels;
                    break;

                case SoundType.Music:
                    volume = musicVolume;
                    channels = musicSoundChannels;
                    force = true;
                    break;
            }

            return PlaySound(sound, volume, channels, force);
        }
            
        /// <summary>
        /// Stops every slot in every pool that holds this object; the object stays loaded and can
        /// be played again.
        /// </summary>
        public void StopSound(object sound)
        {
            this.RemoveFromChannel(sound, this.menuSoundChannels);
            this.RemoveFromChannel(sound, this.musicSoundChannels);
            this.RemoveFromChannel(sound, this.gameSoundChannels);
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Linear search by GUID; returns null when no game set has it.
        /// </summary>
        private PredefinedSoundSet GetGameSoundSet(Guid guid)
        {
            PredefinedSoundSet ss = null;

            for (int i = 0; i < this.gameSoundSetList.Count; ++i)
            {
                ss = gameSoundSetList[i] as PredefinedSoundSet;
                if (ss.GUID.CompareTo(guid) == 0)
                {
                    return ss;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs before each play and on each Update, so IsAvailable reflects sounds that ended
        /// since the last check.
        /// </summary>
        private void CheckChannelsForCompleteSounds()
        {
            for (int i = 0; i < this.menuSoundChannels.Length; ++i)
            {
                this.menuSoundChannels[i].CheckHasFinished();
            }

            for (int i = 0; i < this.musicSoundChannels.Length; ++i)
            {
                this.musicSoundChannels[i].CheckHasFinished();
            }

            for (int i = 0; i < this.gameSoundChannels.Length; ++i)
            {
                this.gameSoundChannels[i].CheckHasFinished();
            }
        }

        /// <summary>
        /// After a successful play, any other slot that still records the same native channel
        /// number is released without stopping the speaker, because that channel now carries the
        /// new sound. Example: a game slot holds native channel 3, a menu sound then gets channel
        /// 3, and the game slot is marked free.
        /// </summary>
        private void CloseOtherChannelsWithSameNativeID(CSoundChannel playingChannel)
        {
            for (int i = 0; i < this.menuSoundChannels.Length; ++i)
            {
                if (menuSoundChannels[i] != playingChannel &&
                    menuSoundChannels[i].NativeChannel == playingChannel.NativeChannel)
                {
                    menuSoundChannels[i].MarkStopped();
                }
            }

            for (int i = 0; i < this.musicSoundChannels.Length; ++i)
            {
                if (musicSoundChannels[i] != playingChannel &&
                    musicSoundChannels[i].NativeChannel == playingChannel.NativeChannel)
                {
                    musicSoundChannels[i].MarkStopped();
                }
            }

            for (int i = 0; i < this.gameSoundChannels.Length; ++i)
            {
                if (gameSoundChannels[i] != playingChannel &&
                    gameSoundChannels[i].NativeChannel == playingChannel.NativeChannel)
                {
                    gameSoundChannels[i].MarkStopped();
                }
            }
        }

        /// <summary>
        /// A looped sound that is already playing is left running and counts as success, and a
        /// non-looping one is restarted on its own slot. Otherwise the first free slot is used;
        /// with no free slot, slot 0 is taken over only when force is set. Each successful start
        /// gets the category volume and clears stale claims on the same native channel.
        /// </summary>
        private bool PlaySound(object sound, UInt16 volume, CSoundChannel[] channels, bool force)
        {
            // Refreshes first so that finished sounds neither block free slots nor match the
            // already-playing check.
            CheckChannelsForCompleteSounds();
            int i;

            // Figure out if a channel is playing the sound already
            for (i = 0; i < channels.Length; ++i)
            {
                if (channels[i].SoundInstance == sound)
                {
                    // Looping sounds keep playing instead of restarting, so repeated Play calls on
                    // music do not jump back to the start.
                    if (sound is hssNET.Sound && (sound as hssNET.Sound).loop())
                    {
                        return true;
                    }

                    if (sound is hssNET.Music && (sound as hssNET.Music).loop())
                    {
                        return true;
                    }

                    // A non-looping sound is stopped and started again on the same slot, so one
                    // sound does not occupy two slots of a pool.
                    channels[i].Stop();
                    bool result = channels[i].Play(sound);

                    if (result == true)
                    {
                        channels[i].SetVolume(volume);
                        CloseOtherChannelsWithSameNativeID(channels[i]);
                    }

                    return result;
                }
            }

            // Figure out if a channel is available
            int channelNum = -1;

            for (i = 0; i < channels.Length; ++i)
            {
                if (channels[i].IsAvailable)
                {
                    channelNum = i;
                    break;
                }
            }

            if (channelNum == -1)   // No channels are available
            {
                // Example: both game slots are busy with other sounds and force is false, so
                // nothing plays and the method returns false at the end.
                if (force == true)  // If this were set to false, then we'd play no sound
                {
                    // Assign the sound to the first channel
                    channels[0].Stop();

                    bool result = channels[0].Play(sound);

                    if (result == true)
                    {
                        channels[0].SetVolume(volume);
                        CloseOtherChannelsWithSameNativeID(channels[0]);
                    }

                    return result;
                }
            }
            else
            {
                bool result = channels[channelNum].Play(sound);

                if (result == true)
                {
                    channels[channelNum].SetVolume(volume);
                    CloseOtherChannelsWithSameNativeID(channels[channelNum]);
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Only busy slots are updated, since free ones get the volume when their next sound
        /// starts.
        /// </summary>
        private void AdjustVolume(UInt16 volume, CSoundChannel[] channels)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                if (channels[i].IsAvailable == false)
                {
                    channels[i].SetVolume(volume);
                }
            }
        }

        /// <summary>
        /// Stops every matching slot, not just the first.
        /// </summary>
        private void RemoveFromChannel(object sound, CSoundChannel[] channels)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                if (channels[i].SoundInstance == sound)
                {
                    channels[i].Stop();
                }
            }
        }

        private void ClearChannels(CSoundChannel[] channels)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                channels[i].Stop();
            }
        }
        #endregion
    }
}
