using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class for projectiles which can be spawned by the Caveman if he has the 'Repulsio' ability.
    /// </summary>
    [Serializable()]
    public class Projectile : WorldObject {
        #region Variables
        #region Public: Events
        public delegate void EventHandler(Projectile projectile);
        /// <summary>
        /// An event that will be triggered when the projectile is to be removed from the world.
        /// </summary>
        public event EventHandler Remove {
            add { removeEvent += value; }
            remove { removeEvent -= value; }
        }
        #endregion

        #region Public: Overrides
        /// <summary>
        /// closestDistIOX and closestDistIOY count down by the distance moved on each axis and
        /// never drop below zero.
        /// </summary>
        public override Point Position {
            get { return base.Position; }
            set {
                // when the projectile moves, we update the closest distances to
                // interactive objects in the level (which are used for collision detection)
                int deltaX = value.X - Position.X;
                if (deltaX < 0) {
                    deltaX *= -1;
                }
                int deltaY = value.Y - Position.Y;
                if (deltaY < 0) {
                    deltaY *= -1;
                }
                if (deltaX > 0) {
                    // For example, with closestDistIOX at 5, a step of 8 pixels in X sets it to 0.
                    closestDistIOX = Math.Max(0, closestDistIOX - deltaX);
                }
                if (deltaY > 0) {
                    closestDistIOY = Math.Max(0, closestDistIOY - deltaY);
                }
                
                base.Position = value;
            }
        }
        #endregion

        #region Public: Proprties

        /// <summary>
        /// Total movement along the X-axis by the projectile.
        /// </summary>
        public float TotalDistanceX {
            get { return totalDistanceX; }
            set { totalDistanceX = value; }
        }

        /// <summary>
        /// Fractional value below 1 of movement along the Y-axis. Used for accurate Y-axis movement calculation.
        /// </summary>
        public float FractionalMovementY {
            get { return fractionalMovementY; }
            set { fractionalMovementY = value; }
        }

        /// <summary>
        /// A point on the projectile which will be used for collision detection.
        /// </summary>
        public Point CollisionPoint {
            get {
                // Integer division rounds the centre down; a projectile 7 pixels wide at X 10
                // gives a collision X of 13.
                int collisionX = Position.X + (Size.Width / 2);
                int collisionY = Position.Y + (Size.Height / 2);

                return new Point(collisionX, collisionY);
            }
            set {
                // The offset from the collision point to the position is kept, so only the
                // position moves and the size stays the same.
                Point pos = Position;
                Point collisionPoint = CollisionPoint;
                Point deltaPoint = new Point(pos.X - collisionPoint.X, pos.Y - collisionPoint.Y);
                // This assignment goes through the Position setter, so the closest-distance
                // counters also count down here.
                Position = new Point(value.X + deltaPoint.X, value.Y + deltaPoint.Y);
            }
        }

        public float VelocityU {
            get { return velocityU; }
            set { velocityU = value; }
        }

        public float MaxAbsVelocity {
            get { return maxAbsVelocity; }
            set { maxAbsVelocity = value; }
        }

        public float Acceleration {
            get { return acceleration; }
            set { acceleration = value; }
        }

        public float VelocityHorizontal {
            get { return velocityHorizontal; }
            set { velocityHorizontal = value; }
        }
        #endregion
        #region Private: Misc

        private ProjectileConfig projectileConfig = null;
        private bool breaking = false;

        private float totalDistanceX = 0;
        private float fractionalMovementY = 0;

        private float velocityU = 0;
        private float maxAbsVelocity = 0;
        private float acceleration = 0;
        private float velocityHorizontal = 0;
        #endregion
        #region Internal
        /// <summary>
        /// Closest distance to a collision point in the X-axis.
        /// </summary>
        internal int closestDistIOX = 0;
        /// <summary>
        /// Closest distance to a collision point in the Y-axis.
        /// </summary>
        internal int closestDistIOY = 0;
        #endregion
        #region Private: Events
        private EventHandler removeEvent = null;
        #endregion
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Creates a new Projectile at position (0,0) from a configuration class.
        /// </summary>
        /// <param name="projectileConfig"></param>
        public Projectile(ProjectileConfig projectileConfig)
            : base(projectileConfig) {
            Init(projectileConfig, new Point(0, 0));
        }

        /// <summary>
        /// Creates a new Projectile at the specified position from a configuration class.
        /// </summary>
        /// <param name="projectileConfig"></param>
        /// <param name="position"></param>
        public Projectile(ProjectileConfig projectileConfig, Point position)
            : base(projectileConfig) {
            Init(projectileConfig, position);
        }
        
        public override void Update(float dt) {
            base.Update(dt);

            // While breaking, removal waits for the one-shot break animation to finish; resetting
            // the flag keeps removal from firing again.
            if (breaking && Animation.Paused) {
                if (removeEvent != null) {
                    removeEvent(this);
                }
                breaking = false;
            }
        }

        /// <summary>
        /// Should be called when the projectile has hit a target.
        /// If an animation has been specified for the projectile's break sequence, pause the projectile, set it to break and play the animation.
        /// If no animation has been specified, call the Remove event.
        /// </summary>
        public void Break() {
            // The flag is set before any removal is raised, and movement stops straight away
            // whether or not a break animation exists.
            breaking = true;

            velocityHorizontal = 0;
            acceleration = 0;

            if (projectileConfig.cBreakAnimation != null) {
                SetAnimation(projectileConfig.cBreakAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);
            }
            else {
                if (removeEvent != null) {
                    removeEvent(this);
                }
                breaking = false;
            }
        }
        #endregion
        #region Private
        private void Init(ProjectileConfig projectileConfig, Point position) {
            this.projectileConfig = projectileConfig;
            // Position is assigned while the counters are still 0, so they stay at 0 after this.
            Position = position;
            velocityU = projectileConfig.DefaultVelocityU;
            velocityHorizontal = projectileConfig.DefaultVelocityHorizontal;
            acceleration = projectileConfig.DefaultAcceleration;
            maxAbsVelocity = projectileConfig.DefaultMaxAbsVelocity;
            SetupProjectileSprite();
        }

        /// <summary>
        /// The moving animation takes precedence over the image and loops for as long as the
        /// projectile flies.
        /// </summary>
        private void SetupProjectileSprite() {
            if (projectileConfig.cProjectileAnimation != null) {
                SetAnimation(projectileConfig.cProjectileAnimation, Engine.AnimationMode.Loop, Engine.AnimationDirection.Forward);
            }
            // Use normal image.
            else {
                SetImage(projectileConfig.cProjectileImage);
            }
        }
        #endregion
        #endregion
    }
}
