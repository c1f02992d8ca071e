/*
 * Forwards keyboard and mouse events from a Windows Forms control to the menu system first and
 * then to the world's user interface. Assigning InputSource moves the five event subscriptions
 * from the old control to the new one. Update pumps the message queue so those events fire during
 * the game loop. Each handler looks up both receivers from the game singleton on every event, so
 * they can be created or replaced after the control is attached. Dispose detaches the control.
 */
using System;
using System.Windows.Forms;

using Cavemen.Engine;


namespace Cavemen
{
	public class CInputSystem : ISystem, IUpdate, IDisposable
	{
		public bool IsActive
		{
			get {return isActive;}
		}

		public Control InputSource
		{
			get {return inputSource;}
			set
			{
				// Event-handlers must not be hooked up multiple times.
				if(inputSource == value)
				{
					return;
				}

				if(inputSource != null)
				{
					// Removing with a new delegate instance works because delegates compare equal
					// when they wrap the same method on the same object. This stops the old
					// control from feeding this instance.
					inputSource.KeyDown -= new KeyEventHandler(OnKeyDown);
					inputSource.KeyUp -= new KeyEventHandler(OnKeyUp);

					inputSource.MouseDown -= new MouseEventHandler(OnMouseDown);
					inputSource.MouseMove -= new MouseEventHandler(OnMouseMove);
					inputSource.MouseUp -= new MouseEventHandler(OnMouseUp);
				}

				inputSource = value;

				if(inputSource != null)
				{
					inputSource.KeyDown += new KeyEventHandler(OnKeyDown);
					inputSource.KeyUp += new KeyEventHandler(OnKeyUp);

					inputSource.MouseDown += new MouseEventHandler(OnMouseDown);
					inputSource.MouseMove += new MouseEventHandler(OnMouseMove);
					inputSource.MouseUp += new MouseEventHandler(OnMouseUp);
				}
			}
		}


		private bool isActive = false;


		private Control inputSource = null;


		public CInputSystem()
		{
		}


		/// <summary>
		/// handled starts true. The UI receives the key only when there is no menu system, or when
		/// the menu system leaves handled true. The four other handlers use the same pattern.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			CMenuSystem menuSystem = CGame.Instance.MenuSystem;
			CUserInterface UI = CGame.Instance.World.UserInterface;

			bool handled = true;

			if(menuSystem != null)
			{
				menuSystem.OnKeyDown(e,ref handled);
			}

			if(UI != null)
			{
				if(handled)
				{
					UI.OnKeyDown(e,ref handled);
				}
			}
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			CMenuSystem menuSystem = CGame.Instance.MenuSystem;
			CUserInterface UI = CGame.Instance.World.UserInterface;

			bool handled = true;

			if(menuSystem != null)
			{
				menuSystem.OnKeyUp(e,ref handled);
			}

			if(UI != null)
			{
				if(handled)
				{
					UI.OnKeyUp(e,ref handled);
				}
			}
		}

		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			CMenuSystem menuSystem = CGame.Instance.MenuSystem;
			CUserInterface UI = CGame.Instance.World.UserInterface;

			bool handled = true;

			if(menuSystem != null)
			{
				menuSystem.OnMouseDown(e,ref handled);
			}

			if(UI != null)
			{
				if(handled)
				{
					UI.OnMouseDown(e,ref handled);
				}
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			CMenuSystem menuSystem = CGame.Instance.MenuSystem;
			CUserInterface UI = CGame.Instance.World.UserInterface;

			bool handled = true;

			if(menuSystem != null)
			{
				menuSystem.OnMouseMove(e,ref handled);
			}

			if(UI != null)
			{
				if(handled)
				{
					UI.OnMouseMove(e,ref handled);
				}
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			CMenuSystem menuSystem = CGame.Instance.MenuSystem;
			CUserInterface UI = CGame.Instance.World.UserInterface;

			bool handled = true;

			if(menuSystem != null)
			{
				menuSystem.OnMouseUp(e,ref handled);
			}

			if(UI != null)
			{
				if(handled)
				{
					UI.OnMouseUp(e,ref handled);
				}
			}
		}


		/// <summary>
		/// Only flips the flag that IsActive reports. Event subscriptions depend solely on
		/// InputSource.
		/// </summary>
		public void Activate()
		{
			if(isActive)
			{
				return;
			}

			isActive = true;
		}

		public void Deactivate()
		{
			if(!isActive)
			{
				return;
			}

			isActive = false;
		}

		public void Update(float dt)
		{
			// Processes pending window messages, which dispatches the control's key and mouse
			// events to the handlers above from inside the game loop.
			System.Windows.Forms.Application.DoEvents();
		}

		public void Dispose()
		{
			if(isActive)
			{
				Deactivate();
			}
			// Assigning null through the property unsubscribes all five handlers from the current
			// control.
			InputSource = null;
		}
	}
}
