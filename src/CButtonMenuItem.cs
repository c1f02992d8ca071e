using System;

using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Menu item with Default, Disabled, Highlighted and Pressed states, raising Action on presses
	/// and playing sounds on state changes.
	/// </summary>
	public abstract class CButtonMenuItem : CMenuItem
	{
		#region State Enums
		public enum State
		{
			Default = 0,
			Disabled,
			Highlighted,
			Pressed,
		}

		/// <summary>
		/// Flag values; combine them with bitwise or, All being every flag set.
		/// </summary>
		public enum HighlightInput
		{
			None		= 0x0,
			MouseDown	= 0x1,
			MouseUp		= 0x2,
			MouseMove	= 0x4,
			Keys		= 0x8,
			All			= 0xF,
			Disabled	= None,
			MouseDownMove	= MouseDown | MouseMove,
			Mouse		= MouseDown | MouseUp | MouseMove,
		}

		/// <summary>
		/// Flag values; Mouse is MouseDown and MouseUp together, All is every flag.
		/// </summary>
		public enum PressInput
		{
			None		= 0x0,
			MouseDown	= 0x1,
			MouseUp		= 0x2,
			Mouse		= 0x3,
			MouseDownMove	= MouseDown,
			Keys		= 0x4,
			All			= 0x7,
		}

		/// <summary>
		/// Flag values choosing which state changes play a sound.
		/// </summary>
		public enum SoundMode
		{
			None		= 0x0,
			Highlighted	= 0x1,
			Pressed		= 0x2,
			All			= 0x3,
		}
		#endregion

		public delegate void ActionHandler(CButtonMenuItem menuItem);
		public delegate void StateChangeHandler(CButtonMenuItem menuItem, State previousState);

		#region Properties
		public State CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				SetState(value);
			}
		}

		public HighlightInput HighlightMode
		{
			get
			{
				return highlightMode;
			}
			set
			{
				highlightMode = value;
			}
		}

		public PressInput PressMode
		{
			get
			{
				return pressMode;
			}
			set
			{
				pressMode = value;
			}
		}

		public bool EnableDualEventPress
		{
			get
			{
				return enableDualEventPress;
			}
			set
			{
				enableDualEventPress = value;
			}
		}

		public SoundMode ButtonSounds
		{
			get
			{
				return soundMode;
			}
			set
			{
				soundMode = value;
			}
		}
		#endregion

		#region Events
		public event ActionHandler Action;
		public event StateChangeHandler StateChange;
		#endregion

		#region Fields
		protected State currentState = State.Default;
		protected HighlightInput highlightMode = HighlightInput.All;
		/// <summary>
		/// By default a press comes from mouse down or keys, not mouse up.
		/// </summary>
		protected PressInput pressMode = PressInput.MouseDown | PressInput.Keys;
		protected bool enableDualEventPress = false;
		protected SoundMode soundMode = SoundMode.All;
		#endregion

		public CButtonMenuItem(CButtonMenuItemConfig buttonConfig)
			: base(buttonConfig)
		{
		}

		/// <summary>
		/// Setting the current state again does nothing, so no event or sound repeats.
		/// </summary>
		public virtual void SetState(State state)
		{
			// nothing to do if the state hasn't changed
			if (currentState == state) return;

			// save the previous state and set the new state
			State previousState = currentState;
			currentState = state;

			// special case.  if we are "pressed" then we always raise the action event
			if (state == State.Pressed)
			{
				// Action is raised before StateChange, so handlers see the new state already set.
				RaiseAction();
			} 
			// special case.  if we are set to dual event press and the previous state is pressed it's as if we are a new 
			// button instance so we always raise the action event
			else if ((previousState == State.Pressed) && enableDualEventPress)
			{
				// With dual event press, leaving Pressed raises a second Action, so one press
				// gives two actions.
				RaiseAction();
			}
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

		protected void RaiseAction()
		{
			if (Action != null) Action(this);
		}

		protected void RaiseStateChange(State previousState)
		{
			if (StateChange != null) StateChange(this, previousState);
		}
	}
}
