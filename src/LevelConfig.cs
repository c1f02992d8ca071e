using System;
using Cavemen.Engine;

namespace Cavemen
{
    /// <summary>
    /// CLevelConfig - Pure serialization container for per-level config information
    /// </summary>
    public sealed class CLevelConfig
    {
        /// <summary>
        /// This is excluded from serialization. IsCompatible compares a loaded version against it.
        /// </summary>
        [CNonSerializedAttribute] public static readonly CavemanGameVersion CurrentVersion = new CavemanGameVersion(1,0,0);

        //
        // Serialized Data
        //

        public string           LevelName = null;
        public string           Intro = null;           // Script file to send to intro screen
        public string           Outro = null;           // Script file for the outro screen

        public int              LevelWidth = 0;
        public int              LevelHeight = 0;

        public int              TotalCavemen = 0;       // Total number of cavemen to appear on this level
        /// <summary>
        /// Validated to 0..TotalCavemen; 0 means no Ugg, and CLevelResult then treats Ugg as
        /// absent.
        /// </summary>
        public int              UggPosition = 0;        // What position in the group who "Ugg" appears (1=first, 10=last, 0=none)
        public float            CavemenSpawnDelay = 0;  // Rate at which cavemen appear; (approx) number of seconds between each caveman spawging

        public int              Survivors = 0;          // How many cavemen you have to save to gain the level
        public float            StartLevelDelay = 0;    // Number of seconds to delay control after the level begins

        // Level Resources:
        public string           BackgroundImage = null;
        public string           DirtImage = null;
        public string           StoneImage = null;
        public string           WaterImage = null;
        public string           DirtCollisionSurface = null;
        public string           StoneCollisionSurface = null;
        public string           WaterCollisionSurface = null;
        public string           GroundCollisionSurfaceCache = null;
        public string           CavemanConfigStandard = null;
        public string           CavemanConfigUgg = null;

        // Objects:
        public CLevelObjectInstance     EntranceCave = null;
        public CLevelObjectInstance     ExitCave = null;
        public CLevelObjectInstance[]   LethalObstacles = null;
        public CLevelObjectInstance[]   PushableObstacles = null;
        public CLevelObjectInstance[]   Targets = null;
        public CLevelObjectInstance[]   Pickups = null;                 // Contains all (randomized) pickups even those in the ability count sections

        //
        // Music Options (New for V2)
        //

        public string           MusicSoundSetFilename = null;            // (optional) Null if user to force input, else music sound set will be used
        public string           MusicSoundSetGUID = null;                // (optional) Used to determine if filename can be ignored in favour of already loaded set

        // Abilities:
        public int              AbilityCountBlocker = 0;
        public int              AbilityCountTunneler = 0;
        public int              AbilityCountDigger = 0;
        public int              AbilityCountBurrower = 0;
        public int              AbilityCountParachuter = 0;
        public int              AbilityCountGlider = 0;
        public int              AbilityCountClimber = 0;
        public int              AbilityCountThrower = 0;
        public int              AbilityCountLongJumper = 0;
        public int              AbilityCountSlingShotter = 0;
        public int              AbilityCountPusher = 0;
        public int              AbilityCountExploder = 0;                       // (Nuked)

        //
        // Other Data (Nonserialized)
        //

        internal string                 cacheResourcePrefix = "";       // Either "Levels\" if is original, else campaign dir (lowercase, minus 'Campaigns\')
        internal CBitmap                cBackgroundImage = null;
        internal CBitmap                cDirtImage = null;
        internal CBitmap                cStoneImage = null;
        internal CBitmap                cWaterImage = null;
        internal BitSurface             cDirtCollisionSurface = null;
        internal BitSurface             cStoneCollisionSurface = null;
        /// <summary>
        /// Collision surfaces are always loaded fresh by IntelligentCacheResources and never shared
        /// from a cached config.
        /// </summary>
        internal BitSurface             cWaterCollisionSurface = null;      // Dynamically updated; DO NOT TRUST THIS DATA
        internal BitSurface             cGroundCollisionSurfaceCache = null;// Dynamically updated; DO NOT TRUST THIS DATA
        internal CavemanConfig          cCavemanConfigStandard = null;
        internal CavemanConfig          cCavemanConfigUgg = null;
        /// <summary>
        /// This is filled whenever MusicSoundSetFilename is non-null, and MusicSoundSetGUID must
        /// then be a parseable GUID.
        /// </summary>
        internal PredefinedSoundSet     cMusicSoundSet = null;              // Only filled if MusicSoundSetFilename and GUID are both filled
      
        //
        // Functions
        //

