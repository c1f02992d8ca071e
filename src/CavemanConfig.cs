/*
 * Holds caveman settings in two layers. Public fields name resource files and tuning numbers, and
 * SimpleXmlSerializer writes them out. Internal c-prefixed fields hold the loaded bitmaps,
 * animations, sound set, projectile config and collision surfaces. SaveDefault fills the public
 * layer with stock names and numbers and saves it. CacheResources loads every named resource,
 * while IntelligentCacheResources loads only what is still missing and what the level's enabled
 * abilities need, reporting progress and working out the dirt transparency colour from the
 * clearing bitmaps; AddCachedResources registers loaded objects back into a resource manager under
 * their names, and SetDirtTransparencyColor discards clearing bitmaps when the colour changes.
 */
using System;
using Cavemen.Engine;
using System.Drawing;

namespace Cavemen
{
	/// <summary>
	/// Every member is a plain public or internal field with no properties or validation, so the
	/// serializer and the caching methods read and write them directly.
	/// </summary>
	public class CavemanConfig : WorldObjectConfig
	{
		/// <summary>
		/// Writes a default configuration to filename. Only the fields assigned below get stock
		/// values. The sound set name and GUID, the sound IDs, DirtTransparencyColor and the
		/// ...BitmapsCache lists keep their initializers, which are null or -1. A file saved from
		/// here therefore names no sound set and no clearing bitmaps, and IntelligentCacheResources
		/// will keep the White dirt colour for it and load no clearing bitmaps.
		/// </summary>
		public static void SaveDefault(string filename)
		{
			// A new instance starts with every field at its declared initializer, so anything not
			// assigned in this method is serialized as that initial value.
			CavemanConfig config = new CavemanConfig();

			// Caveman Graphics
			config.IdleImage = "Idle.bmp";
			// Animation entries are names that the caching methods pass to GetAnimationResource;
			// nothing here checks that the files exist.
			config.IdleAnimation = "IdleAnim.xml.txt";
			config.SpawnAnimation = "SpawnAnimation.xml.txt";
			config.WalkLeftAnimation = "WalkLeftAnimation.xml.txt";
			config.WalkRightAnimation = "WalkRightAnimation.xml.txt";
			// Both flip animations are loaded for every level by IntelligentCacheResources, before
			// its first progress report.
			config.FlipLeftRightAnimation = "FlipLeftRightAnimation.xml.txt";
			config.FlipRightLeftAnimation = "FlipRightLeftAnimation.xml.txt";
			config.FallAnimation = "FallAnimation.xml.txt";
			config.BlockAnimation = "BlockAnimation.xml.txt";
			config.DiggingAnimation = "DiggingAnimation.xml.txt";
			config.SplattingAnimation = "SplattingAnimation.xml.txt";
			config.DrowningAnimation = "DrowningAnimation.xml.txt";
			config.ExitingAnimation = "ExitingAnimation.xml.txt";
			config.ClimbLeftAnimation = "ClimbLeftAnimation.xml.txt";
			config.ClimbRightAnimation = "ClimbRightAnimation.xml.txt";
			config.BurrowingLeftAnimation = "BurrowingLeftAnimation.xml.txt";
			config.BurrowingRightAnimation = "BurrowingRightAnimation.xml.txt";
			config.TunnelingLeftAnimation = "TunnelingLeftAnimation.xml.txt";
			config.TunnelingRightAnimation = "TunnelingRightAnimation.xml.txt";
			// The parachute and glider names only load in IntelligentCacheResources when the level
			// makes the parachuter or glider ability available.
			config.ParachuteOpenAnimation = "ParachuteOpenAnimation.xml.txt";
			config.ParachutingAnimation = "ParachutingAnimation.xml.txt";
			config.GliderOpenLeftAnimation = "GliderOpenLeftAnimation.xml.txt";
			config.GlidingLeftAnimation = "GlidingLeftAnimation.xml.txt";
			config.GliderOpenRightAnimation = "GliderOpenRightAnimation.xml.txt";
			config.GlidingRightAnimation = "GlidingRightAnimation.xml.txt";

			// The soaring pair after the jumping pair loads when either the long jumper or the
			// thrower ability is available, so it serves both abilities.
			config.JumpingLeftAnimation = "JumpingLeftAnimation.xml.txt";
			config.JumpingRightAnimation = "JumpingRightAnimation.xml.txt";
			config.SoaringLeftAnimation = "SoaringLeftAnimation.xml.txt";
			config.SoaringRightAnimation = "SoaringRightAnimation.xml.txt";
			// The thrower wait and throw animations are gated on the thrower ability alone.
			config.ThrowerWaitLeftAnimation = "ThrowerWaitLeftAnimation.xml.txt";
			config.ThrowerWaitRightAnimation = "ThrowerWaitRightAnimation.xml.txt";
			config.ThrowLeftAnimation = "ThrowLeftAnimation.xml.txt";
			config.ThrowRightAnimation = "ThrowRightAnimation.xml.txt";
			config.SlingshootLeftAnimation = "SlingshootLeftAnimation.xml.txt";
			config.SlingshootRightAnimation = "SlingshootRightAnimation.xml.txt";
			// Unlike its neighbours, this name is loaded with GetProjectileConfig, so it must name
			// a projectile configuration rather than an animation.
			config.SlingshootProjectile = "SlingshootProjectile.xml.txt";
			config.PushLeftAnimation = "PushLeftAnimation.xml.txt";
			config.PushRightAnimation = "PushRightAnimation.xml.txt";
			// Both explosion animations load without any ability check in
			// IntelligentCacheResources.
			config.ExplosionCountdownAnimation = "ExplosionCountdownAnimation.xml.txt";
			config.ExplosionAnimation = "ExplosionAnimation.xml.txt";

			// Caveman Icons
			config.AbilityIcons = new string[] {
				null,
				"BlockerIcon.bmp",
				"BurrowerIcon.bmp",
				"ClimberIcon.bmp",
				"DiggerIcon.bmp",
				"ExploderIcon.bmp",
				"GliderIcon.bmp",
				"LongJumperIcon.bmp",
				"ParachuterIcon.bmp",
				"PusherIcon.bmp",
				"SlingShotterIcon.bmp",
				"TunnelerIcon.bmp",
				"ThrowerIcon.bmp"
			};

			// Clearing Data
			config.ExplodingClearData = new string[] { "ExplodingClearData.bin" };
			// Each clearing entry is a list, so an action can have several collision surfaces. The
			// caching methods load one BitSurface per name and create the matching bitmap array
			// with the same length.
			config.DiggingClearData = new string[] { "DiggingClearData.bin" };
			config.BurrowingLeftClearData = new string[] { "BurrowingLeftClearData.bin" };
			config.BurrowingRightClearData = new string[] { "BurrowingRightClearData.bin" };
			config.TunnelingLeftClearData = new string[] { "TunnelingLeftClearData.bin" };
			config.TunnelingRightClearData = new string[] { "TunnelingRightClearData.bin" };

			// Caveman Configuration Values
			config.WalkMaxStepHeight = 5;
			// This class never reads these tuning numbers itself; it only writes them here and
			// serializes them.
			config.WalkSpeed = 5;
			config.FallSpeed = 20;
			config.DiggingSpeed = 2;
			config.DiggingMaxDepth = 20;
			config.FallingMaxSafeHeight = 100;
			config.DrownFallSpeed = 10;
			config.DrownTime = 2.5F;
			config.ClimbSpeed = 2.5F;
			config.BurrowingSpeed = 2;
			config.BurrowingMaxDepth = 20;
			config.TunnelingSpeed = 2;
			config.TunnelingMaxDepth = 20;
			config.ParachutingFallSpeed = 10;
			config.GlidingHorizontalSpeed = 5;
			config.SoaringHorizontalDistance = 50;

			// Save the config
			SimpleXmlSerializer.Serialize(config, filename);
		}

		#region Properties

