using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class which describes an interactive object that can be hit by a Projectile.
    /// </summary>
    [Serializable()]
    public class Target : InteractiveObject {
        #region Variables
        #region Public: States

        public enum State {
            Original,
            Transition,
            Final
        }
        #endregion

        #region Private: Misc

        private TargetConfig targetConfig = null;
        private State currentState = State.Original;
        #endregion
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Creates a new Target at position (0,0) from a configuration class.
        /// </summary>
        /// <param name="targetConfig"></param>
        public Target(TargetConfig targetConfig)
            : base(targetConfig) {
            Init(targetConfig, new Point(0, 0));
        }

        /// <summary>
        /// Creates a new Target at the specified position from a configuration class.
        /// </summary>
        /// <param name="targetConfig"></param>
        /// <param name="position"></param>
        public Target(TargetConfig targetConfig, Point position)
            : base(targetConfig) {
            Init(targetConfig, position);
        }

        public override void Update(float dt) {
            base.Update(dt);

            if (Animation.Paused) {
                // Object has finished animation
                if (currentState == State.Transition) {
                    currentState = State.Final;
                    SetupFinalSpriteAndObstacleSurface();
                }
            }
        }

        /// <summary>
        /// What happens when a Projectile collides with the object.
        /// </summary>
        /// <param name="projectile"></param>
        /// <param name="breakProjectile"></param>
        public override void HandleProjectileCollision(Projectile projectile, ref bool breakProjectile) {
            // A Target that has already been hit lets further projectiles pass through without
            // breaking.
            if (currentState != State.Original) {
                breakProjectile = false;
                return;
            }
            // Only the first hit changes the Target and breaks the projectile that hit it.
            if (SetupTransitioningAnimation()) {
                currentState = State.Transition;
            }
            else {
                currentState = State.Final;
                SetupFinalSpriteAndObstacleSurface();
            }
            breakProjectile = true;
        }

        /// <summary>
        /// Sets up the sprite and obstacle surface of the idle state.
        /// </summary>
        public void SetupIdleSpriteAndObstacleSurface() {
            SetupIdleSprite();

            if (targetConfig.cIdleObstacleSurface != null) {
                ObstacleSurface = targetConfig.cIdleObstacleSurface;
            }
        }

        /// <summary>
        /// Returns whether a transitioning animation was setup.
        /// </summary>
        /// <returns></returns>
        public bool SetupTransitioningAnimation() {
            if (targetConfig.cTransitionAnimation != null) {
                SetAnimation(targetConfig.cTransitionAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the sprite and obstacle surface of the final state.
        /// </summary>
        public void SetupFinalSpriteAndObstacleSurface() {
            if (targetConfig.cFinalAnimation != null) {
                SetAnimation(targetConfig.cFinalAnimation, Engine.AnimationMode.Loop, Engine.AnimationDirection.Forward);
            }
            else {
                SetImage(targetConfig.cFinalImage);
            }
            // Unlike Pushable, a missing final surface keeps the idle surface instead of clearing
            // it.
            if (targetConfig.cFinalObstacleSurface != null) {
                ObstacleSurface = targetConfig.cFinalObstacleSurface;
            }
        }
        #endregion
        #region Private
        private void Init(TargetConfig targetConfig, Point position) {
            this.targetConfig = targetConfig;
            Position = position;

            SetupIdleSpriteAndObstacleSurface();
        }
        #endregion
        #endregion
    }
}
