using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Menu layer that owns an ordered list of menu items and routes keyboard and mouse input to
	/// its buttons. Index 0 of orderedMenuItems is the front item, which is drawn on top and is
	/// hit-tested first.
	/// </summary>
	public class CMenu : Cavemen.Engine.ILayer2D, Cavemen.Engine.IUpdate
	{
		private CMenuConfig menuConfig = null;
		public CMenuConfig MenuConfigRef { get { return menuConfig; } }
		
		protected bool		            visible      = true;
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		protected Cavemen.Engine.Canvas menuItemCanvas = new Cavemen.Engine.Canvas();
		/// <summary>
		/// Drawn with the background added first and the item canvas second.
		/// </summary>
		protected Cavemen.Engine.Canvas menuCanvas     = new Cavemen.Engine.Canvas(2);

		protected ImageLayer background = new ImageLayer();
		public CBitmap Background { get { return background.ImageObject; } set { background.ImageObject = value; } }

		protected bool exclusiveInput = true;
		public bool ExclusiveInput { get { return exclusiveInput; } set { exclusiveInput = value; } }

		protected bool pixelChecksEnabled = false;
		public bool PixelChecksEnabled { get { return pixelChecksEnabled; } set { pixelChecksEnabled = value; } }
		
		// Index of highlighted CButtonMenuItem
		protected int highlightedIndex = -1;
		public int HighlightedIndex
		{
			get { return highlightedIndex; }
			set
			{
				// Values below zero, or any value when the menu is empty, clear the highlight.
				// Values past the end clamp to the last item, so 7 on a 3-item menu highlights
				// index 2.
				if (value < 0 || orderedMenuItems.Count <= 0)
				{
					HighlightButton(-1);
					return;
				}

				if (value >= orderedMenuItems.Count)
				{
					HighlightButton(orderedMenuItems.Count - 1);
					return;
				}

				HighlightButton(value);
			}
		}
		// Get's and sets the currently highlighted CButtonMenuItem
		public CButtonMenuItem HighlightedButton
		{
			get
			{
				if (highlightedIndex < 0)
					return null;
				else
					return orderedMenuItems[highlightedIndex] as CButtonMenuItem;
			}
			set
			{
				// Items that are not in this menu are ignored and the highlight is left as it was.
				int index = -1;
				if (FindMenuItem(value, out index))
					HighlightButton(index);
			}
		}

		// Pointer to the CButtonMenuItem that is currently pressed
		protected CButtonMenuItem pressedMenuItem = null;

		protected ArrayList orderedMenuItems = new ArrayList();
		public int MenuItemCount { get { return orderedMenuItems.Count; } }
		public ArrayList MenuItemArrayRef { get { return orderedMenuItems; } }



		private CButtonMenuItem.StateChangeHandler dOnButtonStateChange = null;
		private CButtonMenuItem.ActionHandler      dOnButtonAction      = null;

		/// <summary>
		/// Set to -1 on activation and raised by Update up to 1. Input is handled only once it
		/// reaches 1, which takes two updates, so presses still arriving as the menu opens are
		/// dropped.
		/// </summary>
		private short				ignoreFirstInput = 0;				// Makes it so that the user smashing on buttons as the menu is activated is ignored
		private bool				mouseDownEventOccurred = false;		// Makes it so no move or up events are processed if a down event was not first
		private bool				isActive = false;
		public bool				    IsActive	{ get { return isActive;}}
		/// <summary>
		/// The background is added before the item canvas so that items draw over it.
		/// </summary>
		public CMenu(CMenuConfig menuConfig)
		{
			this.menuConfig = menuConfig;
			menuCanvas.AddLayer(background);
			menuCanvas.AddLayer(menuItemCanvas);

			dOnButtonAction      = new CButtonMenuItem.ActionHandler(OnButtonAction);
			dOnButtonStateChange = new CButtonMenuItem.StateChangeHandler(OnButtonStateChange);
		}

		/// <summary>
		/// An item belongs to at most one menu, so it is first detached from any previous owner.
		/// Adding an item that is already in this menu does nothing.
		/// </summary>
		public void AddMenuItem(CMenuItem item)
		{
			if (item.Menu == this)
				return;

			if (item.Menu != null)
				item.Menu.RemoveMenuItem(item);

			item.Menu = this;
			orderedMenuItems.Add(item);
			// New items are appended to the end of orderedMenuItems, and SendToBack keeps the
			// canvas order in step with that list.
			menuItemCanvas.AddLayer(item);
			menuItemCanvas.SendToBack(item);

			CButtonMenuItem button = item as CButtonMenuItem;
			if (button != null)
			{
				// The handlers are the cached delegate instances, so the same instances can later
				// be removed with -=.
				button.StateChange += dOnButtonStateChange;
				button.Action      += dOnButtonAction;
			}
		} // AddMenuItem



		public void RemoveMenuItem(CMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			// highlightedIndex is shifted before the removal so it still points at the same button
			// afterwards. For example, with 1 highlighted, removing item 0 makes it 0.
			if (highlightedIndex == index)
				HighlightButton(-1);
			else if (highlightedIndex > index)
				--highlightedIndex;

			item.Menu = null;
			orderedMenuItems.Remove(item);
			menuItemCanvas.RemoveLayer(item);

			CButtonMenuItem button = item as CButtonMenuItem;
			if (button != null)
			{
				button.StateChange -= dOnButtonStateChange;
				button.Action      -= dOnButtonAction;
			}

			// A removed item can no longer block input as the pressed item.
			if (pressedMenuItem == item)
				pressedMenuItem = null;
		} // RemoveMenuItem



		public void ClearMenuItems()
		{
			CMenuItem item = null;

			// The highlight is cleared while the highlighted button is still in the list and its
			// state change still reaches this menu, which resets highlightedIndex.
			HighlightButton(-1);

			for (int i = 0; i < orderedMenuItems.Count; ++i)
			{
				item = (CMenuItem)orderedMenuItems[i];
				item.Menu = null;
				
				CButtonMenuItem button = item as CButtonMenuItem;
				if (button != null)
				{
					button.StateChange -= dOnButtonStateChange;
					button.Action      -= dOnButtonAction;
				}
			}

			// Owner links and event handlers are dropped before the lists are cleared, because
			// afterwards the items can no longer be reached.
			menuItemCanvas.Clear();
			orderedMenuItems.Clear();
			pressedMenuItem = null;
		}
		
		// Moves the CMenuItem the specified item one step forward in rendering order
		public void MoveForward(CMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			// The front item, at index 0, cannot move further forward.
			if (index <= 0)
				return;

			menuItemCanvas.MoveForward(item);
			
			// Move the item up in order of CMenuItem's
			orderedMenuItems.Remove(item);
			orderedMenuItems.Insert(index - 1, item);

			// The moved item swaps places with its neighbour, so whichever of the two was
			// highlighted follows it. Highlight 2 with item 3 moving forward becomes 3.
			if (highlightedIndex == index)
				--highlightedIndex;
			else if (highlightedIndex == index - 1 && highlightedIndex != -1)
				++highlightedIndex;
		} // MoveForward

		// Move the specified item one step backwards in rendering order
		public void MoveBackward(CMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			// The last item is already at the back.
			if (index >= orderedMenuItems.Count - 1)
				return;

			menuItemCanvas.MoveBack(item);
			
			// Move the item down in order of CMenuItem's
			orderedMenuItems.Remove(item);
			orderedMenuItems.Insert(index + 1, item);

			// Mirrors MoveForward: the highlight follows whichever of the two swapped items held
			// it.
			if (highlightedIndex == index)
				++highlightedIndex;
			else if (highlightedIndex == index + 1)
				--highlightedIndex;
		} // MoveBackward

		// Moves the specified item to the front of the menu
		public void MoveToFront(CMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			if (index <= 0)
				return;

			menuItemCanvas.BringToFront(item);
			
			// Move the item to the bottom of the oreder of CMenuItem's
			orderedMenuItems.Remove(item);
			orderedMenuItems.Insert(0, item);

			// Every item that was ahead of the moved one shifts back by one position.
			if (highlightedIndex == index)
				highlightedIndex = 0;
			else if (highlightedIndex < index && highlightedIndex != -1)
				++highlightedIndex;
		} // MoveToFront

		// Moves the specified item to the back of the menu
		public void MoveToBack(CMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			if (index >= orderedMenuItems.Count - 1)
				return;

			menuItemCanvas.SendToBack(item);

			// Move the item to the bottom of the order of CMenuItem's
			orderedMenuItems.Remove(item);
			// Inserting at Count appends, because the item was removed first and Count has already
			// dropped by one.
			orderedMenuItems.Insert(orderedMenuItems.Count, item);	// Appending item to end of list

			// Every item that was behind the moved one shifts forward by one position.
			if (highlightedIndex == index)
				highlightedIndex = orderedMenuItems.Count - 1;
			else if (highlightedIndex > index && highlightedIndex != -1)
				--highlightedIndex;
		} // MoveToBack
        
        //------------------------------------------------------------------
		public CMenuItem GetMenuItemAt(System.Drawing.Point point)
		{
            //check to see if point (mouse pointer?) is over a menu item
			CMenuItem item = null;

            //go through the menu items in the menu and see if the point is over them
			for (int i = 0; i < orderedMenuItems.Count; ++i)
			{
				// Items are tested front to back, so the topmost item under the point wins.
				// Invisible items are not skipped here, unlike in GetButtonMenuItemAt.
				item = (CMenuItem)orderedMenuItems[i];

				if (IsOnMenuItem(item, point))
					return item;
			}

			return null;
		} // GetMenuItemAt

		// Returns a CButtonMenuItem at the specified point, or null if there isn't one there
		public CButtonMenuItem GetButtonMenuItemAt(System.Drawing.Point point)
		{
			CMenuItem item = null;

			for (int i = 0; i < orderedMenuItems.Count; ++i)
			{
				item = orderedMenuItems[i] as CButtonMenuItem;
				// Non-button and hidden items are skipped, so a button underneath them can still
				// be hit.
				if (item != null && item.Visible && IsOnMenuItem(item, point))
					return item as CButtonMenuItem;
			}

			return null;
		}
        //------------------------------------------------------------------




		// Sets the active menu to be this CMenu
		public void SetAsCurrentMenu()
		{
			CMenuSystem.Instance.ActiveMenu = this;
		} // SetAsCurrentMenu



		internal virtual void Activated()
		{
			// Starting at -1 means two Update calls are needed before input is accepted.
			ignoreFirstInput		= -1;
			isActive				= true;
			// A mouse up or move left over from before activation is ignored until a fresh mouse
			// down arrives.
			mouseDownEventOccurred	= false;
        }
		internal virtual void Deactivated()
		{
            isActive    = false;
        }



		// Draws this layer using as much of the source rectangle as fits into the destination rectangle
		public virtual void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			menuCanvas.Draw(target, source, destination);
		} // Draw

		// Draws any non-exclusive menu information into the active game overlay layer
		public virtual void DrawGameOverlay(CGraphics target, Rectangle source, Rectangle destination)
		{
		} // DrawGameOverlay



		// Performs and update about evey dt seconds
		public virtual void Update(float dt)
		{
			// Stops counting at 1, which is the value that enables input.
			if (ignoreFirstInput < 1)
				++ignoreFirstInput;

			// Update all menu objects
			for (int i = 0; i < orderedMenuItems.Count; ++i)
				((CMenuItem)orderedMenuItems[i]).Update(dt);
		} // Update



		// Processes a key down event occuring
		internal virtual void OnKeyDown(KeyEventArgs args, ref bool passOn)
		{
			if (ignoreFirstInput < 1)
				return;

			if (pressedMenuItem == null)
			{
				// Handle keyboard highlighting here
				if (args.KeyCode == Keys.Up || args.KeyCode == Keys.Left)
				{
					// With nothing highlighted, Up and Left still pick the first button that can
					// be highlighted, as Down does.
					if (highlightedIndex < 0)
						HighlightNextButton(CButtonMenuItem.HighlightInput.Keys);
					else
						HighlightPreviousButton(CButtonMenuItem.HighlightInput.Keys);
				}
				else if (args.KeyCode == Keys.Down || args.KeyCode == Keys.Right)
					HighlightNextButton(CButtonMenuItem.HighlightInput.Keys);
				// Handle keyboard pressing here
				else if (args.KeyCode == Keys.Enter && highlightedIndex > -1 && (HighlightedButton.PressMode & CButtonMenuItem.PressInput.Keys) > 0)
					HighlightedButton.CurrentState = CButtonMenuItem.State.Pressed;
			}
			else if (pressedMenuItem.EnableDualEventPress)
			{
				// Handle keyboard release here
				if (args.KeyCode == Keys.Enter && (pressedMenuItem.PressMode & CButtonMenuItem.PressInput.Keys) > 0)
				{
					// Enter releases a dual-event press: the button goes back to Highlighted if it
					// still has the highlight, otherwise to Default.
					if (HighlightedButton == pressedMenuItem)
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Highlighted;
					else
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Default;
				}
			}

			// Exclusive menus swallow every key, even keys they do not handle.
			if (exclusiveInput)
				passOn = false;
		} // OnKeyDown

		// Processes a key up event occuring
		internal virtual void OnKeyUp(KeyEventArgs args, ref bool passOn)
		{
			if (ignoreFirstInput < 1)
				return;

			if (pressedMenuItem != null)
			{
				if (pressedMenuItem.EnableDualEventPress)
				{
					// Handle keyboard release here
					if (args.KeyCode == Keys.Enter && (pressedMenuItem.PressMode & CButtonMenuItem.PressInput.Keys) > 0)
					{
						if (HighlightedButton == pressedMenuItem)
							pressedMenuItem.CurrentState = CButtonMenuItem.State.Highlighted;
						else
							pressedMenuItem.CurrentState = CButtonMenuItem.State.Default;
					}
				}
			}

			if (exclusiveInput)
				passOn = false;
		} // OnKeyUp

		// A MouseDown event has occured
		internal virtual void OnMouseDown(MouseEventArgs args, ref bool passOn)
		{
			// Mouse downs dropped during the startup delay also leave mouseDownEventOccurred
			// false, so the matching move and up events are ignored too.
			if (ignoreFirstInput < 1)
				return;
			mouseDownEventOccurred = true;

			CMenuItem		menuItem = null;
			CButtonMenuItem button   = null;

			// If nothing is currently being pressed, look for something to highlight and press
			if (pressedMenuItem == null)
			{
				menuItem = GetButtonMenuItemAt(new Point(args.X, args.Y));
				button   = menuItem as CButtonMenuItem;

				// Can something be highlighted?
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled && (button.HighlightMode & CButtonMenuItem.HighlightInput.MouseDownMove) > 0)
					HighlightButton(button);
				// Can something be pressed?
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled && (button.PressMode & CButtonMenuItem.PressInput.MouseDown) > 0)
					button.CurrentState = CButtonMenuItem.State.Pressed;
			}
			// Another item is already pressed, only allow pressed item to have certain kinds of input
			else
			{
				// Should pressedMenuItem stop being pressed?
				if (                              pressedMenuItem.EnableDualEventPress
					&&                           (pressedMenuItem.PressMode & CButtonMenuItem.PressInput.MouseDownMove) > 0
					&&      pressedMenuItem != GetButtonMenuItemAt(new Point(args.X, args.Y)) )
				{
					if (HighlightedButton == pressedMenuItem)
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Highlighted;
					else
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Default;
				}
			}

			// Needed so grabber doesn't receive a mouse down event when it is activated by pressing on the menu
			if (exclusiveInput || button != null)
				passOn = false;
		} // OnMouseDown

		internal virtual void OnMouseMove(MouseEventArgs args, ref bool passOn)
		{
			if (ignoreFirstInput < 1)
				return;
			// Moves are processed only after a mouse down that this menu accepted.
			if (mouseDownEventOccurred == false)
				return;

			CMenuItem		menuItem = null;
			CButtonMenuItem button   = null;

			// If nothing is currently being pressed, look for something to highlight and press
			if (pressedMenuItem == null)
			{
                menuItem = GetButtonMenuItemAt(new Point(args.X, args.Y));
				button   = menuItem as CButtonMenuItem;

				// Can something be highlighted?
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled && (button.HighlightMode & CButtonMenuItem.HighlightInput.MouseMove) > 0)
					HighlightButton(button);
				// Can something be pressed?
				if ((int)(args.Button & MouseButtons.Left) > 0 && button != null && button.EnableDualEventPress && button.CurrentState != CButtonMenuItem.State.Disabled && (button.PressMode & CButtonMenuItem.PressInput.MouseDownMove) > 0)
					button.CurrentState = CButtonMenuItem.State.Pressed;
			}
			// Another item is already pressed, only allow pressed item to have certain kinds of input
			else
			{
				// Should pressedMenuItem stop being pressed?
				if (				            pressedMenuItem.EnableDualEventPress
					&&                           (pressedMenuItem.PressMode & CButtonMenuItem.PressInput.MouseDownMove) > 0
					&&      pressedMenuItem != GetButtonMenuItemAt(new Point(args.X, args.Y)) )
				{
					if (HighlightedButton == pressedMenuItem)
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Highlighted;
					else
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Default;
				}
			}

			// Needed so grabber doesn't receive a mouse drag event when it is activated by pressing on the menu
			if (exclusiveInput || button != null)
				passOn = false;
		} // OnMouseMove

		internal virtual void OnMouseUp(MouseEventArgs args, ref bool passOn)
		{
			if (ignoreFirstInput < 1)
				return;
			// An up event is processed only after a mouse down that this menu accepted.
			if (mouseDownEventOccurred == false)
				return;

			CMenuItem		menuItem = null;
			CButtonMenuItem button   = null;

			// If nothing is currently being pressed, look for something to highlight and press
			if (pressedMenuItem == null)
			{
				menuItem = GetButtonMenuItemAt(new Point(args.X, args.Y));
				button   = menuItem as CButtonMenuItem;

				// Can something be highlighted?
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled && (button.HighlightMode & CButtonMenuItem.HighlightInput.MouseUp) > 0)
					HighlightButton(button);
				// Can something be pressed?
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled && !button.EnableDualEventPress && (button.PressMode & CButtonMenuItem.PressInput.MouseUp) > 0)
					button.CurrentState = CButtonMenuItem.State.Pressed;

			}
			// Another item is already pressed, only allow pressed item to have certain kinds of input
			else
			{
				// Should pressedMenuItem stop being pressed?
				if (				            pressedMenuItem.EnableDualEventPress
					&& (pressedMenuItem.PressMode & CButtonMenuItem.PressInput.MouseDownMove) > 0 )
				{
					// Releasing the mouse anywhere ends a dual-event press.
					if (HighlightedButton == pressedMenuItem)
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Highlighted;
					else
						pressedMenuItem.CurrentState = CButtonMenuItem.State.Default;
				}
			}

			// Needed so grabber doesn't receive a mouse up event when it is activated by pressing on the menu
			if (exclusiveInput || button != null)
				passOn = false;
		} // OnMouseUp
        
        //------------------------------------------------------------------
		public void UpdateClippingRegion()
		{
			CMenuItem item = null;

			for (int i = 0; i < orderedMenuItems.Count; ++i)
			{
				item = orderedMenuItems[i] as CMenuItem;
				if (item.spriteDirty)
					item.UpdateClippingRegion();
			}
		} // UpdateClippingRegion
        //------------------------------------------------------------------


        // Returns true if a physical item is at the point
		protected bool IsOnMenuItem(CMenuItem item, Point point)
		{
			// point is a copy of the value, so shifting it into item-local coordinates does not
			// affect the caller.
			point.X -= item.Position.X;
			point.Y -= item.Position.Y;

			// The bounds are half-open, so a pixel at Size.Width is outside. The per-pixel opacity
			// test applies only when pixel checks are enabled.
			if (point.X >= 0 && point.X < item.Size.Width && point.Y >= 0 && point.Y < item.Size.Height)
				return !pixelChecksEnabled || item.IsOpaque(point);

			return false;
		} // IsOnMenuItem

		// Returns true if the passed in item was found, and sets index to that item's index in the order of CMenuItem's
		protected bool FindMenuItem(CMenuItem item, out int index)
		{
			index = orderedMenuItems.IndexOf(item);
			return index > -1;
		} // FindMenuItem



		// Sets a specific CButtonMenuItem in the orderedMenuItems array to have Highlighted state
		protected void HighlightButton(int index)
		{
			// Clearing the highlight resets the button to Default, and OnButtonStateChange then
			// sets highlightedIndex to -1.
			if (index == -1 && highlightedIndex >= 0)
			{
				HighlightedButton.CurrentState = CButtonMenuItem.State.Default;
				return;
			}

			// Out-of-range indexes and non-button items are ignored.
			if (index < orderedMenuItems.Count && index >= 0)
			{
				CButtonMenuItem button = orderedMenuItems[index] as CButtonMenuItem;
				if (button != null)
					button.CurrentState = CButtonMenuItem.State.Highlighted;
			}
		} // HighlightButton

		protected void HighlightButton(CButtonMenuItem item)
		{
			int index = -1;

			if (item == null)
			{
				HighlightButton(-1);
				return;
			}

			if (FindMenuItem(item, out index))
				HighlightButton(index);
		} // HighlightButton



		// Highlights the CButtonMenuItem that increases the highlightedIndex by inputType
		protected void HighlightNextButton(CButtonMenuItem.HighlightInput inputType)
		{
			// Searches forward from the current highlight with no wrap-around, so the highlight
			// stays put at the last eligible button. Passing HighlightInput.Disabled accepts any
			// button that is not disabled.
			for (int i = highlightedIndex + 1; i < orderedMenuItems.Count; ++i)
			{
				CButtonMenuItem button = orderedMenuItems[i] as CButtonMenuItem;
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled)
				{
					if (inputType == CButtonMenuItem.HighlightInput.Disabled || (button.HighlightMode & inputType) > 0)
					{
						HighlightButton(i);
						return;
					}
				}
			}
		} // HighlightNextButton

		// Highlights the CButtonMenuItem that lowers the highlightedIndex by inputType
		protected void HighlightPreviousButton(CButtonMenuItem.HighlightInput inputType)
		{
			// Searches backward with no wrap-around, so this does nothing when the highlight is at
			// index 0 or there is none.
			for (int i = highlightedIndex - 1; i > -1; --i)
			{
				CButtonMenuItem button = orderedMenuItems[i] as CButtonMenuItem;
				if (button != null && button.CurrentState != CButtonMenuItem.State.Disabled)
				{
					if (inputType == CButtonMenuItem.HighlightInput.Disabled || (button.HighlightMode & inputType) > 0)
					{
						HighlightButton(i);
						return;
					}
				}
			}
		} // HighlightPreviousButton



		// CButtonMenuItem StateChange event
		private void OnButtonStateChange(CButtonMenuItem item, CButtonMenuItem.State previousState)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			if (item.CurrentState == CButtonMenuItem.State.Highlighted)
			{
				// Only one button may be highlighted, so any other highlighted button is reset to
				// Default.
				for (int i = 0; i < orderedMenuItems.Count; ++i)
				{
					CButtonMenuItem button = (CMenuItem)orderedMenuItems[i] as CButtonMenuItem;
					if (button != null && button != item && button.CurrentState == CButtonMenuItem.State.Highlighted)
						button.CurrentState = CButtonMenuItem.State.Default;
				}

				highlightedIndex = index;
			}
			else if (item.CurrentState == CButtonMenuItem.State.Pressed)
			{
				pressedMenuItem = item;
			}
			else if (HighlightedButton == item)
			{
				highlightedIndex = -1;
			}
		} // OnButtonStateChange

		// CButtonMenuItem Action event
		private void OnButtonAction(CButtonMenuItem item)
		{
			int index = -1;

			if (!FindMenuItem(item, out index))
				return;

			// A single-event press is over once the action fires. The button returns to
			// Highlighted if it held the highlight, otherwise to Default.
			if (item.EnableDualEventPress == false)
			{
				if (item == pressedMenuItem)
					pressedMenuItem = null;

				if (highlightedIndex == index)
				{
					CButtonMenuItem.SoundMode previousSounds = item.ButtonSounds;
					// Sounds are muted so the return to Highlighted makes no highlight sound, then
					// the previous sound mode is restored.
					item.ButtonSounds = CButtonMenuItem.SoundMode.None;
					item.CurrentState = CButtonMenuItem.State.Highlighted;
					item.ButtonSounds = previousSounds;
				}
				else if (item.CurrentState == CButtonMenuItem.State.Pressed)
				{
					item.CurrentState = CButtonMenuItem.State.Default;
				}
			}
			else
			{
				// A dual-event button stays the pressed item until its state leaves Pressed.
				if (item == pressedMenuItem && item.CurrentState != CButtonMenuItem.State.Pressed)
					pressedMenuItem = null;
			}
		} // OnButtonAction
	} // CMenu
}
