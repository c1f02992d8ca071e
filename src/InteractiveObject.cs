using Cavemen.Engine;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for interactive objects to be placed in the game level.
    /// </summary>
    [Serializable()]
    public abstract class InteractiveObject : WorldObject {
        #region Variables

        #region Public

        /// <summary>
        /// The position of the object in the level.
        /// </summary>
        public override Point Position {
            get { return base.Position; }
            set {
                // Update the collision box
                Point collisionPos = interactiveObjectConfig.DefaultCollisionRectangle.Position;
                // The collision box keeps the configured offset from the object's position; for an
                // offset of (4,10) and a position of (100,50), the box sits at (104,60).
                collisionPos.X += value.X;
                collisionPos.Y += value.Y;

                // The box is moved before base.Position changes, so no reader sees the new
                // position paired with the old box.
                collisionBoxCache.Position = collisionPos;

                base.Position = value;

                // Update the obstacle surface
                if (obstacleSurface != null) {
                    // The unchanged surface is passed as both old and new so that listeners can
                    // re-place it at the new position.
                    if (obstacleSurfaceChangedEvent != null) {
                        obstacleSurfaceChangedEvent(this, obstacleSurface, obstacleSurface);
                    }
                }
            }
        }

        /// <summary>
        /// The same BoundingBox instance is returned on every call and moved in place whenever
        /// Position is set.
        /// </summary>
        public BoundingBox CollisionBox {
            get { return collisionBoxCache; }
        }

        /// <summary>
        /// The current obstacle surface to be used when a Caveman moves into its collision box.
        /// </summary>
        public BitSurface ObstacleSurface {
            get { return obstacleSurface; }
            set {
                // The event fires on every assignment, including null and the surface already in
                // use.
                BitSurface oldVal = obstacleSurface;
                obstacleSurface = value;
                if (obstacleSurfaceChangedEvent != null) {
                    obstacleSurfaceChangedEvent(this, oldVal, value);
                }
            }
        }

        /// <summary>
        /// Whether collision tests should be performed with the object.
        /// </summary>
        public bool CollisionTestEnabled {
            get { return collisionTestEnabled; }
            set { collisionTestEnabled = value; }
        }
        #endregion

        #region Private: Misc

        /// <summary>
        /// This stays null until Init runs, so any Position set before then would throw on the
        /// config lookup.
        /// </summary>
        private InteractiveObjectConfig interactiveObjectConfig = null;

        private BitSurface obstacleSurface = null;
        private bool collisionTestEnabled = true;
        /// <summary>
        /// This is created in Init and must exist before the first Position assignment, which
        /// writes into it.
        /// </summary>
        BoundingBox collisionBoxCache;

        #endregion

        #region Private: Events
        private EventHandler removeEvent = null;
        private ObstacleSurfaceChangeHandler obstacleSurfaceChangedEvent = null;
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// An event that will be triggered when the InteractiveObject wants to be removed from the level.
        /// </summary>
        public event EventHandler Remove {
            add { removeEvent += value; }
            remove { removeEvent -= value; }
        }

        /// <summary>
        /// An event that will be triggered when the InteractiveObject switches to another obstacle surface.
        /// </summary>
        public event ObstacleSurfaceChangeHandler ObstacleSurfaceChanged {
            add { obstacleSurfaceChangedEvent += value; }
            remove { obstacleSurfaceChangedEvent -= value; }
        }
        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Constructs a new <see cref="InteractiveObject"/> from an <see cref="InteractiveObjectConfig"/> instance.
        /// </summary>
        /// <param name="interactiveObjectConfig">The <see cref="InteractiveObjectConfig"/> which describes the <see cref="InteractiveObject"/>.</param>
        public InteractiveObject(InteractiveObjectConfig interactiveObjectConfig)
            : base(interactiveObjectConfig) {
            Init(interactiveObjectConfig, new Point(0, 0));
        }

        /// <summary>
        /// Constructs a new <see cref="InteractiveObject"/> from an <see cref="InteractiveObjectConfig"/> instance with a specified position.
        /// </summary>
        /// <param name="interactiveObjectConfig">The <see cref="InteractiveObjectConfig"/> which describes the <see cref="InteractiveObject"/>.</param>
        /// <param name="position">The initial position of the <see cref="InteractiveObject"/>.</param>
        public InteractiveObject(InteractiveObjectConfig interactiveObjectConfig, Point position)
            : base(interactiveObjectConfig) {
            Init(interactiveObjectConfig, position);
        }
        #endregion

        #region Private
        /// <summary>
        /// The box is built and the config stored before Position is assigned, because the Position
        /// setter reads both.
        /// </summary>
        private void Init(InteractiveObjectConfig interactiveObjectConfig, Point position) {
            // Create the collision box, which is relative to the object
            Point collisionPos = interactiveObjectConfig.DefaultCollisionRectangle.Position;
            collisionPos.X += position.X;
            collisionPos.Y += position.Y;

            collisionBoxCache = new BoundingBox(collisionPos, interactiveObjectConfig.DefaultCollisionRectangle.Size);

            this.interactiveObjectConfig = interactiveObjectConfig;

            // The first event listener can only attach after construction, so assigning Position
            // here raises nothing outside the object.
            Position = position;

            // The idle animation takes precedence over the idle image when both are configured.
            SetupIdleSprite();
        }
        #endregion

        #region Abstract
        public override void Update(float dt) {
            base.Update(dt);

            // The action sound plays once per update in which any animation event fired, not once
            // per event.
            if (AnimationEventsLastUpdateRef.Count > 0) {
                // An ActionSoundID of -1 means no action sound, and the sound also stays silent
                // while no sound set is loaded.
                if (interactiveObjectConfig.cSoundSet != null && interactiveObjectConfig.ActionSoundID != -1) {
                    interactiveObjectConfig.cSoundSet.Play(interactiveObjectConfig.ActionSoundID);
                }
            }
        }

        /// <summary>
        /// What to do when a Caveman collides with the InteractiveObject.
        /// </summary>
        /// <param name="caveman">The caveman in question.</param>
        public virtual void HandleCavemanCollision(Caveman caveman) {
        }

        /// <summary>
        /// What to do when a Projectile collides with the InteractiveObject.
        /// </summary>
        /// <param name="projectile">The projectile in question.</param>
        /// <param name="breakProjectile">Whether the collision should cause the projectile to break.</param>
        public virtual void HandleProjectileCollision(Projectile projectile, ref bool breakProjectile) {
            // By default a projectile passes through an object without breaking.
            breakProjectile = false;
        }

        #endregion

        #region Helpers
        protected void SetupIdleSprite() {
            if (interactiveObjectConfig.cIdleAnimation != null) {
                SetAnimation(interactiveObjectConfig.cIdleAnimation, AnimationMode.Loop, AnimationDirection.Forward);
            }
            else {
                SetImage(interactiveObjectConfig.cIdleImage);
            }
        }

        /// <summary>
        /// Subclasses call this once they have finished and want to leave the level; with no
        /// listeners it does nothing.
        /// </summary>
        protected void RaiseRemoveEvent() {
            if (removeEvent != null) {
                removeEvent(this);
            }
        }

        #endregion

        #endregion

        public delegate void EventHandler(InteractiveObject interactiveObject);
        public delegate void ObstacleSurfaceChangeHandler(InteractiveObject interactiveObject, BitSurface oldSurface, BitSurface newSurface);
    }
}
