using System;
using System.Drawing;
using System.Linq;

namespace Cavemen {
    /// <summary>
    /// A class which describes an interactive object that can be pushed aside by the Caveman to reveal a new path.
    /// </summary>
    [Serializable()]
    public class Pushable : InteractiveObject {
        #region Variables
        #region Public: States

        public enum PushDirection {
            Left,
            Right,
            Either
        }

        public enum State {
            Original,
            TransitionLeft,
            TransitionRight,
            FinalLeft,
            FinalRight
        }

        /// <summary>
        /// The current state of the Pushable.
        /// </summary>
        public State CurrentState {
            get { return currentState; }
        }
        #endregion
        #region Private: Other
        private PushableConfig pushableConfig = null;
        private State currentState = State.Original;
        #endregion
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Creates a new Pushable at position (0,0) from a configuration class.
        /// </summary>
        /// <param name="pushableConfig"></param>
        public Pushable(PushableConfig pushableConfig)
            : base(pushableConfig) {
            Init(pushableConfig, new Point(0, 0));
        }

        /// <summary>
        /// Creates a new Pushable at the specified position from a configuration class.
        /// </summary>
        /// <param name="pushableConfig"></param>
        /// <param name="position"></param>
        public Pushable(PushableConfig pushableConfig, Point position)
            : base(pushableConfig) {
            Init(pushableConfig, position);
        }

        public override void Update(float dt) {
            base.Update(dt);
            
            // Once the one-shot push animation pauses at its end, the Pushable settles into the
            // final state for that direction.
            if (Animation.Paused) {
                // Object has finished animation
                if (currentState == State.TransitionLeft) {
                    currentState = State.FinalLeft;
                    SetupFinalSpriteAndObstacleSurface(PushDirection.Left);
                }
                else if (currentState == State.TransitionRight) {
                    currentState = State.FinalRight;
                    SetupFinalSpriteAndObstacleSurface(PushDirection.Right);
                }
            }
        }

        /// <summary>
        /// What happens when a Caveman collides with the object.
        /// </summary>
        /// <param name="caveman"></param>
        public override void HandleCavemanCollision(Caveman caveman) {
            // An object that has already been pushed, or is still moving, ignores any further
            // contact.
            if (currentState != State.Original) { return; }
            if (pushableConfig.PushDirectionLimit == PushDirection.Left || pushableConfig.PushDirectionLimit == PushDirection.Either) {
                // With Either, left is tried first, and right is only attempted when the caveman
                // refuses the left push.
                if (caveman.Push(PushDirection.Left)) {
                    if (SetupTransitioningAnimation(PushDirection.Left)) {
                        currentState = State.TransitionLeft;
                    }
                    else {
                        currentState = State.FinalLeft;
                        SetupFinalSpriteAndObstacleSurface(PushDirection.Left);
                    }
                    // Returning here stops a second push to the right within the same collision.
                    return;
                }
            }
            if (pushableConfig.PushDirectionLimit == PushDirection.Right || pushableConfig.PushDirectionLimit == PushDirection.Either) {
                if (caveman.Push(PushDirection.Right)) {
                    if (SetupTransitioningAnimation(PushDirection.Right)) {
                        currentState = State.TransitionRight;
                    }
                    else {
                        currentState = State.FinalRight;
                        SetupFinalSpriteAndObstacleSurface(PushDirection.Right);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the sprite and obstacle surface of the idle state.
        /// </summary>
        public void SetupIdleSpriteAndObstacleSurface() {
            SetupIdleSprite();

            // A missing idle surface leaves the current obstacle surface unchanged.
            if (pushableConfig.cIdleObstacleSurface != null) {
                ObstacleSurface = pushableConfig.cIdleObstacleSurface;
            }
        }

        /// <summary>
        /// Returns whether a transitioning animation was setup for pushing to the specified direction.
        /// </summary>
        /// <param name="direction">The direction in which the Caveman pushes the Pushable.</param>
        /// <returns></returns>
        public bool SetupTransitioningAnimation(PushDirection direction) {
            if (direction == PushDirection.Left && pushableConfig.cPushLeftAnimation != null) {
                SetAnimation(pushableConfig.cPushLeftAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);

                return true;
            }
            else if (direction == PushDirection.Right && pushableConfig.cPushRightAnimation != null) {
                SetAnimation(pushableConfig.cPushRightAnimation, Engine.AnimationMode.Once, Engine.AnimationDirection.Forward);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the sprite and obstacle surface of the final state, which occurs when the pushable is at its pushed limit.
        /// </summary>
        /// <param name="direction">The direction at which the pushable is at its limit.</param>
        public void SetupFinalSpriteAndObstacleSurface(PushDirection direction) {
            if (direction == PushDirection.Left) {
                if (pushableConfig.cFinalPushedLeftAnimation != null) {
                    SetAnimation(pushableConfig.cFinalPushedLeftAnimation, Engine.AnimationMode.Loop, Engine.AnimationDirection.Forward);
                }
                else {
                    SetImage(pushableConfig.cFinalPushedLeftImage);
                }
                // This is assigned even when the config value is null, which clears the obstacle
                // surface; that differs from the idle and Target cases.
                ObstacleSurface = pushableConfig.cFinalPushedLeftObstacleSurface;
            }
            else {
                if (pushableConfig.cFinalPushedRightAnimation != null) {
                    SetAnimation(pushableConfig.cFinalPushedRightAnimation, Engine.AnimationMode.Loop, Engine.AnimationDirection.Forward);
                }
                else {
                    SetImage(pushableConfig.cFinalPushedRightImage);
                }
                ObstacleSurface = pushableConfig.cFinalPushedRightObstacleSurface;
            }
        }
        #endregion
        #region Private
        private void Init(PushableConfig pushableConfig, Point position) {
            this.pushableConfig = pushableConfig;
            Position = position;

            // This re-applies the idle sprite that the base constructor already set, and adds the
            // idle obstacle surface.
            SetupIdleSpriteAndObstacleSurface();
        }
        #endregion 
        #endregion
    }
}
