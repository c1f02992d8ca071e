using Cavemen.Engine;
using System;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for storing configuration data for an <see cref="LethalConfig"/>
    /// </summary>
    [Serializable()]
    public class LethalConfig : InteractiveObjectConfig {
        /// <summary>
        /// The animation to be used when the object is activated.
        /// </summary>
        public string ActionAnimation = null;
        /// <summary>
        /// The obstacle surface to be used when the object is idle.
        /// </summary>
        public string IdleObstacleSurface = null;

        #region Internal
        /// <summary>
        /// cActionAnimation and cIdleObstacleSurface stay null until CacheResources runs with
        /// ActionAnimation and IdleObstacleSurface set.
        /// </summary>
        internal AnimationResource cActionAnimation = null;
        internal BitSurface cIdleObstacleSurface = null;
        #endregion

        public static void SaveDefault(string filename) {
            LethalConfig lethalConfig = new LethalConfig();
            lethalConfig.IdleImage = "Idle.bmp";
            lethalConfig.IdleAnimation = "IdleAnim.xml.txt";
            lethalConfig.DefaultCollisionRectangle = new CRectangle(0, 0, 0, 0);
            lethalConfig.ActionAnimation = "ActionAnimation.xml.txt";
            lethalConfig.IdleObstacleSurface = "IdleObstacleSurface.bin";
            SimpleXmlSerializer.Serialize(lethalConfig, filename);
        }

        /// <summary>
        /// The base resources load first, and then the lethal-specific ones load only when their
        /// names are set.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager) {
            base.CacheResources(resourceManager);
            if (ActionAnimation != null) {
                cActionAnimation = resourceManager.GetAnimationResource(ActionAnimation);
            }
            if (IdleObstacleSurface != null) {
                cIdleObstacleSurface = resourceManager.GetCollisionBitSurface(IdleObstacleSurface);
            }
        }

        /// <summary>
        /// The object is created at the origin, so the caller must set Position afterward.
        /// </summary>
        public override InteractiveObject CreateInteractiveObject() {
            return new Lethal(this);
        }
    }
}