        // Returns true if level is valid, else false if something is wrong (errorString filled with reason why)
        public bool Validate(ref string errorString)
        {
            // Simple validate:
            if(LevelWidth <= 0)
            {
                errorString = "LevelWidth (" + LevelWidth + ") must be greater than 0";
                return false;
            }
            if(LevelHeight <= 0)
            {
                errorString = "LevelHeight (" + LevelHeight + ") must be greater than 0";
                return false;
            }
            if(TotalCavemen <= 0)
            {
                errorString = "TotalCavemen (" + TotalCavemen + ") must be greater than 0";
                return false;
            }
            // UggPosition 0 means Ugg is absent. Otherwise it is a 1-based slot in the group, so
            // with 10 cavemen the allowed values are 0 to 10.
            if(UggPosition < 0 || UggPosition > TotalCavemen)
            {
                errorString = "UggPosition (" + UggPosition + ") must be between 0 and TotalCavemen (" + TotalCavemen + ") inclusive";
                return false;
            }
            // Zero passes these checks despite the message wording. For example, Survivors = 0 is
            // valid, and a level with 0 survivors required can always be passed.
            if(CavemenSpawnDelay < 0)
            {
                errorString = "CavemenSpawnDelay (" + CavemenSpawnDelay + ") must be greater than 0";
                return false;
            }
            // Survivors is not checked against TotalCavemen, so a value above the total passes
            // here, although CanMoveOn could then never succeed.
            if(Survivors < 0)
            {
                errorString = "Survivors (" + Survivors + ") must be greater than 0";
                return false;
            }
            if(StartLevelDelay < 0)
            {
                errorString = "StartLevelDelay (" + StartLevelDelay + ") must be greater than 0";
                return false;
            }
            // Only the caveman configs and the caves are required. Image and surface names may be
            // null, and null makes IntelligentCacheResources skip them.
            if(CavemanConfigStandard == null)
            {
                errorString = "CavemanConfigStandard may not be null";
                return false;
            }
            if(CavemanConfigUgg == null)
            {
                errorString = "CavemanConfigUgg may not be null";
                return false;
            }
            if(EntranceCave == null)
            {
                errorString = "EntranceCave may not be null";
                return false;
            }
            if(ExitCave == null)
            {
                errorString = "ExitCave may not be null";
                return false;
            }
            return true;
        }

        // Always call this method and never manually generate one of these!  This allows us to setup sample files we'll use to test the system
        public static void SaveDefault(string filename)
        {
            // The sample is 240x320 with 10 cavemen, Ugg 5th, and 5 of them needing to survive. It
            // passes Validate. No music and no ability counts are set.
            CLevelConfig data = new CLevelConfig();
            data.LevelWidth = 240;
            data.LevelHeight = 320;
            data.TotalCavemen = 10;
            data.UggPosition = 5;
            data.CavemenSpawnDelay = 2.0f;
            data.Survivors = 5;
            data.StartLevelDelay = 2.0f;
            data.BackgroundImage = "BackgroundImage.bmp";
            data.DirtImage = "Dirt.bmp";
            data.StoneImage = "Stone.bmp";
            data.WaterImage = "Water.bmp";
            data.DirtCollisionSurface = "DirtSurface.bin";
            data.StoneCollisionSurface = "StoneSurface.bin";
            data.WaterCollisionSurface = "WaterSurface.bin";
            data.GroundCollisionSurfaceCache = "GroundSurfaceCache.bin";
            data.CavemanConfigStandard = "CavemanStandard.xml.txt";
            data.CavemanConfigUgg = "CavemanUgg.xml.txt";
            data.EntranceCave = new CLevelObjectInstance("EntranceCave.xml.txt", 0, 0);
            data.ExitCave = new CLevelObjectInstance("ExitCave.xml.txt", 100, 100);
            data.LethalObstacles = new CLevelObjectInstance[2];
            data.LethalObstacles[0] = new CLevelObjectInstance("Lethal1.xml.txt", 10, 10);
            data.LethalObstacles[1] = new CLevelObjectInstance("Lethal2.xml.txt", 20, 20);
            data.PushableObstacles = new CLevelObjectInstance[1];
            data.PushableObstacles[0] = new CLevelObjectInstance("Pushable.xml.txt", 50, 50);
            // Null arrays are allowed. AbilityAvailable handles a null Pickups array.
            data.Targets = null;
            data.Pickups = null;

            SimpleXmlSerializer.Serialize(data, filename);
        }

        //
        // Public Helpers
        //

