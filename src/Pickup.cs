using System;
using System.Drawing;
using System.Linq;

namespace Cavemen {
    /// <summary>
    /// A class which describes an interactive object that lets the Caveman pick up magic items.
    /// </summary>
    [Serializable()]
    public class Pickup : InteractiveObject {
        #region Variables
        #region Public: Events
        /// <summary>
        /// Listeners receive the pickup itself and read Ability and AbilityCount from it.
        /// </summary>
        public delegate void AddAbilityHandler(Pickup pickup);
        /// <summary>
        /// An event that will be triggered when the pickup is picked up.
        /// Handle this event, rather than Remove, if you want to add the pickup's ability and count
        /// to a Caveman's current ability and ability count.
        /// </summary>
        public event AddAbilityHandler AddAbility {
            add { addAbilityEvent += value; }
            remove { addAbilityEvent -= value; }
        }
        #endregion

        #region Public: Properties

        public enum State {
            Idle,
            PickingUp,
            None
        }
        /// <summary>
        /// The ability of the pickup.
        /// </summary>
        public Caveman.Ability Ability {
            get { return ability; }
            set { ability = value; }
        }

        /// <summary>
        /// The ability count of the pickup.
        /// </summary>
        public int AbilityCount {
            get { return abilityCount; }
            set { abilityCount = value; }
        }
        #endregion

        #region Private: Misc

        private PickupConfig pickupConfig = null;
        private State currentState = State.Idle;
        private Caveman.Ability ability = Caveman.Ability.None;
        private int abilityCount = 0;
        #endregion

        #region Events
        private AddAbilityHandler addAbilityEvent = null;
        #endregion
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Creates a new Pickup at position (0,0) from a configuration class.
        /// </summary>
        /// <param name="pickupConfig"></param>
        public Pickup(PickupConfig pickupConfig)
            : base(pickupConfig) {
            Init(pickupConfig, new Point(0, 0));
        }

        /// <summary>
        /// Creates a new Pickup at the specified position from a configuration class.
        /// </summary>
        /// <param name="pickupConfig"></param>
        /// <param name="position"></param>
        public Pickup(PickupConfig pickupConfig, Point position)
            : base(pickupConfig) {
            Init(pickupConfig, position);
        }

        public override void Update(float dt) {
            base.Update(dt);
            // Removal waits until the one-shot pickup animation has reached its end.
            if (Animation.Paused) {
                // Object has finished animation
                if (currentState == State.PickingUp) {
                    // Moving to None before raising removal means a later update or collision
                    // cannot raise removal a second time.
                    currentState = State.None;

                    RaiseRemoveEvent();
                }
            }
        }

        /// <summary>
        /// What happens when a Caveman collides with the object.
        /// </summary>
        /// <param name="caveman"></param>
        public override void HandleCavemanCollision(Caveman caveman) {
                    // if a pickup has already been picked up, don't do anything
            if (currentState != State.Idle) { return; }

            // The ability is granted before any animation starts, so it takes effect at the moment
            // of contact.
            if (addAbilityEvent != null) {
                addAbilityEvent(this);
            }

            if (SetupPickupAnimation()) {
                currentState = State.PickingUp;
            }
            else {
                // Without a pickup animation the object asks to be removed at once, within this
                // collision.
                currentState = State.None;

                RaiseRemoveEvent();
            }
        }

        /// <summary>
        /// Returns whether an animation for picking up the pickup was setup.
        /// </summary>
        /// <returns></returns>
        private bool SetupPickupAnimation() {
            if (pickupConfig.cPickupAnimation != null) {
                SetAnimation(pickupConfig.cPickupAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);
                return true;
            }
            else {
                // There is no pickup animation so we raise the remove event
                return false;
            }
        }
        #endregion

        #region Private
        private void Init(PickupConfig pickupConfig, Point position) {
            this.pickupConfig = pickupConfig;
            Position = position;
            ability = pickupConfig.PickupAbility;
            // Each pickup always grants exactly one use, whatever the config says; AbilityCount
            // can be changed afterward through the property.
            abilityCount = 1;
        }
        #endregion
        #endregion
    }
}
