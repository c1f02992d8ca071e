using Cavemen.Engine;
using System;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for storing configuration data for an <see cref="PickupConfig"/>
    /// </summary>
    [Serializable()]
    public class PickupConfig : InteractiveObjectConfig {
        /// <summary>
        /// The animation to be used when the Caveman has picked up the Pickup.
        /// </summary>
        public string PickupAnimation = null;
        /// <summary>
        /// The ability the pickup gives to the Caveman.
        /// </summary>
        public Caveman.Ability PickupAbility = Caveman.Ability.None;

        #region Internal
        internal AnimationResource cPickupAnimation = null;
        #endregion

        public static void SaveDefault(string filename) {
            PickupConfig pickupConfig = new PickupConfig();
            pickupConfig.IdleImage = "Idle.bmp";
            pickupConfig.IdleAnimation = "IdleAnim.xml.txt";
            pickupConfig.DefaultCollisionRectangle = new CRectangle(0, 0, 0, 0);
            pickupConfig.PickupAbility = Caveman.Ability.None;
            pickupConfig.PickupAnimation = "PickupAnimation.xml.txt";
            SimpleXmlSerializer.Serialize(pickupConfig, filename);
        }

        /// <summary>
        /// The pickup animation loads only when its name is set; otherwise the pickup is removed
        /// immediately on contact.
        /// </summary>
        internal override void CacheResources(CResourceManager resourceManager) {
            base.CacheResources(resourceManager);
            if (PickupAnimation != null) {
                cPickupAnimation = resourceManager.GetAnimationResource(PickupAnimation);
            }
        }

        public override InteractiveObject CreateInteractiveObject() {
            return new Pickup(this);
        }
    }
}
