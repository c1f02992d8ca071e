using System;

namespace Cavemen.Engine
{
	/// <summary>
	/// This class allows you to transform an AnimationResource into a series of frames.
	/// </summary>
	public class AnimationInstance
	{
		private AnimationResource animationResource = null;
		private AnimationDirection direction = AnimationDirection.Forward;
		private AnimationMode mode = AnimationMode.Once;
		/// <summary>
		/// An instance starts paused; Play must be called before Update advances time.
		/// </summary>
		private bool paused = true;
		private float currentTime = 0.0f;
		private int currentFrame = 0;
		private float timeToNextFrame = 0.0f;
		/// <summary>
		/// Forward playback starts at -1 so the first increment reaches event 0; backward starts at
		/// Events.Length.
		/// </summary>
		private int currentEvent = -1;
		private float timeToNextEvent = 0.0f;
		private bool loopedLastUpdate = false;

		public AnimationMode Mode
		{
			get 
			{ 
				return mode;
			}
			set
			{
				mode = value;
				// Changing mode rewinds and pauses the animation.
				Reset();
			}
		}

		public AnimationDirection Direction
		{
			get
			{
				return direction;
			}
			set
			{
				direction = value;
				Reset();
			}
		}

		/// <summary>
		/// (De)sets the resource to use and resets current settings.
		/// </summary>
		public AnimationResource AnimationResource
		{
			get
			{
				return animationResource;
			}
			set
			{
				animationResource = value;
				Reset();
			}
		}


		/// <summary>
		/// true if animation is paused, or no animationResource is specified.
		/// </summary>
		public bool Paused
		{
			get
			{
				// With no resource the instance reports paused even after Play.
				return paused || animationResource == null;
			}
		}

		/// <summary>
		/// Did we loop on the last update?
		/// </summary>
		public bool LoopedLastUpdate
		{
			get
			{
				return loopedLastUpdate;
			}
		}


		/// <summary>
		/// Construct a default uninitialized animation instance.
		/// </summary>
		public AnimationInstance()
		{
		}

		/// <summary>
		/// Play animation if an animationResource has been specified.  Return the current frame.
		/// Returns null if no animationResource has been specified.
		/// </summary>
		/// <returns></returns>
		public CBitmap Play()
		{
			paused = false;
			if(animationResource != null)
			{
				// Play returns the frame at the current position without rewinding.
				return animationResource.KeyFrames[currentFrame];
			}
			return null;
		}


		/// <summary>
		/// Pause animation.
		/// </summary>
		public void Pause()
		{
			paused = true;
		}

		/// <summary>
		/// Reset animation to the beginning ( forward or backward).
		/// </summary>
		public void Reset()
		{
			paused = true;
			if(animationResource == null)
			{
				return;
			}
			if(direction == AnimationDirection.Forward)
			{
				currentTime = 0.0f;
				currentFrame = 0;
				// A single frame never advances, so its countdown is zero.
				if(animationResource.KeyFrames.Length == 1)
				{
					timeToNextFrame = 0.0f;
				}
				else
				{
					// Forward starts at frame 0, so the countdown is the start time of frame 1
					// (e.g. KeyFrameTimes {0, 2.5} gives 2.5).
					timeToNextFrame = animationResource.KeyFrameTimes[1];
				}
				currentEvent = -1;
				if(animationResource.Events.Length > 0)
				{
					timeToNextEvent = animationResource.EventTimes[0];
				}
				else
				{
					timeToNextEvent = 0.0f;
				}
			}
			else
			{
				currentTime = animationResource.TotalTime;
				currentFrame = animationResource.KeyFrames.Length - 1;
				if(animationResource.KeyFrames.Length == 1)
				{
					timeToNextFrame = 0.0f;
				}
				else
				{
					// Backward countdown is the time from TotalTime back to the last frame's
					// start, e.g. 5.0 - 2.5 = 2.5.
					timeToNextFrame = currentTime - animationResource.KeyFrameTimes[animationResource.KeyFrames.Length - 1];
				}
				currentEvent = animationResource.Events.Length;
				if(animationResource.Events.Length > 0)
				{
					timeToNextEvent = currentTime - animationResource.EventTimes[animationResource.Events.Length - 1];
				}
				else
				{
					timeToNextEvent = 0.0f;
				}
			}
		}