        // Called by GameRunner when progress is enabled to indicate what resources need caching
        internal void IntelligentCacheResources(CLevelConfig cache, CResourceManager resourceManager, CResourceManager.LoadingProgressIndicator loadingProgress)
        {
            // Set my prefix
            cacheResourcePrefix = resourceManager.GetFullPath("_ARCHIVE_", CResourceManager.DataSubdirectory.Levels);

            // Load our background image first since it displays an early progress update
            if(loadingProgress != null)
                loadingProgress.UpdateLoadingProgress(0.1f, "Painting Scene");
            // Each resource is optional; a null name leaves its loaded field null. Progress values
            // rise 0.1, 0.2, 0.3 so the indicator moves forward in order.
            if(BackgroundImage != null)
            {
                // The cached bitmap is reused only when both names match and both configs resolved
                // them from the same prefix (or the name holds '?'). It is then registered with
                // this resource manager so it stays known after the old config is dropped.
                if(cache != null && CompareResourceNames(BackgroundImage, cache.BackgroundImage, cache))
                {
                    cBackgroundImage = cache.cBackgroundImage;
                    resourceManager.AddUniqueBitmap(BackgroundImage, cBackgroundImage);
                }
                else
                    cBackgroundImage = resourceManager.GetBitmap(BackgroundImage);
            }

            // Load our collision surfaces and terrain
            if(loadingProgress != null)
                loadingProgress.UpdateLoadingProgress(0.2f, "Building Terrain");
            // Terrain bitmaps and collision surfaces are always loaded fresh and never taken from
            // the cache. Collision surfaces are changed during play, so a cached copy could hold a
            // previous game's state.
            if(DirtImage != null)
                cDirtImage = resourceManager.GetBitmap(DirtImage);
            if(StoneImage != null)
                cStoneImage = resourceManager.GetBitmap(StoneImage);
            if(WaterImage != null)
                cWaterImage = resourceManager.GetBitmap(WaterImage);
            if(DirtCollisionSurface != null)
                cDirtCollisionSurface = resourceManager.GetCollisionBitSurface(DirtCollisionSurface);
            if(StoneCollisionSurface != null)
                cStoneCollisionSurface = resourceManager.GetCollisionBitSurface(StoneCollisionSurface);
            if(WaterCollisionSurface != null)
                cWaterCollisionSurface = resourceManager.GetCollisionBitSurface(WaterCollisionSurface);
            if(GroundCollisionSurfaceCache != null)
                cGroundCollisionSurfaceCache = resourceManager.GetCollisionBitSurface(GroundCollisionSurfaceCache);

            // Load our cavemen
            if(loadingProgress != null)
                loadingProgress.UpdateLoadingProgress(0.3f, "Waking Up Cavemen");
            if(CavemanConfigStandard != null)
            {
                if(cache != null && CompareResourceNames(CavemanConfigStandard, cache.CavemanConfigStandard, cache))
                {
                    cCavemanConfigStandard = cache.cCavemanConfigStandard;
                    resourceManager.AddUniqueCavemanConfigIntelligent(CavemanConfigStandard, this, cCavemanConfigStandard, loadingProgress);
                }
                else
                {
                    // The cache's reference is cleared when its config does not match, so the old
                    // config no longer holds it once this level loads its own.
                    if(cache != null)
                        cache.cCavemanConfigStandard = null;
                    cCavemanConfigStandard = resourceManager.GetCavemanConfigIntelligent(CavemanConfigStandard, this, loadingProgress);
                }
            }
            if(CavemanConfigUgg != null)
            {
                if(cache != null && CompareResourceNames(CavemanConfigUgg, cache.CavemanConfigUgg, cache))
                {
                    cCavemanConfigUgg = cache.cCavemanConfigUgg;
                    // Standard and Ugg may share one cached config object. Registering it a second
                    // time under the Ugg name is skipped in that case.
                    if(cCavemanConfigUgg != cCavemanConfigStandard)
                        resourceManager.AddUniqueCavemanConfigIntelligent(CavemanConfigUgg, this, cCavemanConfigUgg, null);
                }
                else
                {
                    if(cache != null)
                        cache.cCavemanConfigUgg = null;
                    // Unlike the standard config, the Ugg config loads with no progress indicator,
                    // so the loading bar only advances once for cavemen.
                    cCavemanConfigUgg = resourceManager.GetCavemanConfigIntelligent(CavemanConfigUgg, this, null);
                }
            }

            // New for V2, load the music set
            if(MusicSoundSetFilename != null)
            {
                CSoundSystem ss = CGame.Instance.SoundSystem;
                // A filename without a GUID is loaded from the filename; new Guid still throws on a
                // GUID string that is not valid.
                if(MusicSoundSetGUID != null && ss.MusicSounds.GUID.CompareTo(new Guid(MusicSoundSetGUID)) == 0)
                    cMusicSoundSet = ss.MusicSounds;
                else
                    cMusicSoundSet = CGame.Instance.SoundSystem.LoadNonGameSoundSet(MusicSoundSetFilename, CSoundSystem.SoundType.Music);

                // Set as current music
                ss.MusicSounds = cMusicSoundSet;
            }
        }

