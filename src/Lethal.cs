using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cavemen {
    /// <summary>
    /// A class which describes an interactive object that is lethal to the Caveman.
    /// </summary>
    [Serializable()]
    public class Lethal : InteractiveObject {
        #region Variables
        #region Public: States

        public enum State {
            Idle,
            Active
        }
        /// <summary>
        /// The current state of the Lethal.
        /// </summary>
        public State CurrentState {
            get { return currentState; }
        }
        #endregion
        #region Private: Other
        private LethalConfig lethalConfig = null;
        private State currentState = State.Idle;
        #endregion
        #endregion
        #region Methods
        #region Public
        /// <summary>
        /// Creates a new Lethal at position (0,0) from a configuration class.
        /// </summary>
        /// <param name="lethalConfig"></param>
        public Lethal(LethalConfig lethalConfig)
            : base(lethalConfig) {
            Init(lethalConfig, new Point(0, 0));
        }

        /// <summary>
        /// Creates a new Lethal at the specified position from a configuration class.
        /// </summary>
        /// <param name="lethalConfig"></param>
        /// <param name="position"></param>
        public Lethal(LethalConfig lethalConfig, Point position)
            : base(lethalConfig) {
            Init(lethalConfig, position);
        }

        /// <summary>
        /// Once a one-shot action animation pauses at its end, the Lethal goes back to its idle
        /// sprite and state.
        /// </summary>
        public override void Update(float dt) {
            base.Update(dt);

            if (Animation.Paused) {
                // Object has finished animation
                if (currentState == State.Active) {
                    currentState = State.Idle;

                    SetupIdleSprite();
                }
            }
        }

        /// <summary>
        /// What happens when a Caveman collides with the object.
        /// </summary>
        /// <param name="caveman"></param>
        public override void HandleCavemanCollision(Caveman caveman) {
            // Without an action animation the state stays Idle, but the caveman is killed in
            // either case.
            if (SetupActionAnimation()) {
                currentState = State.Active;
            }
            // Every collision kills the caveman, whatever the current state, including repeated
            // contact while Active.
            caveman.Kill();
        }

        /// <summary>
        /// Switches the obstacle surface of the sprite (if one is defined). Used to setup idle.
        /// </summary>
        public void SetupIdleObstacleSurface() {
            // A missing idle surface leaves the current obstacle surface unchanged rather than
            // clearing it.
            if (lethalConfig.cIdleObstacleSurface != null) {
                ObstacleSurface = lethalConfig.cIdleObstacleSurface;
            }
        }

        /// <summary>
        /// Returns whether an animation for switching from idle to active was setup.
        /// </summary>
        /// <returns></returns>
        public bool SetupActionAnimation() {
            if (lethalConfig.cActionAnimation != null) {
                SetAnimation(lethalConfig.cActionAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);
                return true;
            }
            else {
                return false;
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// The config must be stored before Position is set and before the surface setup, since
        /// both read it.
        /// </summary>
        private void Init(LethalConfig lethalConfig, Point position) {
            this.lethalConfig = lethalConfig;
            Position = position;

            SetupIdleObstacleSurface();
        }
        #endregion
        #endregion
    }
}