		/// <summary>
		/// Update animation by delta-time dt.  Fire off events to eventHandler if they fall in the dt range of
		/// update.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="eventHandler"></param>
		/// <param name="frame"></param>
		public void Update(float dt, AnimationEventHandler eventHandler, out CBitmap frame)
		{
			// Cleared on every call so it reports only the most recent update.
			loopedLastUpdate = false;
			if(animationResource == null)
			{
				frame = null;
			}
			else if(paused == false)
			{
				// Leftover time past the end is fed back in after a loop restart, so a large dt
				// can wrap more than once.
				while(dt > 0.0f)
				{
					if(direction == AnimationDirection.Forward)
					{
						dt = UpdateForward(dt, eventHandler);
					}
					else
					{
						dt = UpdateBackward(dt, eventHandler);
					}
					if(dt > 0.0f) // we've stepped past a boundary
					{
						// Once stops at the boundary and discards the leftover time.
						if(mode == AnimationMode.Once)
						{
							paused = true;
							dt = 0.0f;
						}
						else if(mode == AnimationMode.Loop)
						{
							// Reset pauses, so Play is needed to keep the loop running.
							Reset();
							Play();
							loopedLastUpdate = true;
						}
						else // mode == AnimationMode.Bounce ( backward->forward, forward->backward )
						{
							direction = (direction == AnimationDirection.Forward ? AnimationDirection.Backward : AnimationDirection.Forward);
							Reset();
							Play();
						}
					}
				}
				frame = animationResource.KeyFrames[currentFrame];
			}
			else
			{
				frame = animationResource.KeyFrames[currentFrame];
			}
		}

		private float UpdateForward(float dt, AnimationEventHandler eventHandler)
		{
			float over = 0.0f;
			float dtLeft = 0.0f;
			// The frame countdown steps through frames until the whole dt is spent or the last
			// frame is reached.
			while(currentFrame < animationResource.KeyFrames.Length - 1 && over < dt)
			{
				if(timeToNextFrame < dt - over)
				{
					currentFrame ++;
					dtLeft = timeToNextFrame;
					over += dtLeft;
					if(currentFrame < animationResource.KeyFrames.Length - 1)
					{
						timeToNextFrame = animationResource.KeyFrameTimes[currentFrame + 1] - animationResource.KeyFrameTimes[currentFrame];
					}
				}
				else
				{
					dtLeft = dt - over;
					over = dt;
					timeToNextFrame -= dtLeft;
				}
			}

			over = 0.0f;
			// Events are fired in the same pass, each raised once as its time is crossed during
			// this dt.
			while(currentEvent < animationResource.Events.Length - 1 && over < dt)
			{
				if(timeToNextEvent < dt - over)
				{
					currentEvent ++;
					dtLeft = timeToNextEvent;
					over += dtLeft;
					if(eventHandler != null)
					{
						eventHandler(animationResource.Events[currentEvent]);
					}
					if(currentEvent < animationResource.Events.Length - 1)
					{
						timeToNextEvent = animationResource.EventTimes[currentEvent + 1] - animationResource.EventTimes[currentEvent];
					}
				}
				else
				{
					dtLeft = dt - over;
					over = dt;
					timeToNextEvent -= dtLeft;
				}
			}
			// Current time is clamped to TotalTime; the overshoot is returned as leftover for
			// Update to use.
			currentTime += dt;
			float result = 0.0f;
			if(currentTime >= animationResource.TotalTime)
			{
				result = currentTime - animationResource.TotalTime;
				currentTime = animationResource.TotalTime;
			}
			return result;
		}

		private float UpdateBackward(float dt, AnimationEventHandler eventHandler)
		{
			float over = 0.0f;
			float dtLeft = 0.0f;
			// Mirrors the forward pass but walks toward frame 0, counting down each frame's own
			// duration.
			while(currentFrame > 0 && over < dt)
			{
				if(timeToNextFrame < dt - over)
				{
					currentFrame --;
					dtLeft = timeToNextFrame;
					over += dtLeft;
					if(currentFrame > 0)
					{
						timeToNextFrame = animationResource.KeyFrameTimes[currentFrame + 1] - animationResource.KeyFrameTimes[currentFrame];
					}
				}
				else
				{
					dtLeft = dt - over;
					over = dt;
					timeToNextFrame -= dtLeft;
				}
			}

			over = 0.0f;
			while(currentEvent > 0 && over < dt)
			{
				if(timeToNextEvent < dt - over)
				{
					currentEvent --;
					dtLeft = timeToNextEvent;
					over += dtLeft;
					if(eventHandler != null)
					{
						eventHandler(animationResource.Events[currentEvent]);
					}
					if(currentEvent > 0)
					{
						timeToNextEvent = animationResource.EventTimes[currentEvent] - animationResource.EventTimes[currentEvent - 1];
					}
				}
				else
				{
					dtLeft = dt - over;
					over = dt;
					timeToNextEvent -= dtLeft;
				}
			}

			// Going backward the overshoot below zero is returned as a positive leftover.
			currentTime -= dt;
			float result = 0.0f;
			if(currentTime < 0.0f)
			{
				result = -currentTime;
				currentTime = 0.0f;
			}

			return result;
		}
	}
}
