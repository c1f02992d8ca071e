/*
 * Makes an ImageLayer whose image follows an AnimationInstance: Update advances it, shows the
 * frame it yields and relays its events to AnimationEvent subscribers.
 */
using System.Drawing;

namespace Cavemen.Engine
{
	public class Sprite : ImageLayer, IUpdate
	{
		private AnimationInstance animation = new AnimationInstance();
		private AnimationEventHandler animationEventHandler = null;
		private bool autoTransparency = true;

		public AnimationInstance Animation
		{
			get
			{
				return animation;
			}
		}

		public bool AutoTransparency
		{
			get
			{
				return autoTransparency;
			}
			set
			{
				autoTransparency = value;
			}
		}

		public event AnimationEventHandler AnimationEvent;

		public Sprite()
		{
			animationEventHandler = new AnimationEventHandler(OnAnimationEvent);
		}

		public void Update(float dt)
		{
			if(animation.Paused == false)
			{
				CBitmap frame = null;
				animation.Update(dt, animationEventHandler, out frame);
				if(frame != null)
				{
					// set the transparenct color
					if(frame.Transparent == false && autoTransparency == true)
					{
						// The top-left pixel becomes the transparent colour; the bitmap set here
						// is the resource's own key frame, so every user of that resource sees the
						// change.
						Color color = frame.GetPixel(0, 0);
						frame.SetTransparentColor(color);
					}
					ImageObject = frame;
				}
			}
		}

		private void OnAnimationEvent(int eventID)
		{
			if(AnimationEvent != null)
			{
				AnimationEvent(eventID);
			}
		}
		
	}
}