		/// <summary>
		/// IdleImage is the one caveman graphic loaded as a plain bitmap through GetBitmap rather
		/// than as an animation.
		/// </summary>
		public string IdleImage = null;

		// Caveman Graphics
		public string IdleAnimation = null;
		/// <summary>
		/// Each name below pairs with an internal c-prefixed AnimationResource field of the same
		/// stem. A null name leaves that cached field untouched in every caching method.
		/// </summary>
		public string SpawnAnimation = null;
		public string WalkLeftAnimation = null;
		public string WalkRightAnimation = null;
		public string FlipLeftRightAnimation = null;
		public string FlipRightLeftAnimation = null;
		public string FallAnimation = null;
		public string BlockAnimation = null;
		public string DiggingAnimation = null;
		public string SplattingAnimation = null;
		public string DrowningAnimation = null;
		public string ExitingAnimation = null;
		public string ClimbLeftAnimation = null;
		public string ClimbRightAnimation = null;
		public string BurrowingLeftAnimation = null;
		public string BurrowingRightAnimation = null;
		public string TunnelingLeftAnimation = null;
		public string TunnelingRightAnimation = null;
		public string ParachuteOpenAnimation = null;
		public string ParachutingAnimation = null;
		public string GliderOpenLeftAnimation = null;
		public string GlidingLeftAnimation = null;
		public string GliderOpenRightAnimation = null;
		public string GlidingRightAnimation = null;
		public string JumpingLeftAnimation = null;
		public string JumpingRightAnimation = null;
		public string SoaringLeftAnimation = null;
		public string SoaringRightAnimation = null;
		public string ThrowerWaitLeftAnimation = null;
		public string ThrowerWaitRightAnimation = null;
		public string ThrowLeftAnimation = null;
		public string ThrowRightAnimation = null;
		public string SlingshootLeftAnimation = null;
		public string SlingshootRightAnimation = null;
		public string SlingshootProjectile = null;
		public string PushLeftAnimation = null;
		public string PushRightAnimation = null;
		public string ExplosionCountdownAnimation = null;
		public string ExplosionAnimation = null;

		// Sounds
		public string SoundSetFilename = null;
		/// <summary>
		/// Whenever SoundSetFilename is set, both caching methods parse this with new Guid(...). It
		/// must then hold a GUID string, because a null or malformed value makes the constructor
		/// throw before the sound set loads.
		/// </summary>
		public string SoundSetGUID = null;
		/// <summary>
		/// The sound IDs default to -1, and this class does not read them.
		/// </summary>
		public int DrownSoundID = -1;
		public int SplatSoundID = -1;
		public int ExplodeSoundID = -1;
		public int ExitSoundID = -1;

		// Caveman Icons
		public string[] AbilityIcons = null;

		// Clearing Data
		public string[] ExplodingClearData = null;
		public string[] DiggingClearData = null;
		public string[] BurrowingLeftClearData = null;
		public string[] BurrowingRightClearData = null;
		public string[] TunnelingLeftClearData = null;
		public string[] TunnelingRightClearData = null;

		// Clearing Colour
		public CColor DirtTransparencyColor = null;

		/// <summary>
		/// These optional bitmap names match the clearing lists by index. They are read only when
		/// the matching clearing list is non-null. The loading loops run over this list's own
		/// length while writing into an array sized from the clearing list, so this list must not
		/// be longer than it.
		/// </summary>
		public string[] ExplodingClearDataBitmapsCache = null;
		public string[] DiggingClearDataBitmapsCache = null;
		public string[] BurrowingLeftClearDataBitmapsCache = null;
		public string[] BurrowingRightClearDataBitmapsCache = null;
		public string[] TunnelingLeftClearDataBitmapsCache = null;
		public string[] TunnelingRightClearDataBitmapsCache = null;

		// Caveman Configuration Values
		public int WalkMaxStepHeight = 0;
		public float WalkSpeed = 0.0F;
		public float FallSpeed = 0.0F;
		public float DiggingSpeed = 0.0F;
		public int DiggingMaxDepth = 0;
		public int FallingMaxSafeHeight = 0;
		public float DrownTime = 0;
		public float DrownFallSpeed = 0.0F;
		public float ClimbSpeed = 0.0F;
		public float BurrowingSpeed = 0.0F;
		public int BurrowingMaxDepth = 0;
		public float TunnelingSpeed = 0.0F;
		public int TunnelingMaxDepth = 0;
		public float ParachutingFallSpeed = 0.0F;
		public float GlidingHorizontalSpeed = 0.0F;
		public int SoaringHorizontalDistance = 0;

		#endregion

		#region Cache Properties

		/// <summary>
		/// Cache fields are filled by CacheResources or IntelligentCacheResources. They stay null
		/// for any resource that is not named or, on the intelligent path, not needed by the level.
		/// </summary>
		internal CBitmap cIdleImage = null;

		// Caveman Graphics
		internal AnimationResource cIdleAnimation = null;
		internal AnimationResource cSpawnAnimation = null;
		internal AnimationResource cWalkLeftAnimation = null;
		internal AnimationResource cWalkRightAnimation = null;
		internal AnimationResource cFlipLeftRightAnimation = null;
		internal AnimationResource cFlipRightLeftAnimation = null;
		internal AnimationResource cFallAnimation = null;
		internal AnimationResource cBlockAnimation = null;
		internal AnimationResource cDiggingAnimation = null;
		internal AnimationResource cSplattingAnimation = null;
		internal AnimationResource cDrowningAnimation = null;
		internal AnimationResource cExitingAnimation = null;
		internal AnimationResource cClimbLeftAnimation = null;
		internal AnimationResource cClimbRightAnimation = null;
		internal AnimationResource cBurrowingLeftAnimation = null;
		internal AnimationResource cBurrowingRightAnimation = null;
		internal AnimationResource cTunnelingLeftAnimation = null;
		internal AnimationResource cTunnelingRightAnimation = null;
		internal AnimationResource cParachuteOpenAnimation = null;
		internal AnimationResource cParachutingAnimation = null;
		internal AnimationResource cGliderOpenLeftAnimation = null;
		internal AnimationResource cGlidingLeftAnimation = null;
		internal AnimationResource cGliderOpenRightAnimation = null;
		internal AnimationResource cGlidingRightAnimation = null;
		internal AnimationResource cJumpingLeftAnimation = null;
		internal AnimationResource cJumpingRightAnimation = null;
		internal AnimationResource cSoaringLeftAnimation = null;
		internal AnimationResource cSoaringRightAnimation = null;
		internal AnimationResource cThrowerWaitLeftAnimation = null;
		internal AnimationResource cThrowerWaitRightAnimation = null;
		internal AnimationResource cThrowLeftAnimation = null;
		internal AnimationResource cThrowRightAnimation = null;
		internal AnimationResource cSlingshootLeftAnimation = null;
		internal AnimationResource cSlingshootRightAnimation = null;
		/// <summary>
		/// The sound set is loaded through the game's sound system instead of the resource manager,
		/// and AddCachedResources does not register it.
		/// </summary>
		internal PredefinedSoundSet cSoundSet = null;
		/// <summary>
		/// This is the only projectile-type cache. It is loaded with GetProjectileConfig and
		/// registered with AddUniqueProjectileConfig.
		/// </summary>
		internal ProjectileConfig cSlingshootProjectile = null;
		internal AnimationResource cPushLeftAnimation = null;
		internal AnimationResource cPushRightAnimation = null;
		internal AnimationResource cExplosionCountdownAnimation = null;
		internal AnimationResource cExplosionAnimation = null;

		/// <summary>
		/// Sized once from AbilityCount, so every AbilityIcons list must cover at least that many
		/// slots.
		/// </summary>
		internal CBitmap[] cAbilityIcons = new CBitmap[(int)Caveman.Ability.AbilityCount];

