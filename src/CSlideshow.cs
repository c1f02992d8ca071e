/*
 * Plays an array of CSlide as a menu, started by assigning the Slides property, which loads the
 * images and shows the first slide. Each frame Update either times the current slide and advances,
 * or moves two image items through a two-second transition. Back and Next step between slides,
 * Skip ends the show at once, and the SlideshowEnd event reports whether the end was normal or
 * skipped. Ending sets Slides to null, which frees the images and resets the state. A small state
 * machine (Display, Transition, None) decides which timing and input apply.
 */
namespace Cavemen
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;

    public class CSlideshow : CMenu
    {
        /// <summary>
        /// Null means nothing is playing; Update and the Back and Next handlers do nothing then.
        /// </summary>
        private CSlide[] slides = null;
        private int curSlide = 0;
        /// <summary>
        /// Seconds spent in the current state, used as the display timer and as the transition
        /// clock; reset on each change of slide or state.
        /// </summary>
        private float curSlideTime = 0f;
        /// <summary>
        /// Shows the current slide in Display; during a transition it holds the slide that moves,
        /// while slideBackground holds the other one.
        /// </summary>
        private CImageMenuItem slideForeground = new CImageMenuItem((Cavemen.Engine.CBitmap)null);
        private CImageMenuItem slideBackground = new CImageMenuItem((Cavemen.Engine.CBitmap)null);
        /// <summary>
        /// Set when slides are assigned so the next Update skips timing and the first dt after
        /// loading is not counted toward the slide.
        /// </summary>
        private bool firstFrame = false;
        private State currentState = State.None;
        private CSlide.SlideTransitionMode transitionMode = CSlide.SlideTransitionMode.None;
        private CSlide.SlideTransitionDirection transitionDirection = CSlide.SlideTransitionDirection.Left;
        /// <summary>
        /// True going forward, where the old slide starts at the origin and moves off; false going
        /// back, where the returning slide starts one slide away and moves in to the origin.
        /// </summary>
        private bool transitionOff = true;
        private SlideshowEndHandler dSlideshowEnd = null;
        private CSlideshowConfig menuConfig = null;
        /// <summary>
        /// Length of every transition in seconds; positions are interpolated over this span.
        /// </summary>
        private const float TRANSITION_TIME = 2f;

        public event SlideshowEndHandler SlideshowEnd
        {
            // The synchronized accessors lock the instance while a handler is added or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.dSlideshowEnd = (SlideshowEndHandler) Delegate.Combine(this.dSlideshowEnd, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.dSlideshowEnd = (SlideshowEndHandler) Delegate.Remove(this.dSlideshowEnd, value);
            }
        }

        public CSlideshow(CSlideshowConfig menuConfig) : base(menuConfig)
        {
            this.menuConfig = menuConfig;
            this.Init();
        }

        internal override void Activated()
        {
            base.Activated();
        }

        private void Advance()
        {
            // On the last slide the end is reported as Normal and the slides are released;
            // handlers run before the release, so they still see the final slide.
            if (this.curSlide >= (this.slides.Length - 1))
            {
                if (this.dSlideshowEnd != null)
                {
                    this.dSlideshowEnd(SlideshowEndCondition.Normal);
                }
                this.Slides = null;
            }
            else
            {
                this.curSlide++;
                this.curSlideTime = 0f;
                // The new slide's own mode decides the move; with None it appears at once and the
                // buttons are set now, otherwise they are set when the transition finishes.
                if (this.slides[this.curSlide].TransitionMode == CSlide.SlideTransitionMode.None)
                {
                    this.slideForeground.Image = this.slides[this.curSlide].cSlideImage;
                    this.currentState = State.Display;
                    this.SetupButtons();
                }
                else
                {
                    // The new slide waits in the background while the old one stays in the
                    // foreground for Update to move away.
                    this.slideBackground.Image = this.slides[this.curSlide].cSlideImage;
                    this.slideForeground.Image = this.slides[this.curSlide - 1].cSlideImage;
                    this.currentState = State.Transition;
                    this.transitionMode = this.slides[this.curSlide].TransitionMode;
                    this.transitionDirection = this.slides[this.curSlide].TransitionDirection;
                    this.transitionOff = true;
                }
            }
        }

        private void Backtrack()
        {
            // On the first slide Back does nothing.
            if (this.curSlide > 0)
            {
                this.curSlide--;
                this.curSlideTime = 0f;
                // Going back uses the transition of the slide being left, which now sits at
                // curSlide + 1.
                if (this.slides[this.curSlide + 1].TransitionMode == CSlide.SlideTransitionMode.None)
                {
                    this.slideForeground.Image = this.slides[this.curSlide].cSlideImage;
                    this.currentState = State.Display;
                    this.SetupButtons();
                }
                else
                {
                    // The slide being left is put in the background and the returning one in the
                    // foreground, with the direction reversed and transitionOff false, so the
                    // animation mirrors the forward one.
                    this.slideBackground.Image = this.slides[this.curSlide + 1].cSlideImage;
                    this.slideForeground.Image = this.slides[this.curSlide].cSlideImage;
                    this.currentState = State.Transition;
                    this.transitionMode = this.slides[this.curSlide + 1].TransitionMode;
                    this.transitionDirection = CSlide.Opposite(this.slides[this.curSlide + 1].TransitionDirection);
                    this.transitionOff = false;
                }
            }
        }

        private void Clear()
        {
            this.curSlide = 0;
            this.curSlideTime = 0f;
            this.slideForeground.Image = null;
            this.slideBackground.Image = null;
            this.currentState = State.None;
        }

        internal override void Deactivated()
        {
            base.Deactivated();
        }

        private void Init()
        {
            // All three buttons come from the config and must have been cached; they are used
            // without null checks.
            base.AddMenuItem(this.menuConfig.cBack);
            this.menuConfig.cBack.Position = this.menuConfig.BackPosition;
            this.menuConfig.cBack.Action += new CButtonMenuItem.ActionHandler(this.OnBackPressed);
            base.AddMenuItem(this.menuConfig.cSkip);
            this.menuConfig.cSkip.Position = this.menuConfig.SkipPosition;
            this.menuConfig.cSkip.Action += new CButtonMenuItem.ActionHandler(this.OnSkipPressed);
            base.AddMenuItem(this.menuConfig.cNext);
            this.menuConfig.cNext.Position = this.menuConfig.NextPosition;
            this.menuConfig.cNext.Action += new CButtonMenuItem.ActionHandler(this.OnNextPressed);
            this.slideBackground.UseAutoTransparency = false;
            this.slideForeground.UseAutoTransparency = false;
            // Both image items start at the origin and are moved only during transitions.
            this.slideBackground.Position = new Point(0, 0);
            this.slideForeground.Position = new Point(0, 0);
            base.AddMenuItem(this.slideForeground);
            base.AddMenuItem(this.slideBackground);
        }

        private void OnBackPressed(CButtonMenuItem item)
        {
            // Presses are ignored during a transition so the slide index and images cannot change
            // mid-animation.
            if ((this.slides != null) && (this.currentState != State.Transition))
            {
                this.Backtrack();
            }
        }

        private void OnNextPressed(CButtonMenuItem item)
        {
            if ((this.slides != null) && (this.currentState != State.Transition))
            {
                this.Advance();
            }
        }

        private void OnSkipPressed(CButtonMenuItem item)
        {
            // Skip is not gated by state, so it can end the show during a transition.
            if (this.dSlideshowEnd != null)
            {
                this.dSlideshowEnd(SlideshowEndCondition.Skip);
            }
            this.Slides = null;
        }

        private void SetupButtons()
        {
            // Each slide's flags are applied first, then the first and last slides override them.
            if (this.slides[this.curSlide].EnableBack)
            {
                this.menuConfig.cBack.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cBack.Visible = true;
            }
            else
            {
                this.menuConfig.cBack.SetState(CButtonMenuItem.State.Disabled);
                this.menuConfig.cBack.Visible = false;
            }
            if (this.slides[this.curSlide].EnableSkip)
            {
                this.menuConfig.cSkip.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cSkip.Visible = true;
            }
            else
            {
                this.menuConfig.cSkip.SetState(CButtonMenuItem.State.Disabled);
                this.menuConfig.cSkip.Visible = false;
            }
            if (this.slides[this.curSlide].EnableNext)
            {
                this.menuConfig.cNext.SetState(CButtonMenuItem.State.Default);
                this.menuConfig.cNext.Visible = true;
            }
            else
            {
                this.menuConfig.cNext.SetState(CButtonMenuItem.State.Disabled);
                this.menuConfig.cNext.Visible = false;
            }
            // Back is always hidden on the first slide, whatever its EnableBack says.
            if (this.curSlide == 0)
            {
                this.menuConfig.cBack.SetState(CButtonMenuItem.State.Disabled);
                this.menuConfig.cBack.Visible = false;
            }
            // Next is hidden on the last slide; example: with 3 slides and curSlide 2, Next is
            // hidden even if EnableNext is true, though a timed last slide still ends the show
            // through Advance.
            if (this.curSlide >= (this.slides.Length - 1))
            {
                this.menuConfig.cNext.SetState(CButtonMenuItem.State.Disabled);
                this.menuConfig.cNext.Visible = false;
            }
        }

        private void Start()
        {
            this.curSlide = 0;
            this.curSlideTime = 0f;
            // Requires at least one slide, since index 0 is read directly.
            this.slideForeground.Image = this.slides[this.curSlide].cSlideImage;
            this.currentState = State.Display;
            this.SetupButtons();
        }

        public override void Update(float dt)
        {
            // The base menu updates first, then the slideshow timing runs.
            base.Update(dt);
            if (this.slides != null)
            {
                if (this.firstFrame)
                {
                    this.firstFrame = false;
                }
                else if ((this.currentState == State.Display) && (this.slides[this.curSlide].Time > 0f))
                {
                    // Reached only in Display with a Time above zero; the timer is compared with a
                    // strict greater-than, so with Time 5 the slide advances on the first frame
                    // whose total passes 5 seconds.
                    this.curSlideTime += dt;
                    if (this.curSlideTime > this.slides[this.curSlide].Time)
                    {
                        this.Advance();
                    }
                }
                else if (this.currentState == State.Transition)
                {
                    // The same counter now drives the transition from 0 to TRANSITION_TIME.
                    this.curSlideTime += dt;
                    Point startOffset = new Point(0, 0);
                    // Going back, the foreground starts one slide away on the side it moves from.
                    // Example: reversed direction Right gives startOffset.X = -240, so the
                    // foreground moves from -240 at t = 0 to 0 at t = 2.
                    if (!this.transitionOff)
                    {
                        if (this.transitionDirection == CSlide.SlideTransitionDirection.Left)
                        {
                            startOffset.X += 240;
                        }
                        else if (this.transitionDirection == CSlide.SlideTransitionDirection.Top)
                        {
                            startOffset.Y += 320;
                        }
                        else if (this.transitionDirection == CSlide.SlideTransitionDirection.Right)
                        {
                            startOffset.X -= 240;
                        }
                        else if (this.transitionDirection == CSlide.SlideTransitionDirection.Bottom)
                        {
                            startOffset.Y -= 320;
                        }
                    }
                    // Positions are set only while the time is within the transition; the frame
                    // that passes it snaps everything into place below.
                    if (this.curSlideTime <= TRANSITION_TIME)
                    {
                        if (this.transitionMode == CSlide.SlideTransitionMode.OnTop)
                        {
                            // In OnTop mode the background stays at the origin and only the
                            // foreground moves over it. Example: forward Left at t = 1 puts the
                            // foreground at x = -120.
                            this.slideBackground.Position = new Point(0, 0);
                            if (this.transitionDirection == CSlide.SlideTransitionDirection.Left)
                            {
                                this.slideForeground.Position = new Point(((int) ((this.curSlideTime / TRANSITION_TIME) * -240f)) + startOffset.X, 0);
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Top)
                            {
                                this.slideForeground.Position = new Point(0, ((int) ((this.curSlideTime / TRANSITION_TIME) * -320f)) + startOffset.Y);
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Right)
                            {
                                this.slideForeground.Position = new Point(((int) ((this.curSlideTime / TRANSITION_TIME) * 240f)) + startOffset.X, 0);
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Bottom)
                            {
                                this.slideForeground.Position = new Point(0, ((int) ((this.curSlideTime / TRANSITION_TIME) * 320f)) + startOffset.Y);
                            }
                        }
                        else if (this.transitionMode == CSlide.SlideTransitionMode.Connected)
                        {
                            // In Connected mode the background is kept one slide distance from the
                            // foreground, so both images move together as a strip.
                            if (this.transitionDirection == CSlide.SlideTransitionDirection.Left)
                            {
                                Point slidePosition = new Point(((int) ((this.curSlideTime / TRANSITION_TIME) * -240f)) + startOffset.X, 0);
                                this.slideForeground.Position = slidePosition;
                                // Example: Left, backward (startOffset.X = 240) at t = 1s gives a
                                // foreground at -120 + 240 = 120 and a background at 120 + 240 -
                                // 480 = -120.
                                slidePosition.X = (slidePosition.X + 240) - (2 * startOffset.X);
                                this.slideBackground.Position = slidePosition;
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Top)
                            {
                                Point slidePosition = new Point(0, ((int) ((this.curSlideTime / TRANSITION_TIME) * -320f)) + startOffset.Y);
                                this.slideForeground.Position = slidePosition;
                                // Example: Top, forward (startOffset.Y = 0) at t = 0.5 gives a
                                // foreground at -80 and a background at -80 + 320 = 240.
                                slidePosition.Y = (slidePosition.Y + 320) - (2 * startOffset.Y);
                                this.slideBackground.Position = slidePosition;
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Right)
                            {
                                Point slidePosition = new Point(((int) ((this.curSlideTime / TRANSITION_TIME) * 240f)) + startOffset.X, 0);
                                this.slideForeground.Position = slidePosition;
                                // Example: Right, forward at t = 1 gives a foreground at 120 and a
                                // background at 120 - 240 = -120.
                                slidePosition.X = (slidePosition.X - 240) - (2 * startOffset.X);
                                this.slideBackground.Position = slidePosition;
                            }
                            else if (this.transitionDirection == CSlide.SlideTransitionDirection.Bottom)
                            {
                                Point slidePosition = new Point(0, ((int) ((this.curSlideTime / TRANSITION_TIME) * 320f)) + startOffset.Y);
                                this.slideForeground.Position = slidePosition;
                                slidePosition.Y = (slidePosition.Y - 320) - (2 * startOffset.Y);
                                this.slideBackground.Position = slidePosition;
                            }
                        }
                    }
                    else
                    {
                        // Transition done: the current slide is shown at the origin, the
                        // background is emptied, and the timer is reset so display timing starts
                        // from zero before the buttons are set.
                        this.slideForeground.Position = new Point(0, 0);
                        this.slideForeground.Image = this.slides[this.curSlide].cSlideImage;
                        this.slideBackground.Position = new Point(0, 0);
                        this.slideBackground.Image = null;
                        this.curSlideTime = 0f;
                        this.currentState = State.Display;
                        this.SetupButtons();
                    }
                }
            }
        }

        public CSlide[] Slides
        {
            get
            {
                return this.slides;
            }
            set
            {
                // Any previous slides have their images freed and the state cleared before the new
                // array is taken.
                if (this.slides != null)
                {
                    CSlide.DisposeCachedResources(this.slides);
                    this.Clear();
                }
                this.slides = value;
                // A non-null array is loaded through the game's resource manager without a
                // progress indicator and started at slide 0, so it must hold at least one slide.
                if (this.slides != null)
                {
                    this.firstFrame = true;
                    CSlide.CacheResources(CGame.Instance.ResourceManager, this.slides, null);
                    this.Start();
                }
            }
        }

        public enum State
        {
            /// <summary>
            /// None holds before slides are assigned and after Clear; Update does no timing in it.
            /// </summary>
            Display,
            Transition,
            None
        }

        public enum SlideshowEndCondition
        {
            Skip,
            Normal
        }

        public delegate void SlideshowEndHandler(CSlideshow.SlideshowEndCondition condition);
    }
}