        private bool CompareResourceNames(string thisResource, string otherResource, CLevelConfig other)
        {
            // Names are compared case-sensitively with ==. Two nulls also compare equal and reach
            // IndexOf, which throws on a null receiver.
            if(thisResource == otherResource)
            {
                // Shortcut; they are dynamically generated
                if(thisResource.IndexOf('?') != -1)
                    return true;
                // The same file name under different level or campaign folders is a different
                // resource, so the prefixes must match too.
                return cacheResourcePrefix == other.cacheResourcePrefix;
            }
            return false;
        }

        // Called when level is over:
        internal void ClearLevelSpecificData()
        {
            // Clear out level bitmaps:
            DirtImage = null;
            // Background and caveman configs are kept while terrain is dropped, so the next
            // level's IntelligentCacheResources can reuse them through its cache argument. The
            // terrain name fields are nulled as well, which means this config cannot reload its
            // terrain.
            cDirtImage = null;
            cDirtCollisionSurface = null;

            StoneImage = null;
            cStoneImage = null;
            cStoneCollisionSurface = null;

            WaterImage = null;
            cWaterImage = null;
            cWaterCollisionSurface = null;

            // GroundCollisionSurfaceCache keeps its name; only the loaded surface is released.
            cGroundCollisionSurfaceCache = null;
        }

        public bool AbilityAvailable(Caveman.Ability ability)
        {
            switch(ability)
            {
                case Caveman.Ability.Blocker:           if(AbilityCountBlocker > 0) return true;               break;
                case Caveman.Ability.Tunneler:          if(AbilityCountTunneler > 0) return true;              break;
                case Caveman.Ability.Digger:            if(AbilityCountDigger > 0) return true;                break;
                case Caveman.Ability.Burrower:          if(AbilityCountBurrower > 0) return true;              break;
                case Caveman.Ability.Parachuter:        if(AbilityCountParachuter > 0) return true;            break;
                case Caveman.Ability.Glider:            if(AbilityCountGlider > 0) return true;                break;
                case Caveman.Ability.Climber:           if(AbilityCountClimber > 0) return true;               break;
                case Caveman.Ability.Thrower:           if(AbilityCountThrower > 0) return true;               break;
                case Caveman.Ability.LongJumper:        if(AbilityCountLongJumper > 0) return true;            break;
                case Caveman.Ability.SlingShotter:      if(AbilityCountSlingShotter > 0) return true;          break;
                case Caveman.Ability.Pusher:            if(AbilityCountPusher > 0) return true;                break;

                case Caveman.Ability.Exploder:          if(AbilityCountExploder > 0) return true;              break;
            }

            // Break and search instead since we can't count it as easily
            if(Pickups == null)
                return false;
            for(int i=0; i<Pickups.Length; i++)
            {
                // Any pickup with a matching ability counts, even one whose AbilityCount is 0.
                if(((CPickupObjectInstance)Pickups[i]).Ability == ability)
                    return true;
            }
            return false;
        }

