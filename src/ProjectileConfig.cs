using System;
using System.Windows.Forms;
using Cavemen.Engine;

namespace Cavemen {
    /// <summary>
    /// A class for storing configuration data for an <see cref="Projectile"/>
    /// </summary>
    [Serializable()]
    public class ProjectileConfig : WorldObjectConfig {
        #region Variables

        #region Public

        /// <summary>
        /// The image to be used when the Projectile is moving and no animation is set.
        /// </summary>
        public string ProjectileImage = null;

        /// <summary>
        /// The animation to be used when the Projectile is moving.
        /// </summary>
        public string ProjectileAnimation = null;

        /// <summary>
        /// The animation to be used when the Projectile is breaking.
        /// </summary>
        public string BreakAnimation = null;

        /// <summary>
        /// Default upward (along the Y-axis) velocity when the projectile is created. Higher negative value = higher speed.
        /// </summary>
        public float DefaultVelocityU;
        /// <summary>
        /// Default maximum absolute velocity.
        /// </summary>
        public float DefaultMaxAbsVelocity;
        /// <summary>
        /// Default acceleration. Must be higher than 0.
        /// </summary>
        public float DefaultAcceleration;
        /// <summary>
        /// Default horizontal (along the X-axis) velocity. Higher positive value = higher speed.
        /// </summary>
        public float DefaultVelocityHorizontal;
        #endregion
        #region Internal
        internal CBitmap cProjectileImage = null;
        internal AnimationResource cProjectileAnimation = null;
        internal AnimationResource cBreakAnimation = null;
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Creates an object with sane default values and serializes it to an xml file at the path provided.
        /// </summary>
        /// <param name="filename"></param>
        public static void SaveDefault(string filename) {
            ProjectileConfig projectileConfig = new ProjectileConfig();
            projectileConfig.ProjectileImage = "ProjectileImage.bmp";
            projectileConfig.ProjectileAnimation = "ProjectileAnimation.xml.txt";
            projectileConfig.BreakAnimation = "BreakAnimation.xml.txt";
            // A negative DefaultVelocityU means the projectile starts by moving upward.
            projectileConfig.DefaultVelocityU = -50;
            projectileConfig.DefaultMaxAbsVelocity = 50;
            projectileConfig.DefaultAcceleration = 40;
            projectileConfig.DefaultVelocityHorizontal = 50;
            SimpleXmlSerializer.Serialize(projectileConfig, filename);
        }

        /// <summary>
        /// This is not virtual, because ProjectileConfig derives from WorldObjectConfig and not
        /// from InteractiveObjectConfig.
        /// </summary>
        internal void CacheResources(CResourceManager resourceManager) {
            if (ProjectileImage != null) {
                cProjectileImage = resourceManager.GetBitmap(ProjectileImage);
            }
            if (ProjectileAnimation != null) {
                cProjectileAnimation = resourceManager.GetAnimationResource(ProjectileAnimation);
            }
            if (BreakAnimation != null) {
                cBreakAnimation = resourceManager.GetAnimationResource(BreakAnimation);
            }
        }

        /// <summary>
        /// This pushes already-cached resources into another manager under their file names,
        /// skipping any that were never loaded.
        /// </summary>
        public void AddCachedResources(CResourceManager resourceManager) {
            if (cProjectileImage != null) {
                resourceManager.AddUniqueBitmap(ProjectileImage, cProjectileImage);
            }
            if (cProjectileAnimation != null) {
                resourceManager.AddUniqueAnimationResource(ProjectileAnimation, cProjectileAnimation);
            }
            if (cBreakAnimation != null) {
                resourceManager.AddUniqueAnimationResource(BreakAnimation, cBreakAnimation);
            }
        }
        #endregion
    }
}