		// Clearing Data
		internal System.Drawing.Color cDirtTransparencyColor = System.Drawing.Color.White;
		/// <summary>
		/// The dirt colour above stays White until a configured or detected colour replaces it.
		/// Each BitSurface array holds one collision surface per clearing name. The CBitmap array
		/// beside it is created with the same length, and an entry stays null where no cache bitmap
		/// name exists or loading was skipped.
		/// </summary>
		internal BitSurface[] cExplodingClearData = null;
		internal CBitmap[] cExplodingClearDataBitmaps = null;
		internal BitSurface[] cDiggingClearData = null;
		internal CBitmap[] cDiggingClearDataBitmaps = null;
		internal BitSurface[] cBurrowingLeftClearData = null;
		internal BitSurface[] cBurrowingRightClearData = null;
		internal CBitmap[] cBurrowingLeftClearDataBitmaps = null;
		internal CBitmap[] cBurrowingRightClearDataBitmaps = null;
		internal BitSurface[] cTunnelingLeftClearData = null;
		internal BitSurface[] cTunnelingRightClearData = null;
		internal CBitmap[] cTunnelingLeftClearDataBitmaps = null;
		internal CBitmap[] cTunnelingRightClearDataBitmaps = null;

		#endregion

		#region Cache Methods

		/// <summary>
		/// Loads every named resource without regard to which abilities a level allows, overwriting
		/// whatever the cache fields already hold. Clearing bitmaps are loaded as they are: unlike
		/// IntelligentCacheResources, this method sets no transparent colour on them and does not
		/// detect the dirt colour.
		/// </summary>
		internal void CacheResources(CResourceManager resourceManager)
		{
			// Caveman Graphics
			if(IdleImage != null)
			{
				// A null name skips the load and leaves the cache field as it was, so a resource
				// cached earlier survives if its name is later cleared.
				cIdleImage = resourceManager.GetBitmap(IdleImage);
			}
			if(IdleAnimation != null)
			{
				cIdleAnimation = resourceManager.GetAnimationResource(IdleAnimation);
			}
			if(SpawnAnimation != null)
			{
				cSpawnAnimation = resourceManager.GetAnimationResource(SpawnAnimation);
			}
			if(WalkLeftAnimation != null)
			{
				cWalkLeftAnimation = resourceManager.GetAnimationResource(WalkLeftAnimation);
			}
			if(WalkRightAnimation != null)
			{
				cWalkRightAnimation = resourceManager.GetAnimationResource(WalkRightAnimation);
			}
			if(FlipLeftRightAnimation != null)
			{
				cFlipLeftRightAnimation = resourceManager.GetAnimationResource(FlipLeftRightAnimation);
			}
			if(FlipRightLeftAnimation != null)
			{
				cFlipRightLeftAnimation = resourceManager.GetAnimationResource(FlipRightLeftAnimation);
			}
			if(FallAnimation != null)
			{
				cFallAnimation = resourceManager.GetAnimationResource(FallAnimation);
			}
			if(BlockAnimation != null)
			{
				// The blocker animation and the other ability-specific animations load here even
				// when a level does not allow the ability; only IntelligentCacheResources filters
				// by ability.
				cBlockAnimation = resourceManager.GetAnimationResource(BlockAnimation);
			}
			if(DiggingAnimation != null)
			{
				cDiggingAnimation = resourceManager.GetAnimationResource(DiggingAnimation);
			}
			if(SplattingAnimation != null)
			{
				cSplattingAnimation = resourceManager.GetAnimationResource(SplattingAnimation);
			}
			if(DrowningAnimation != null)
			{
				cDrowningAnimation = resourceManager.GetAnimationResource(DrowningAnimation);
			}
			if(ExitingAnimation != null)
			{
				cExitingAnimation = resourceManager.GetAnimationResource(ExitingAnimation);
			}
			if(ClimbLeftAnimation != null)
			{
				cClimbLeftAnimation = resourceManager.GetAnimationResource(ClimbLeftAnimation);
			}
			if(ClimbRightAnimation != null)
			{
				cClimbRightAnimation = resourceManager.GetAnimationResource(ClimbRightAnimation);
			}
			if (BurrowingLeftAnimation != null)
			{
				cBurrowingLeftAnimation = resourceManager.GetAnimationResource(BurrowingLeftAnimation);
			}
			if (BurrowingRightAnimation != null)
			{
				cBurrowingRightAnimation = resourceManager.GetAnimationResource(BurrowingRightAnimation);
			}
			if (TunnelingLeftAnimation != null)
			{
				cTunnelingLeftAnimation = resourceManager.GetAnimationResource(TunnelingLeftAnimation);
			}
			if (TunnelingRightAnimation != null)
			{
				cTunnelingRightAnimation = resourceManager.GetAnimationResource(TunnelingRightAnimation);
			}
			if (ParachuteOpenAnimation != null)
			{
				cParachuteOpenAnimation = resourceManager.GetAnimationResource(ParachuteOpenAnimation);
			}
			if (ParachutingAnimation != null)
			{
				cParachutingAnimation = resourceManager.GetAnimationResource(ParachutingAnimation);
			}
			if (GliderOpenLeftAnimation != null)
			{
				cGliderOpenLeftAnimation = resourceManager.GetAnimationResource(GliderOpenLeftAnimation);
			}
			if (GlidingLeftAnimation != null)
			{
				cGlidingLeftAnimation = resourceManager.GetAnimationResource(GlidingLeftAnimation);
			}
			if (GliderOpenRightAnimation != null)
			{
				cGliderOpenRightAnimation = resourceManager.GetAnimationResource(GliderOpenRightAnimation);
			}
			if (GlidingRightAnimation != null)
			{
				cGlidingRightAnimation = resourceManager.GetAnimationResource(GlidingRightAnimation);
			}
			if (JumpingLeftAnimation != null)
			{
				cJumpingLeftAnimation = resourceManager.GetAnimationResource(JumpingLeftAnimation);
			}
			if (JumpingRightAnimation != null)
			{
				cJumpingRightAnimation = resourceManager.GetAnimationResource(JumpingRightAnimation);
			}
			if (SoaringLeftAnimation != null)
			{
				cSoaringLeftAnimation = resourceManager.GetAnimationResource(SoaringLeftAnimation);
			}
			if (SoaringRightAnimation != null)
			{
				cSoaringRightAnimation = resourceManager.GetAnimationResource(SoaringRightAnimation);
			}
			if (ThrowerWaitLeftAnimation != null)
			{
				cThrowerWaitLeftAnimation = resourceManager.GetAnimationResource(ThrowerWaitLeftAnimation);
			}
			if (ThrowerWaitRightAnimation != null)
			{
				cThrowerWaitRightAnimation = resourceManager.GetAnimationResource(ThrowerWaitRightAnimation);
			}
			if (ThrowLeftAnimation != null)
			{
				cThrowLeftAnimation = resourceManager.GetAnimationResource(ThrowLeftAnimation);
			}
			if (ThrowRightAnimation != null)
			{
				cThrowRightAnimation = resourceManager.GetAnimationResource(ThrowRightAnimation);
			}
			if (SlingshootLeftAnimation != null)
			{
				cSlingshootLeftAnimation = resourceManager.GetAnimationResource(SlingshootLeftAnimation);
			}
			if (SlingshootRightAnimation != null)
			{
				cSlingshootRightAnimation = resourceManager.GetAnimationResource(SlingshootRightAnimation);
			}
			// Caveman Sound Set
			if(SoundSetFilename != null)
			{
				// Reloads the sound set on every call. The GUID string is parsed first, so
				// SoundSetGUID must be valid whenever a file name is set.
				cSoundSet = CGame.Instance.SoundSystem.LoadGameSoundSet(new Guid(SoundSetGUID), SoundSetFilename);
			}
			if (SlingshootProjectile != null)
			{
				cSlingshootProjectile = resourceManager.GetProjectileConfig(SlingshootProjectile);
			}
			if (PushLeftAnimation != null)
			{
				cPushLeftAnimation = resourceManager.GetAnimationResource(PushLeftAnimation);
			}
			if (PushRightAnimation != null)
			{
				cPushRightAnimation = resourceManager.GetAnimationResource(PushRightAnimation);
			}
			if (ExplosionCountdownAnimation != null)
			{
				cExplosionCountdownAnimation = resourceManager.GetAnimationResource(ExplosionCountdownAnimation);
			}
			if (ExplosionAnimation != null)
			{
				cExplosionAnimation = resourceManager.GetAnimationResource(ExplosionAnimation);
			}

			// Caveman Icons
			for (int i = 0; i < (int)Caveman.Ability.AbilityCount; i++)
			{
				// AbilityIcons is indexed for every ability up to AbilityCount with no null or
				// length check, so the list must exist and have at least that many entries. A null
				// or empty name, like the first entry of the default list, leaves that icon slot
				// null.
				if(AbilityIcons[i] != null && AbilityIcons[i] != "")
				{
					cAbilityIcons[i] = resourceManager.GetBitmap(AbilityIcons[i]);
				}
			}

			// Clearing Color
			if(DirtTransparencyColor != null)
			{
				// A configured colour replaces the cached one. When none is configured, the cached
				// colour keeps its previous value, which is White on a fresh instance.
				cDirtTransparencyColor = DirtTransparencyColor;
			}

			// Clearing Data
			if(ExplodingClearData != null)
			{
				// Loads one collision surface per clearing name, in list order. Index i here
				// therefore matches index i in the name list that AddCachedResources later uses as
				// the key.
				cExplodingClearData = new BitSurface[ExplodingClearData.Length];
				for(int i = 0; i < cExplodingClearData.Length; i++)
				{
					cExplodingClearData[i] = resourceManager.GetCollisionBitSurface(ExplodingClearData[i]);
				}

				// The bitmap array is created at the clearing list's length even when there are no
				// cache names, so it is non-null afterwards. IntelligentCacheResources treats any
				// non-null bitmap array as a sign that the first load has already happened and
				// does not detect the colour then.
				cExplodingClearDataBitmaps = new CBitmap[ExplodingClearData.Length];
				if(ExplodingClearDataBitmapsCache != null)
				{
					// Loops over the cache list's length while writing into the array sized from
					// ExplodingClearData. With two clearing names and one cache name, index 1
					// stays null; a cache list longer than the clearing list throws
					// IndexOutOfRangeException.
					for(int i = 0; i < ExplodingClearDataBitmapsCache.Length; i++)
					{
						cExplodingClearDataBitmaps[i] = resourceManager.GetBitmap(ExplodingClearDataBitmapsCache[i]);
					}
				}
			}
			// The digging, burrowing and tunneling blocks repeat the exploding pattern, each with
			// its own name and cache lists.
			if(DiggingClearData != null)
			{
				cDiggingClearData = new BitSurface[DiggingClearData.Length];
				for(int i = 0; i < cDiggingClearData.Length; i++)
				{
					cDiggingClearData[i] = resourceManager.GetCollisionBitSurface(DiggingClearData[i]);
				}

				cDiggingClearDataBitmaps = new CBitmap[DiggingClearData.Length];
				if(DiggingClearDataBitmapsCache != null)
				{
					for(int i = 0; i < DiggingClearDataBitmapsCache.Length; i++)
					{
						cDiggingClearDataBitmaps[i] = resourceManager.GetBitmap(DiggingClearDataBitmapsCache[i]);
					}
				}
			}
			if (BurrowingLeftClearData != null)
			{
				cBurrowingLeftClearData = new BitSurface[BurrowingLeftClearData.Length];
				for (int i = 0; i < cBurrowingLeftClearData.Length; i++)
				{
					cBurrowingLeftClearData[i] = resourceManager.GetCollisionBitSurface(BurrowingLeftClearData[i]);
				}

				cBurrowingLeftClearDataBitmaps = new CBitmap[BurrowingLeftClearData.Length];
				if (BurrowingLeftClearDataBitmapsCache != null)
				{
					for (int i = 0; i < BurrowingLeftClearDataBitmapsCache.Length; i++)
					{
						cBurrowingLeftClearDataBitmaps[i] = resourceManager.GetBitmap(BurrowingLeftClearDataBitmapsCache[i]);
					}
				}
			}
			if (BurrowingRightClearData != null)
			{
				cBurrowingRightClearData = new BitSurface[BurrowingRightClearData.Length];
				for (int i = 0; i < cBurrowingRightClearData.Length; i++)
				{
					cBurrowingRightClearData[i] = resourceManager.GetCollisionBitSurface(BurrowingRightClearData[i]);
				}

				cBurrowingRightClearDataBitmaps = new CBitmap[BurrowingRightClearData.Length];
				if (BurrowingRightClearDataBitmapsCache != null)
				{
					for (int i = 0; i < BurrowingRightClearDataBitmapsCache.Length; i++)
					{
						cBurrowingRightClearDataBitmaps[i] = resourceManager.GetBitmap(BurrowingRightClearDataBitmapsCache[i]);
					}
				}
			}
			if (TunnelingLeftClearData != null)
			{
				cTunnelingLeftClearData = new BitSurface[TunnelingLeftClearData.Length];
				for (int i = 0; i < cTunnelingLeftClearData.Length; i++)
				{
					cTunnelingLeftClearData[i] = resourceManager.GetCollisionBitSurface(TunnelingLeftClearData[i]);
				}

				cTunnelingLeftClearDataBitmaps = new CBitmap[TunnelingLeftClearData.Length];
				if (TunnelingLeftClearDataBitmapsCache != null)
				{
					for (int i = 0; i < TunnelingLeftClearDataBitmapsCache.Length; i++)
					{
						cTunnelingLeftClearDataBitmaps[i] = resourceManager.GetBitmap(TunnelingLeftClearDataBitmapsCache[i]);
					}
				}
			}
			if (TunnelingRightClearData != null)
			{
				cTunnelingRightClearData = new BitSurface[TunnelingRightClearData.Length];
				for (int i = 0; i < cTunnelingRightClearData.Length; i++)
				{
					cTunnelingRightClearData[i] = resourceManager.GetCollisionBitSurface(TunnelingRightClearData[i]);
				}

				cTunnelingRightClearDataBitmaps = new CBitmap[TunnelingRightClearData.Length];
				if (TunnelingRightClearDataBitmapsCache != null)
				{
					for (int i = 0; i < TunnelingRightClearDataBitmapsCache.Length; i++)
					{
						cTunnelingRightClearDataBitmaps[i] = resourceManager.GetBitmap(TunnelingRightClearDataBitmapsCache[i]);
					}
				}
			}
		}