        // Returns true if the level should be considered compatible, else returns false
        public static bool IsCompatible(CavemanGameVersion version)
        {
            // Check versions only currently
            if(CurrentVersion.Compare(version)==0)
            {
                if(version.Platform == -1 || version.Platform == CurrentVersion.Platform)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// CLevelObjectInstance - Serializable option for specifying an object instance (config filename and xy pos)
    /// </summary>
    public class CLevelObjectInstance
    {
        public string               ConfigFilename = null;                  // Filename of config; if null no object is specified
        public int                  X = 0;                                          // Position of object
        public int                  Y = 0;
    
        // Constructors
        public CLevelObjectInstance()
        {
        }

        public CLevelObjectInstance(string configFilename, int x, int y)
        {
            ConfigFilename = configFilename;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// CPickupObjectInstance - Serializable option for specifying a pickup instance (x,y object info, ability, and count)
    /// </summary>
    public class CPickupObjectInstance : CLevelObjectInstance
    {
        public Caveman.Ability      Ability               = Caveman.Ability.None;       // Determines which ability instance
        public int                  AbilityCount          = 0;                                    // Number of abilities in this instance

        // Constructors
        public CPickupObjectInstance()
        {
        }

        public CPickupObjectInstance(string configFilename, int x, int y, Caveman.Ability ability, int abilityCount) : base(configFilename, x, y)
        {
            Ability = ability;
            AbilityCount = abilityCount;
        }
    }

    /// <summary>
    /// CLevelResult - Serializable as level results (saved as part of no options system)
    /// </summary>
    public sealed class CLevelResult
    {
        public int          TotalCavemen = 0;       // Total number of cavemen on the level
        public int          TotalMustSurvive = 0;   // Total number of cavemen that need to survive
        public int          TotalSurvived = 0;      // Total number of cavemen that survived
        public bool         UggPresent = false;     // If true, Ugg is on this level
        public bool         UggSurvived = false;    // If true, Ugg survived

        //
        // Functions
        //
        public void UpdateStats(CLevelConfig level, int totalSurvived, bool uggSurvived)
        {
            TotalCavemen = level.TotalCavemen;
            TotalMustSurvive = level.Survivors;
            TotalSurvived = totalSurvived;
            // Any nonzero UggPosition marks Ugg as present. Validate only allows 1 to TotalCavemen
            // for that.
            UggPresent = (level.UggPosition==0) ? false : true;
            UggSurvived = uggSurvived;
        }

        /// <summary>
        /// Passing requires at least TotalMustSurvive rescued and, if Ugg is present, Ugg among
        /// them. For example, with 5 required, 5 survivors without Ugg does not pass.
        /// </summary>
        public bool CanMoveOn()
        {
            if(TotalSurvived < TotalMustSurvive)
                return false;
            if(UggPresent && !UggSurvived)
                return false;
            return true;
        }
    }

    /// <summary>
    /// CPlayerProfileConfig - Serializable as player profile container (save options will call this)
    /// </summary>
    public sealed class CPlayerProfileConfig
    {
        //
        // Serializable Data
        //

        public CUserSoundOptions    SoundOptions = new CUserSoundOptions();             // Always available and valid

        public CPlayerCampaignProgress[] ActiveCampaigns = null;      // List of potential campaign progress data (or null for none)

        //
        // Functions
        //

        // Always call this method and never manually generate one of these!  This allows us to setup sample files we'll use to test the system
        public static void SaveDefault(string filename)
        {
            CPlayerProfileConfig data = new CPlayerProfileConfig();

            SimpleXmlSerializer.Serialize(data, filename);
        }

        // Returns NULL if campaign doesn't exist (else returns it if found)
        public CPlayerCampaignProgress FindCampaignProgress(string guid)
        {
            CPlayerCampaignProgress campaign = null;

            if(ActiveCampaigns == null)
                return null;

            // An entry is matched by GUID with case-sensitive string equality. A null element in
            // the array throws here.
            for(int i=0; i<ActiveCampaigns.Length; i++)
            {
                campaign = ActiveCampaigns[i];

                if(campaign.GUID == guid)
                    return campaign;
            }

            return null;
        }

        // Returns the campaign progress data if exists, else creates a new instance and expands array first
        public CPlayerCampaignProgress FindOrAddCampaignProgress(string name, string guid)
        {
            // Lookup is by GUID only. If a campaign with this GUID already exists, its stored name
            // is kept even when the name argument differs.
            CPlayerCampaignProgress campaign = FindCampaignProgress(guid);

            if(campaign == null)
            {
                // The array grows by exactly one per new campaign, so each add copies the whole
                // array. Entries keep their order, and the new one is always placed last.
                int existingCount = (ActiveCampaigns == null) ? 0 : ActiveCampaigns.Length;
                CPlayerCampaignProgress[] newList = new CPlayerCampaignProgress[existingCount+1];

                // Copy existing
                for(int i=0; i<existingCount; i++)
                    newList[i] = ActiveCampaigns[i];

                ActiveCampaigns = newList;

                // Create new element and return it
                campaign = new CPlayerCampaignProgress(name, guid);
                ActiveCampaigns[ActiveCampaigns.Length-1] = campaign;
            }

            return campaign;
        }
    }

    /// <summary>
    /// CPlayerCampaignProgress - Serializable as player campaign progress data
    /// </summary>
    public class CPlayerCampaignProgress
    {
        //
        // Serializable Data
        //

        public string      Name = null;                // Name of campaign
        public string      GUID = null;                // GUID of campaign
        public int         CurrentArea = 0;            // Current area it's on
        public int         CurrentLevel = 0;           // Current level it's on
        public bool        Completed = false;          // If true, campaigns are done (UNSED NOW)

        //
        // Constructors
        //
        public CPlayerCampaignProgress()
        {
        }

        public CPlayerCampaignProgress(string name, string guid)
        {
            Name = name;
            GUID = guid;
        }
    }
}
