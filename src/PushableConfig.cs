using Cavemen.Engine;
using System;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for storing configuration data for an <see cref="PushableConfig"/>
    /// </summary>
    [Serializable()]
    public class PushableConfig : InteractiveObjectConfig {
        #region Variables

        #region Public

        /// <summary>
        /// The animation to be used when pushing the Pushable left.
        /// </summary>
        public string PushLeftAnimation = null;
        /// <summary>
        /// The animation to be used when pushing the Pushable right.
        /// </summary>
        public string PushRightAnimation = null;

        /// <summary>
        /// The sprite to be used when the pushable has been pushed left.
        /// </summary>
        public string FinalPushedLeftImage = null;
        /// <summary>
        /// The animation to be used when the pushable has been pushed left.
        /// </summary>
        public string FinalPushedLeftAnimation = null;

        /// <summary>
        /// The sprite to be used when the pushable has been pushed right.
        /// </summary>
        public string FinalPushedRightImage = null;
        /// <summary>
        /// The animation to be used when the pushable has been pushed right.
        /// </summary>
        public string FinalPushedRightAnimation = null;

        /// <summary>
        /// The obstacle surface to be used when the pushable is idle.
        /// </summary>
        public string IdleObstacleSurface = null;
        /// <summary>
        /// The obstacle surface to be used when the pushable has been pushed left.
        /// </summary>
        public string FinalPushedLeftObstacleSurface = null;
        /// <summary>
        /// The obstacle surface to be used when the pushable has been pushed right.
        /// </summary>
        public string FinalPushedRightObstacleSurface = null;

        /// <summary>
        /// The direction in which the Caveman can push the Pushable.
        /// </summary>
        public Pushable.PushDirection PushDirectionLimit;
        #endregion

        #region Internal
        internal AnimationResource cPushLeftAnimation = null;
        internal AnimationResource cPushRightAnimation = null;

        internal CBitmap cFinalPushedLeftImage = null;
        internal AnimationResource cFinalPushedLeftAnimation = null;

        internal CBitmap cFinalPushedRightImage = null;
        internal AnimationResource cFinalPushedRightAnimation = null;

        internal BitSurface cIdleObstacleSurface = null;
        internal BitSurface cFinalPushedLeftObstacleSurface = null;
        internal BitSurface cFinalPushedRightObstacleSurface = null;
        #endregion
        #endregion

        public static void SaveDefault(string filename) {
            PushableConfig pushableConfig = new PushableConfig();
            pushableConfig.IdleImage = "Idle.bmp";
            pushableConfig.IdleAnimation = "IdleAnim.xml.txt";
            pushableConfig.DefaultCollisionRectangle = new CRectangle(0, 0, 0, 0);
            // The template allows pushing in both directions.
            pushableConfig.PushDirectionLimit = Pushable.PushDirection.Either;
            pushableConfig.PushLeftAnimation = "PushLeftAnimation.xml.txt";
            pushableConfig.PushRightAnimation = "PushRightAnimation.xml.txt";
            pushableConfig.FinalPushedLeftImage = "FinalPushedLeftImage.bmp";
            pushableConfig.FinalPushedLeftAnimation = "FinalPushedLeftAnimation.xml.txt";
            pushableConfig.FinalPushedRightImage = "FinalPushedRightImage.bmp";
            pushableConfig.FinalPushedRightAnimation = "FinalPushedRightAnimation.xml.txt";
            pushableConfig.IdleObstacleSurface = "IdleObstacleSurface.bin";
            pushableConfig.FinalPushedLeftObstacleSurface = "FinalPushedLeftObstacleSurface.bin";
            pushableConfig.FinalPushedRightObstacleSurface = "FinalPushedRightObstacleSurface.bin";
            SimpleXmlSerializer.Serialize(pushableConfig, filename);
        }

        /// <summary>
        /// Every resource is optional; a missing final surface leaves the pushed object with no
        /// obstacle surface at all.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager) {
            base.CacheResources(resourceManager);
            if (PushLeftAnimation != null) {
                cPushLeftAnimation = resourceManager.GetAnimationResource(PushLeftAnimation);
            }
            if (PushRightAnimation != null) {
                cPushRightAnimation = resourceManager.GetAnimationResource(PushRightAnimation);
            }

            if (FinalPushedLeftImage != null) {
                cFinalPushedLeftImage = resourceManager.GetBitmap(FinalPushedLeftImage);
            }
            if (FinalPushedLeftAnimation != null) {
                cFinalPushedLeftAnimation = resourceManager.GetAnimationResource(FinalPushedLeftAnimation);
            }
            if (FinalPushedRightImage != null) {
                cFinalPushedRightImage = resourceManager.GetBitmap(FinalPushedRightImage);
            }
            if (FinalPushedRightAnimation != null) {
                cFinalPushedRightAnimation = resourceManager.GetAnimationResource(FinalPushedRightAnimation);
            }

            if (IdleObstacleSurface != null) {
                cIdleObstacleSurface = resourceManager.GetCollisionBitSurface(IdleObstacleSurface);
            }
            if (FinalPushedLeftObstacleSurface != null) {
                cFinalPushedLeftObstacleSurface = resourceManager.GetCollisionBitSurface(FinalPushedLeftObstacleSurface);
            }
            if (FinalPushedRightObstacleSurface != null) {
                cFinalPushedRightObstacleSurface = resourceManager.GetCollisionBitSurface(FinalPushedRightObstacleSurface);
            }
        }

        public override InteractiveObject CreateInteractiveObject() {
            return new Pushable(this);
        }
    }
}