		/// <summary>
		/// Loads only resources that are named, not yet cached and needed by levelConfig.
		/// Ability-specific animations, the slingshot projectile and the digging, burrowing and
		/// tunneling clearing data are skipped when their ability is unavailable. Movement, death,
		/// exit and explosion resources and the exploding clearing data always load. Because each
		/// check starts with the cache field being null, repeated calls only fill gaps, for example
		/// when a later level enables another ability. loadingProgress may be null.
		/// </summary>
		internal void IntelligentCacheResources(CLevelConfig levelConfig, CResourceManager resourceManager, CResourceManager.LoadingProgressIndicator loadingProgress)
		{
			// Caveman Graphics
			if(cIdleImage == null && IdleImage != null)
			{
				// The null test on the cache field keeps a resource from an earlier call, so it is
				// neither reloaded nor replaced even if its name has changed since.
				cIdleImage = resourceManager.GetBitmap(IdleImage);
			}
			if(cIdleAnimation == null && IdleAnimation != null)
			{
				cIdleAnimation = resourceManager.GetAnimationResource(IdleAnimation);
			}
			if(cSpawnAnimation == null && SpawnAnimation != null)
			{
				cSpawnAnimation = resourceManager.GetAnimationResource(SpawnAnimation);
			}
			if(cWalkLeftAnimation == null && WalkLeftAnimation != null)
			{
				cWalkLeftAnimation = resourceManager.GetAnimationResource(WalkLeftAnimation);
			}
			if(cWalkRightAnimation == null && WalkRightAnimation != null)
			{
				cWalkRightAnimation = resourceManager.GetAnimationResource(WalkRightAnimation);
			}
			if (cFlipLeftRightAnimation == null && FlipLeftRightAnimation != null)
			{
				cFlipLeftRightAnimation = resourceManager.GetAnimationResource(FlipLeftRightAnimation);
			}
			if (cFlipRightLeftAnimation == null && FlipRightLeftAnimation != null)
			{
				cFlipRightLeftAnimation = resourceManager.GetAnimationResource(FlipRightLeftAnimation);
			}
			// Reports 0.4 once the idle, spawn, walking and flipping resources are in place. The
			// message stays the same at each later step.
			if(loadingProgress != null)
			{
				loadingProgress.UpdateLoadingProgress(0.4F, "Waking Up Cavemen");
			}

			if(cFallAnimation == null && FallAnimation != null)
			{
				cFallAnimation = resourceManager.GetAnimationResource(FallAnimation);
			}
			// Blocker availability is checked inline and last, so AbilityAvailable is called only
			// when the animation is named and still missing.
			if(cBlockAnimation == null && BlockAnimation != null && levelConfig.AbilityAvailable(Caveman.Ability.Blocker))
			{
				cBlockAnimation = resourceManager.GetAnimationResource(BlockAnimation);
			}
			// The digger flag is read once into a local because it also gates the digging clearing
			// data further down.
			bool diggerAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Digger);
			if(cDiggingAnimation == null && DiggingAnimation != null)
			{
				if(diggerAvailable)
				{
					cDiggingAnimation = resourceManager.GetAnimationResource(DiggingAnimation);
				}
			}
			// The splatting, drowning and exiting animations load for every level, whatever
			// abilities it allows.
			if(cSplattingAnimation == null && SplattingAnimation != null)
			{
				cSplattingAnimation = resourceManager.GetAnimationResource(SplattingAnimation);
			}
			if(cDrowningAnimation == null && DrowningAnimation != null)
			{
				cDrowningAnimation = resourceManager.GetAnimationResource(DrowningAnimation);
			}
			if(cExitingAnimation == null && ExitingAnimation != null)
			{
				cExitingAnimation = resourceManager.GetAnimationResource(ExitingAnimation);
			}
			bool climberAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Climber);
			if(cClimbLeftAnimation == null && ClimbLeftAnimation != null)
			{
				if(climberAvailable)
				{
					cClimbLeftAnimation = resourceManager.GetAnimationResource(ClimbLeftAnimation);
				}
			}
			if(cClimbRightAnimation == null && ClimbRightAnimation != null)
			{
				if(climberAvailable)
				{
					cClimbRightAnimation = resourceManager.GetAnimationResource(ClimbRightAnimation);
				}
			}
			// The burrower flag, like the tunneler flag below, is reused later to gate the
			// matching clearing data.
			bool burrowerAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Burrower);
			if (cBurrowingLeftAnimation == null && BurrowingLeftAnimation != null)
			{
				if (burrowerAvailable)
				{
					cBurrowingLeftAnimation = resourceManager.GetAnimationResource(BurrowingLeftAnimation);
				}
			}
			if (cBurrowingRightAnimation == null && BurrowingRightAnimation != null)
			{
				if (burrowerAvailable)
				{
					cBurrowingRightAnimation = resourceManager.GetAnimationResource(BurrowingRightAnimation);
				}
			}
			bool tunnelerAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Tunneler);
			if (cTunnelingLeftAnimation == null && TunnelingLeftAnimation != null)
			{
				if (tunnelerAvailable)
				{
					cTunnelingLeftAnimation = resourceManager.GetAnimationResource(TunnelingLeftAnimation);
				}
			}
			if (cTunnelingRightAnimation == null && TunnelingRightAnimation != null)
			{
				if (tunnelerAvailable)
				{
					cTunnelingRightAnimation = resourceManager.GetAnimationResource(TunnelingRightAnimation);
				}
			}
			bool parachuterAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Parachuter);
			if (cParachuteOpenAnimation == null && ParachuteOpenAnimation != null)
			{
				if (parachuterAvailable)
				{
					cParachuteOpenAnimation = resourceManager.GetAnimationResource(ParachuteOpenAnimation);
				}
			}
			if (cParachutingAnimation == null && ParachutingAnimation != null)
			{
				if (parachuterAvailable)
				{
					cParachutingAnimation = resourceManager.GetAnimationResource(ParachutingAnimation);
				}
			}
			// Progress reaches 0.5 after the parachute animations and before the glider ones.
			if (loadingProgress != null)
			{
				loadingProgress.UpdateLoadingProgress(0.5F, "Waking Up Cavemen");
			}
			bool gliderAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Glider);
			if (cGliderOpenLeftAnimation == null && GliderOpenLeftAnimation != null)
			{
				if (gliderAvailable)
				{
					cGliderOpenLeftAnimation = resourceManager.GetAnimationResource(GliderOpenLeftAnimation);
				}
			}
			if (cGlidingLeftAnimation == null && GlidingLeftAnimation != null)
			{
				if (gliderAvailable)
				{
					cGlidingLeftAnimation = resourceManager.GetAnimationResource(GlidingLeftAnimation);
				}
			}
			if (cGliderOpenRightAnimation == null && GliderOpenRightAnimation != null)
			{
				if (gliderAvailable)
				{
					cGliderOpenRightAnimation = resourceManager.GetAnimationResource(GliderOpenRightAnimation);
				}
			}
			if (cGlidingRightAnimation == null && GlidingRightAnimation != null)
			{
				if (gliderAvailable)
				{
					cGlidingRightAnimation = resourceManager.GetAnimationResource(GlidingRightAnimation);
				}
			}
			bool longJumperAvailable = levelConfig.AbilityAvailable(Caveman.Ability.LongJumper);
			if (cJumpingLeftAnimation == null && JumpingLeftAnimation != null)
			{
				if (longJumperAvailable)
				{
					cJumpingLeftAnimation = resourceManager.GetAnimationResource(JumpingLeftAnimation);
				}
			}
			if (cJumpingRightAnimation == null && JumpingRightAnimation != null)
			{
				if (longJumperAvailable)
				{
					cJumpingRightAnimation = resourceManager.GetAnimationResource(JumpingRightAnimation);
				}
			}
			// The thrower flag is read before the soaring animations because they load when either
			// the long jumper or the thrower is available. With long jumping disabled and throwing
			// enabled, both soaring animations still load.
			bool throwerAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Thrower);
			if (cSoaringLeftAnimation == null && SoaringLeftAnimation != null)
			{
				if (longJumperAvailable || throwerAvailable)
				{
					cSoaringLeftAnimation = resourceManager.GetAnimationResource(SoaringLeftAnimation);
				}
			}
			if (cSoaringRightAnimation == null && SoaringRightAnimation != null)
			{
				if (longJumperAvailable || throwerAvailable)
				{
					cSoaringRightAnimation = resourceManager.GetAnimationResource(SoaringRightAnimation);
				}
			}
			if (cThrowerWaitLeftAnimation == null && ThrowerWaitLeftAnimation != null)
			{
				if (throwerAvailable)
				{
					cThrowerWaitLeftAnimation = resourceManager.GetAnimationResource(ThrowerWaitLeftAnimation);
				}
			}
			if (cThrowerWaitRightAnimation == null && ThrowerWaitRightAnimation != null)
			{
				if (throwerAvailable)
				{
					cThrowerWaitRightAnimation = resourceManager.GetAnimationResource(ThrowerWaitRightAnimation);
				}
			}
			if (cThrowLeftAnimation == null && ThrowLeftAnimation != null)
			{
				if (throwerAvailable)
				{
					cThrowLeftAnimation = resourceManager.GetAnimationResource(ThrowLeftAnimation);
				}
			}
			if (cThrowRightAnimation == null && ThrowRightAnimation != null)
			{
				if (throwerAvailable)
				{
					cThrowRightAnimation = resourceManager.GetAnimationResource(ThrowRightAnimation);
				}
			}
			// 0.6 is the last progress report. Nothing reports progress for the rest of this
			// method, including the clearing data.
			if (loadingProgress != null)
			{
				loadingProgress.UpdateLoadingProgress(0.6F, "Waking Up Cavemen");
			}
			bool slingshotterAvailable = levelConfig.AbilityAvailable(Caveman.Ability.SlingShotter);
			if (cSlingshootLeftAnimation == null && SlingshootLeftAnimation != null)
			{
				if (slingshotterAvailable)
				{
					cSlingshootLeftAnimation = resourceManager.GetAnimationResource(SlingshootLeftAnimation);
				}
			}
			if (cSlingshootRightAnimation == null && SlingshootRightAnimation != null)
			{
				if (slingshotterAvailable)
				{
					cSlingshootRightAnimation = resourceManager.GetAnimationResource(SlingshootRightAnimation);
				}
			}
			// The projectile config follows the slingshotter flag, like the two slingshot
			// animations.
			if (cSlingshootProjectile == null && SlingshootProjectile != null)
			{
				if (slingshotterAvailable)
				{
					cSlingshootProjectile = resourceManager.GetProjectileConfig(SlingshootProjectile);
				}
			}
			bool pusherAvailable = levelConfig.AbilityAvailable(Caveman.Ability.Pusher);
			if (cPushLeftAnimation == null && PushLeftAnimation != null)
			{
				if (pusherAvailable)
				{
					cPushLeftAnimation = resourceManager.GetAnimationResource(PushLeftAnimation);
				}
			}
			if (cPushRightAnimation == null && PushRightAnimation != null)
			{
				if (pusherAvailable)
				{
					cPushRightAnimation = resourceManager.GetAnimationResource(PushRightAnimation);
				}
			}
			// Both explosion animations load with no ability check. So does the exploding clearing
			// data below.
			if (cExplosionCountdownAnimation == null && ExplosionCountdownAnimation != null)
			{
				cExplosionCountdownAnimation = resourceManager.GetAnimationResource(ExplosionCountdownAnimation);
			}
			if (cExplosionAnimation == null && ExplosionAnimation != null)
			{
				cExplosionAnimation = resourceManager.GetAnimationResource(ExplosionAnimation);
			}

			// Caveman Sound Set
			if(SoundSetFilename != null)
			{
				// Unlike every other resource here, the sound set has no cache check and is loaded
				// again on each call.
				cSoundSet = CGame.Instance.SoundSystem.LoadGameSoundSet(new Guid(SoundSetGUID), SoundSetFilename);
			}

			// Caveman Icons
			for (int i = 0; i < (int)Caveman.Ability.AbilityCount; i++)
			{
				// Icons load for every ability, not only the available ones. The same length rule
				// on AbilityIcons as in CacheResources applies, and only empty slots are filled.
				if(cAbilityIcons[i] == null && AbilityIcons[i] != null && AbilityIcons[i] != "")
				{
					cAbilityIcons[i] = resourceManager.GetBitmap(AbilityIcons[i]);
				}
			}

			// Clearing Colour
			System.Drawing.Color transparencyColor = cDirtTransparencyColor;
			// transparencyColor is the colour this call expects the clearing bitmaps to match: the
			// configured DirtTransparencyColor when set, otherwise the currently cached colour.
			bool detectTransparencyColor = false;
			if(DirtTransparencyColor != null)
			{
				transparencyColor = DirtTransparencyColor;
			}
			// Detection is armed only on a first load: a colour is configured and none of the six
			// clearing bitmap arrays exists yet. The configured colour is adopted at once, and the
			// first group that loads bitmaps replaces it. Once any array exists, even one created
			// empty by CacheResources or an earlier call, detection stays off.
			if(DirtTransparencyColor != null && cExplodingClearDataBitmaps == null && cDiggingClearDataBitmaps == null && cBurrowingLeftClearDataBitmaps == null 
				&& cBurrowingRightClearDataBitmaps == null && cTunnelingLeftClearDataBitmaps == null && cTunnelingRightClearDataBitmaps == null)
			{
				detectTransparencyColor = true;
				cDirtTransparencyColor = DirtTransparencyColor;
			}

			// Clearing Data
			if(cExplodingClearData == null && ExplodingClearData != null)
			{
				// The exploding clearing data is not gated on the exploder ability, unlike the
				// three groups after it.
				cExplodingClearData = new BitSurface[ExplodingClearData.Length];
				for(int i = 0; i < cExplodingClearData.Length; i++)
				{
					cExplodingClearData[i] = resourceManager.GetCollisionBitSurface(ExplodingClearData[i]);
				}

				cExplodingClearDataBitmaps = new CBitmap[ExplodingClearData.Length];
				if(ExplodingClearDataBitmapsCache != null)
				{
					// Bitmaps load only while detection is pending or the expected colour equals
					// the cached one. If a configured colour differs from the cached colour on a
					// later call, the array is created but every entry stays null.
					if(detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
					{
						for(int i = 0; i < ExplodingClearDataBitmapsCache.Length; i++)
						{
							cExplodingClearDataBitmaps[i] = resourceManager.GetBitmap(ExplodingClearDataBitmapsCache[i]);
							// Each bitmap takes its own top-left pixel as its transparent colour,
							// so that corner must show the colour to drop.
							cExplodingClearDataBitmaps[i].SetTransparentColor(cExplodingClearDataBitmaps[i].GetPixel(0, 0));
						}

						// Use the bitmaps to determine the dirt level transparency color
						if(detectTransparencyColor)
						{
							// The flag is cleared first, so only the first group that loads
							// bitmaps sets the colour. Later groups then pass the equality test
							// because the local and cached colours now match.
							detectTransparencyColor = false;
							// The dirt colour becomes the centre pixel of bitmap 0, using integer
							// halves: a 33 by 20 bitmap is sampled at (16, 10). Reading element 0
							// needs at least one cache name. The result goes into the local, the
							// cache and the public field, so a later serialization of this object
							// saves the detected colour.
							transparencyColor = cDirtTransparencyColor = cExplodingClearDataBitmaps[0].GetPixel(cExplodingClearDataBitmaps[0].Width / 2, cExplodingClearDataBitmaps[0].Height / 2);
							DirtTransparencyColor = cDirtTransparencyColor;
						}
					}
				}
			}
			if(cDiggingClearData == null && DiggingClearData != null)
			{
				// When the digger ability is unavailable, this whole group is skipped. Both arrays
				// stay null, so a later call for a level with digging can still load them.
				if(diggerAvailable)
				{
					cDiggingClearData = new BitSurface[DiggingClearData.Length];
					for(int i = 0; i < cDiggingClearData.Length; i++)
					{
						cDiggingClearData[i] = resourceManager.GetCollisionBitSurface(DiggingClearData[i]);
					}

					cDiggingClearDataBitmaps = new CBitmap[DiggingClearData.Length];
					if(DiggingClearDataBitmapsCache != null)
					{
						if(detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
						{
							for(int i = 0; i < DiggingClearDataBitmapsCache.Length; i++)
							{
								cDiggingClearDataBitmaps[i] = resourceManager.GetBitmap(DiggingClearDataBitmapsCache[i]);
								cDiggingClearDataBitmaps[i].SetTransparentColor(cDiggingClearDataBitmaps[i].GetPixel(0, 0));
							}

							// Use the bitmaps to determine the dirt level transparency color
							if(detectTransparencyColor)
							{
								detectTransparencyColor = false;
								transparencyColor = cDirtTransparencyColor = cDiggingClearDataBitmaps[0].GetPixel(cDiggingClearDataBitmaps[0].Width / 2, cDiggingClearDataBitmaps[0].Height / 2);
								DirtTransparencyColor = cDirtTransparencyColor;
							}
						}
					}
				}
			}
			// Burrowing left and right are separate lists under the burrower flag. Whichever of
			// them loads bitmaps first while detection is pending supplies the dirt colour.
			if (cBurrowingLeftClearData == null && BurrowingLeftClearData != null)
			{
				if (burrowerAvailable)
				{
					cBurrowingLeftClearData = new BitSurface[BurrowingLeftClearData.Length];
					for (int i = 0; i < cBurrowingLeftClearData.Length; i++)
					{
						cBurrowingLeftClearData[i] = resourceManager.GetCollisionBitSurface(BurrowingLeftClearData[i]);
					}

					cBurrowingLeftClearDataBitmaps = new CBitmap[BurrowingLeftClearData.Length];
					if (BurrowingLeftClearDataBitmapsCache != null)
					{
						if (detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
						{
							for (int i = 0; i < BurrowingLeftClearDataBitmapsCache.Length; i++)
							{
								cBurrowingLeftClearDataBitmaps[i] = resourceManager.GetBitmap(BurrowingLeftClearDataBitmapsCache[i]);
								cBurrowingLeftClearDataBitmaps[i].SetTransparentColor(cBurrowingLeftClearDataBitmaps[i].GetPixel(0, 0));
							}

							// Use the bitmaps to determine the dirt level transparency color
							if (detectTransparencyColor)
							{
								detectTransparencyColor = false;
								transparencyColor = cDirtTransparencyColor = cBurrowingLeftClearDataBitmaps[0].GetPixel(cBurrowingLeftClearDataBitmaps[0].Width / 2, cBurrowingLeftClearDataBitmaps[0].Height / 2);
								DirtTransparencyColor = cDirtTransparencyColor;
							}
						}
					}
				}
			}
			if (cBurrowingRightClearData == null && BurrowingRightClearData != null)
			{
				if (burrowerAvailable)
				{
					cBurrowingRightClearData = new BitSurface[BurrowingRightClearData.Length];
					for (int i = 0; i < cBurrowingRightClearData.Length; i++)
					{
						cBurrowingRightClearData[i] = resourceManager.GetCollisionBitSurface(BurrowingRightClearData[i]);
					}

					cBurrowingRightClearDataBitmaps = new CBitmap[BurrowingRightClearData.Length];
					if (BurrowingRightClearDataBitmapsCache != null)
					{
						if (detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
						{
							for (int i = 0; i < BurrowingRightClearDataBitmapsCache.Length; i++)
							{
								cBurrowingRightClearDataBitmaps[i] = resourceManager.GetBitmap(BurrowingRightClearDataBitmapsCache[i]);
								cBurrowingRightClearDataBitmaps[i].SetTransparentColor(cBurrowingRightClearDataBitmaps[i].GetPixel(0, 0));
							}

							// Use the bitmaps to determine the dirt level transparency color
							if (detectTransparencyColor)
							{
								detectTransparencyColor = false;
								transparencyColor = cDirtTransparencyColor = cBurrowingRightClearDataBitmaps[0].GetPixel(cBurrowingRightClearDataBitmaps[0].Width / 2, cBurrowingRightClearDataBitmaps[0].Height / 2);
								DirtTransparencyColor = cDirtTransparencyColor;
							}
						}
					}
				}
			}
			// Tunneling follows the same pattern under the tunneler flag and is the last group
			// that can detect the colour.
			if (cTunnelingLeftClearData == null && TunnelingLeftClearData != null)
			{
				if (tunnelerAvailable)
				{
					cTunnelingLeftClearData = new BitSurface[TunnelingLeftClearData.Length];
					for (int i = 0; i < cTunnelingLeftClearData.Length; i++)
					{
						cTunnelingLeftClearData[i] = resourceManager.GetCollisionBitSurface(TunnelingLeftClearData[i]);
					}

					cTunnelingLeftClearDataBitmaps = new CBitmap[TunnelingLeftClearData.Length];
					if (TunnelingLeftClearDataBitmapsCache != null)
					{
						if (detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
						{
							for (int i = 0; i < TunnelingLeftClearDataBitmapsCache.Length; i++)
							{
								cTunnelingLeftClearDataBitmaps[i] = resourceManager.GetBitmap(TunnelingLeftClearDataBitmapsCache[i]);
								cTunnelingLeftClearDataBitmaps[i].SetTransparentColor(cTunnelingLeftClearDataBitmaps[i].GetPixel(0, 0));
							}

							// Use the bitmaps to determine the dirt level transparency color
							if (detectTransparencyColor)
							{
								detectTransparencyColor = false;
								transparencyColor = cDirtTransparencyColor = cTunnelingLeftClearDataBitmaps[0].GetPixel(cTunnelingLeftClearDataBitmaps[0].Width / 2, cTunnelingLeftClearDataBitmaps[0].Height / 2);
								DirtTransparencyColor = cDirtTransparencyColor;
							}
						}
					}
				}
			}
			if (cTunnelingRightClearData == null && TunnelingRightClearData != null)
			{
				if (tunnelerAvailable)
				{
					cTunnelingRightClearData = new BitSurface[TunnelingRightClearData.Length];
					for (int i = 0; i < cTunnelingRightClearData.Length; i++)
					{
						cTunnelingRightClearData[i] = resourceManager.GetCollisionBitSurface(TunnelingRightClearData[i]);
					}

					cTunnelingRightClearDataBitmaps = new CBitmap[TunnelingRightClearData.Length];
					if (TunnelingRightClearDataBitmapsCache != null)
					{
						if (detectTransparencyColor || (transparencyColor == cDirtTransparencyColor))
						{
							for (int i = 0; i < TunnelingRightClearDataBitmapsCache.Length; i++)
							{
								cTunnelingRightClearDataBitmaps[i] = resourceManager.GetBitmap(TunnelingRightClearDataBitmapsCache[i]);
								cTunnelingRightClearDataBitmaps[i].SetTransparentColor(cTunnelingRightClearDataBitmaps[i].GetPixel(0, 0));
							}

							// Use the bitmaps to determine the dirt level transparency color
							if (detectTransparencyColor)
							{
								detectTransparencyColor = false;
								transparencyColor = cDirtTransparencyColor = cTunnelingRightClearDataBitmaps[0].GetPixel(cTunnelingRightClearDataBitmaps[0].Width / 2, cTunnelingRightClearDataBitmaps[0].Height / 2);
								DirtTransparencyColor = cDirtTransparencyColor;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Registers each loaded resource with resourceManager through the AddUnique methods, keyed
		/// by the name it was loaded from. Only non-null cache entries are passed. The clearing
		/// collision surfaces are registered, but the sound set, the dirt colour and the clearing
		/// bitmaps are not.
		/// </summary>
		public void AddCachedResources(CResourceManager resourceManager)
		{
			// Caveman Graphics
			if(cIdleImage != null)
			{
				// The name field is used as the key, so it must still hold the name the resource
				// was loaded under. If a name changes after caching, the old object is registered
				// under the new name.
				resourceManager.AddUniqueBitmap(IdleImage, cIdleImage);
			}
			if(cIdleAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(IdleAnimation, cIdleAnimation);
			}
			if(cSpawnAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SpawnAnimation, cSpawnAnimation);
			}
			if(cWalkLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(WalkLeftAnimation, cWalkLeftAnimation);
			}
			if(cWalkRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(WalkRightAnimation, cWalkRightAnimation);
			}

			if (cFlipLeftRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(FlipLeftRightAnimation, cFlipLeftRightAnimation);
			}
			if (cFlipRightLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(FlipRightLeftAnimation, cFlipRightLeftAnimation);
			}

			if(cFallAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(FallAnimation, cFallAnimation);
			}
			if(cBlockAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(BlockAnimation, cBlockAnimation);
			}
			if(cDiggingAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(DiggingAnimation, cDiggingAnimation);
			}
			if(cSplattingAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SplattingAnimation, cSplattingAnimation);
			}
			if(cDrowningAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(DrowningAnimation, cDrowningAnimation);
			}
			if(cExitingAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ExitingAnimation, cExitingAnimation);
			}
			if(cClimbLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ClimbLeftAnimation, cClimbLeftAnimation);
			}
			if(cClimbRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ClimbRightAnimation, cClimbRightAnimation);
			}
			if (cBurrowingLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(BurrowingLeftAnimation, cBurrowingLeftAnimation);
			}
			if (cBurrowingRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(BurrowingRightAnimation, cBurrowingRightAnimation);
			}
			if (cTunnelingLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(TunnelingLeftAnimation, cTunnelingLeftAnimation);
			}
			if (cTunnelingRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(TunnelingRightAnimation, cTunnelingRightAnimation);
			}

			if (cParachuteOpenAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ParachuteOpenAnimation, cParachuteOpenAnimation);
			}
			if (cParachutingAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ParachutingAnimation, cParachutingAnimation);
			}
			if (cGliderOpenLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(GliderOpenLeftAnimation, cGliderOpenLeftAnimation);
			}
			if (cGlidingLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(GlidingLeftAnimation, cGlidingLeftAnimation);
			}
			if (cGliderOpenRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(GliderOpenRightAnimation, cGliderOpenRightAnimation);
			}
			if (cGlidingRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(GlidingRightAnimation, cGlidingRightAnimation);
			}
			if (cJumpingLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(JumpingLeftAnimation, cJumpingLeftAnimation);
			}
			if (cJumpingRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(JumpingRightAnimation, cJumpingRightAnimation);
			}
			if (cSoaringLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SoaringLeftAnimation, cSoaringLeftAnimation);
			}
			if (cSoaringRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SoaringRightAnimation, cSoaringRightAnimation);
			}
			if (cThrowerWaitLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ThrowerWaitLeftAnimation, cThrowerWaitLeftAnimation);
			}
			if (cThrowerWaitRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ThrowerWaitRightAnimation, cThrowerWaitRightAnimation);
			}
			if (cThrowLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ThrowLeftAnimation, cThrowLeftAnimation);
			}
			if (cThrowRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ThrowRightAnimation, cThrowRightAnimation);
			}
			if (cSlingshootLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SlingshootLeftAnimation, cSlingshootLeftAnimation);
			}
			if (cSlingshootRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(SlingshootRightAnimation, cSlingshootRightAnimation);
			}
			if (cSlingshootProjectile != null)
			{
				// The projectile goes through AddUniqueProjectileConfig, matching the
				// GetProjectileConfig call that loaded it.
				resourceManager.AddUniqueProjectileConfig(SlingshootProjectile, cSlingshootProjectile);
			}
			if (cPushLeftAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(PushLeftAnimation, cPushLeftAnimation);
			}
			if (cPushRightAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(PushRightAnimation, cPushRightAnimation);
			}
			if (cExplosionCountdownAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ExplosionCountdownAnimation, cExplosionCountdownAnimation);
			}
			if (cExplosionAnimation != null)
			{
				resourceManager.AddUniqueAnimationResource(ExplosionAnimation, cExplosionAnimation);
			}
			
			// Caveman Icons
			for (int i = 0; i < (int)Caveman.Ability.AbilityCount; i++)
			{
				// Icons are keyed by their AbilityIcons entry, and slots with no loaded icon are
				// skipped.
				if(cAbilityIcons[i] != null)
				{
					resourceManager.AddUniqueBitmap(AbilityIcons[i], cAbilityIcons[i]);
				}
			}

			// Clearing Data
			if(cExplodingClearData != null)
			{
				// Walks the cached surface array and reads the name list at the same index, so the
				// name list must not have been shortened since loading.
				for(int i = 0; i < cExplodingClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(ExplodingClearData[i], cExplodingClearData[i]);
				}
			}
			if(cDiggingClearData != null)
			{
				for(int i = 0; i < cDiggingClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(DiggingClearData[i], cDiggingClearData[i]);
				}
			}
			if (cBurrowingLeftClearData != null)
			{
				for (int i = 0; i < cBurrowingLeftClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(BurrowingLeftClearData[i], cBurrowingLeftClearData[i]);
				}
			}
			if (cBurrowingRightClearData != null)
			{
				for (int i = 0; i < cBurrowingRightClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(BurrowingRightClearData[i], cBurrowingRightClearData[i]);
				}
			}
			if (cTunnelingLeftClearData != null)
			{
				for (int i = 0; i < cTunnelingLeftClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(TunnelingLeftClearData[i], cTunnelingLeftClearData[i]);
				}
			}
			if (cTunnelingRightClearData != null)
			{
				for (int i = 0; i < cTunnelingRightClearData.Length; i++)
				{
					resourceManager.AddUniqueCollisionBitSurface(TunnelingRightClearData[i], cTunnelingRightClearData[i]);
				}
			}
		}

		/// <summary>
		/// Stores a new dirt transparency colour and disposes every loaded clearing bitmap. The six
		/// bitmap arrays keep their length but hold only nulls afterwards. The BitSurface arrays
		/// are untouched, so IntelligentCacheResources treats those groups as loaded and does not
		/// refill the bitmaps. The public DirtTransparencyColor field is not changed.
		/// </summary>
		internal void SetDirtTransparencyColor(System.Drawing.Color color)
		{
			// An equal colour returns early, so repeated calls with the same value keep the
			// bitmaps.
			if (cDirtTransparencyColor == color)
				return;

			cDirtTransparencyColor = color;
			// Each entry is disposed and then set to null, so no array keeps a reference to a
			// disposed bitmap. Null entries, such as slots with no cache name, are skipped.
			if (cBurrowingLeftClearDataBitmaps != null)
			{
				for (int i = 0; i < cBurrowingLeftClearDataBitmaps.Length; i++)
				{
					if (cBurrowingLeftClearDataBitmaps[i] != null)
					{
						cBurrowingLeftClearDataBitmaps[i].Dispose();
						cBurrowingLeftClearDataBitmaps[i] = null;
					}
				}
			}
			if (cBurrowingRightClearDataBitmaps != null)
			{
				for (int i = 0; i < cBurrowingRightClearDataBitmaps.Length; i++)
				{
					if (cBurrowingRightClearDataBitmaps[i] != null)
					{
						cBurrowingRightClearDataBitmaps[i].Dispose();
						cBurrowingRightClearDataBitmaps[i] = null;
					}
				}
			}
			// The exploding and digging bitmaps are cleared the same way. The order of the six
			// groups does not affect the result.
			if (cExplodingClearDataBitmaps != null)
			{
				for (int i = 0; i < cExplodingClearDataBitmaps.Length; i++)
				{
					if (cExplodingClearDataBitmaps[i] != null)
					{
						cExplodingClearDataBitmaps[i].Dispose();
						cExplodingClearDataBitmaps[i] = null;
					}
				}
			}
			if (cDiggingClearDataBitmaps != null)
			{
				for (int i = 0; i < cDiggingClearDataBitmaps.Length; i++)
				{
					if (cDiggingClearDataBitmaps[i] != null)
					{
						cDiggingClearDataBitmaps[i].Dispose();
						cDiggingClearDataBitmaps[i] = null;
					}
				}
			}
			if (cTunnelingLeftClearDataBitmaps != null)
			{
				for (int i = 0; i < cTunnelingLeftClearDataBitmaps.Length; i++)
				{
					if (cTunnelingLeftClearDataBitmaps[i] != null)
					{
						cTunnelingLeftClearDataBitmaps[i].Dispose();
						cTunnelingLeftClearDataBitmaps[i] = null;
					}
				}
			}
			if (cTunnelingRightClearDataBitmaps != null)
			{
				for (int i = 0; i < cTunnelingRightClearDataBitmaps.Length; i++)
				{
					if (cTunnelingRightClearDataBitmaps[i] != null)
					{
						cTunnelingRightClearDataBitmaps[i].Dispose();
						cTunnelingRightClearDataBitmaps[i] = null;
					}
				}
			}
		}

		#endregion
	}
}
