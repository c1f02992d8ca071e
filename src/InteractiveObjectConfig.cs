/*
 * Holds an interactive object's settings: public fields name resources by file, and CacheResources
 * resolves them into the internal cached fields that InteractiveObject reads. SaveDefault writes a
 * template to XML, and CreateInteractiveObject is overridden by the shown subclass configs to
 * build their own object type.
 */
using Cavemen.Engine;
using System;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for storing configuration data for an <see cref="InteractiveObject"/>
    /// </summary>
    [Serializable()]
    public class InteractiveObjectConfig : WorldObjectConfig {
        #region Variables

        #region Public
        /// <summary>
        /// Offset from the object's position, e.g. rectangle at (4,2) with object at (100,50) gives
        /// a collision box at (104,52).
        /// </summary>
        public CRectangle DefaultCollisionRectangle;

        public string IdleImage = null;
        /// <summary>
        /// If this resolves, SetupIdleSprite uses the looping animation instead of IdleImage.
        /// </summary>
        public string IdleAnimation = null;

        public string SoundSetFilename = null;
        public string SoundSetGUID = null;
        /// <summary>
        /// -1 means no action sound, so Update plays nothing.
        /// </summary>
        public int ActionSoundID = -1;
        #endregion

        #region Internal
        internal CBitmap cIdleImage = null;
        internal AnimationResource cIdleAnimation = null;

        internal PredefinedSoundSet cSoundSet = null;
        #endregion

        #endregion

        public static void SaveDefault(string filename) {
            InteractiveObjectConfig interactiveConfig = new InteractiveObjectConfig();
            interactiveConfig.IdleImage = "Idle.bmp";
            interactiveConfig.IdleAnimation = "IdleAnim.xml.txt";
            interactiveConfig.DefaultCollisionRectangle = new CRectangle(0, 0, 0, 0);
            SimpleXmlSerializer.Serialize(interactiveConfig, filename);
        }

        internal virtual void CacheResources(CResourceManager resourceManager) {
            if (IdleImage != null) {
                cIdleImage = resourceManager.GetBitmap(IdleImage);
            }
            if (IdleAnimation != null) {
                cIdleAnimation = resourceManager.GetAnimationResource(IdleAnimation);
            }

            if (SoundSetFilename != null) {
                // SoundSetGUID must hold a valid Guid string whenever a filename is set, or the
                // Guid constructor throws.
                cSoundSet = CGame.Instance.SoundSystem.LoadGameSoundSet(new Guid(SoundSetGUID), SoundSetFilename);
            }
        }

        public virtual InteractiveObject CreateInteractiveObject() {
            return null;
        }
    }
}
