using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Button drawn from per-state images or animations; a press defers its Action until the
	/// pressed animation finishes.
	/// </summary>
	public class CBitmapButton : CButtonMenuItem
	{
		#region Fields
		private CBitmapButtonConfig bitmapButtonConfig = null;
		private bool actionPending = false;
		#endregion

		public CBitmapButton(CBitmapButtonConfig bitmapButtonConfig)
			:
			base(bitmapButtonConfig)
		{
			Init(bitmapButtonConfig);
		}

		protected void Init(CBitmapButtonConfig bitmapButtonConfig)
		{
			this.bitmapButtonConfig = bitmapButtonConfig;
			SetupDefaultSprite();
		}

		/// <summary>
		/// Leaves bitmapButtonConfig null; a subclass must call Init before any state change or
		/// update.
		/// </summary>
		protected CBitmapButton(CButtonMenuItemConfig buttonConfig) : base(buttonConfig)
		{
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// do we need to raise the action event
			if (actionPending)
			{
				// special case.  if the button doesn't have a pressed animation then always raise an action
				// else only raise the action if the pressed animation has finished
				if (
						(bitmapButtonConfig.cPressedAnimation == null) ||
						((bitmapButtonConfig.cPressedAnimation != null) && Animation.Paused)
					)
				{
					actionPending = false;
					RaiseAction();
				}
			}
		}

		public override void SetState(State state)
		{
			// nothing to do if the state hasn't changed
			if (currentState == state) return;

			// special case.  if we have a pending action then we need to raise it now
			if (actionPending)
			{
				actionPending = false;
				RaiseAction();
			}

			// save the previous state and set the new state
			State previousState = currentState;
			currentState = state;

			// special case.  a press raises its action on a later update
			if (state == State.Pressed)
			{
				// Unlike the base class, Action is not raised here but from Update.
				actionPending = true;
			}

			// special case.  if we are set to dual event press and the previous state is pressed it's as if we are a new 
			// button instance so we always raise the action event
			if ((previousState == State.Pressed) && enableDualEventPress)
			{
				RaiseAction();
			}

			// set up the sprite
			SetupCurrentStateSprite();
			RaiseStateChange(previousState);

			// only play sounds if we are active
			if (menu.IsActive)
			{
				// play any button sounds
				switch (state)
				{
					case State.Highlighted:
					{
						// play the highlight sound if the flag is set
						if ((soundMode & SoundMode.Highlighted) > 0)
							CMenuSystem.Instance.PlaySound(PredefinedMenuSounds.Sounds.ButtonHighlight);
						break;
					}
					case State.Pressed:
					{
						// play the press sound if the flag is set
						if ((soundMode & SoundMode.Pressed) > 0)
							CMenuSystem.Instance.PlaySound(PredefinedMenuSounds.Sounds.ButtonClick);
						break;
					}
				}
			}
		}

		protected void SetupCurrentStateSprite()
		{
			switch (currentState)
			{
				case State.Default:
				{
					SetupDefaultSprite();
					break;
				}
				case State.Disabled:
				{
					// if we have any alternates then set them up else set up teh default
					if ((bitmapButtonConfig.cDisabledAnimation != null) || (bitmapButtonConfig.cDisabledImage != null))
					{
						SetupSprite(bitmapButtonConfig.cDisabledAnimation, bitmapButtonConfig.cDisabledImage, AnimationMode.Loop);
					}
					else
					{
						SetupDefaultSprite();
					}
					break;
				}
				case State.Highlighted:
				{
					SetupSprite(bitmapButtonConfig.cHighlightedAnimation, bitmapButtonConfig.cHighlightedImage, AnimationMode.Loop);
					break;
				}
				case State.Pressed:
				{
					// Pressed plays once so Update can detect its end through Animation.Paused.
					SetupSprite(bitmapButtonConfig.cPressedAnimation, bitmapButtonConfig.cPressedImage, AnimationMode.Once);
					break;
				}
			}
		}

		/// <summary>
		/// An animation wins over an image; with neither, the default sprite is used.
		/// </summary>
		private void SetupSprite(AnimationResource animation, CBitmap image, AnimationMode mode)
		{
			if (animation != null)
			{
				SetAnimation(animation, mode, AnimationDirection.Forward);
			}
			else if (image != null)
			{
				SetImage(image);
			}
			else
			{
				SetupDefaultSprite();
			}
		}

		/// <summary>
		/// With no default animation the default image is used, even if null.
		/// </summary>
		private void SetupDefaultSprite()
		{
			if (bitmapButtonConfig.cDefaultAnimation != null)
			{
				SetAnimation(bitmapButtonConfig.cDefaultAnimation, AnimationMode.Loop, AnimationDirection.Forward);
			}
			else
			{
				SetImage(bitmapButtonConfig.cDefaultImage);
			}
		}
	}
}
