/*
 * Shows a list of strings as a column of nine reusable text buttons that can be scrolled, and
 * reports which entry was picked or that Back was pressed. Holding an arrow sets a scroll state,
 * and Update turns elapsed time into whole scroll steps. Each step calls SetupButtons, which maps
 * items[topItemIndex + a] onto button a, enables or disables each row, and shows or hides the
 * arrows. Long entries are shortened with "..." the first time they appear, and the shortened text
 * is written back into Items. CGenericListMenuConfig loads the images and buttons, registers them
 * with the resource manager and builds the menu.
 */
using System;
using System.Drawing;
using Cavemen.Engine;

namespace Cavemen
{
	public class CGenericListMenu : CMenu
	{
		/// <summary>
		/// While an arrow is held, the list moves one entry every 0.2 seconds. A press also sets
		/// totalScrollTime to this value, so the first step happens on the next Update.
		/// </summary>
		public const float SCROLL_TIME_PER_ITEM = 0.2f;
		public const int NUM_LIST_ITEMS = 9;
		/// <summary>
		/// Vertical gap in pixels between stacked list buttons.
		/// </summary>
		public const int SEPARATOR_SIZE = 3;
		/// <summary>
		/// Width limit in pixels that SetButtonText uses to decide when an entry is shortened.
		/// </summary>
		public const int MAX_ITEM_WIDTH = 165;

		private CGenericListMenuConfig menuConfig = null;
		private CTextButtonImageCache imageCache = null;

		/// <summary>
		/// These nine buttons are created once and reused; scrolling only changes their text and
		/// state.
		/// </summary>
		private CTextButton[] listButtons = new CTextButton[NUM_LIST_ITEMS];

		private string[] items = null;
		public string[] Items
		{
			get { return items; }
			set
			{
				// Setting Items makes every entry selectable again, marks every entry as not yet
				// shortened and scrolls back to the top, so a new list is measured afresh.
				items = value;
				itemsProcessed = null;
				topItemIndex = 0;

				if (items != null)
				{
					maxSelectableIndex = items.Length;

					itemsProcessed = new bool[items.Length];
					for (int a = 0; a < itemsProcessed.Length; a++)
					{
						itemsProcessed[a] = false;
					}
				}
				else
				{
					maxSelectableIndex = 0;
				}

				SetupButtons();
			}
		}

		/// <summary>
		/// Runs parallel to items; an entry is set to true once it has been measured and its
		/// possibly shortened text stored, so each entry is measured only once.
		/// </summary>
		private bool[] itemsProcessed = null;

		/// <summary>
		/// Index of the entry shown in the first button, kept between 0 and max(0, items.Length -
		/// 9) by ScrollUp and ScrollDown.
		/// </summary>
		private int topItemIndex = 0;
		public int TopItemIndex { get { return topItemIndex; } }

		public enum State
		{
			Normal,
			ScrollDown,
			ScrollUp,
		}

		/// <summary>
		/// Stays Normal unless an arrow is held; Update scrolls only in the other two states.
		/// </summary>
		private State curState = State.Normal;

		/// <summary>
		/// Time carried between frames that has not yet added up to a whole scroll step.
		/// </summary>
		private float totalScrollTime = 0f;

		/// <summary>
		/// A row is enabled when its entry index is at most this value. For example, with 12 items,
		/// this value set to 3 and the list at the top, buttons 0 to 3 are enabled and 4 to 8 are
		/// disabled. Setting the value re-runs SetupButtons.
		/// </summary>
		private int maxSelectableIndex = 0;
		public int MaxSelectableIndex
		{
			set
			{
				maxSelectableIndex = value;
				SetupButtons();
			}
			get
			{
				return maxSelectableIndex;
			}
		}

		public delegate void BackPressedHandler();
		public event BackPressedHandler BackButtonPressed = null;

		public delegate void ListButtonPressedHandler(string itemName, int itemIndex);
		/// <summary>
		/// Receives the stored entry text, which may already be shortened, and its absolute index
		/// in Items.
		/// </summary>
		public event ListButtonPressedHandler ListButtonPressed = null;

		public CGenericListMenu(CGenericListMenuConfig menuConfig)
			: base(menuConfig)
		{
			this.menuConfig = menuConfig;

			Init();
		}

		private void Init()
		{
			Background = menuConfig.cBackground;

			AddMenuItem(menuConfig.cUpArrow);
			// The arrow handlers look at CurrentState, so a press starts scrolling and any other
			// state raised through Action stops it.
			menuConfig.cUpArrow.ButtonSounds = CButtonMenuItem.SoundMode.None;
			menuConfig.cUpArrow.EnableDualEventPress = true;
			menuConfig.cUpArrow.Position = (Point)menuConfig.UpArrowPosition;
			menuConfig.cUpArrow.Action += new CButtonMenuItem.ActionHandler(OnUpArrowPressed);
			menuConfig.cUpArrow.StateChange += new CButtonMenuItem.StateChangeHandler(OnOtherButtonStateChanged);

			// One cache is shared by every list button and is passed to each of them below.
			imageCache = new CTextButtonImageCache(NUM_LIST_ITEMS + 9);

			Point buttonPosition = (Point)menuConfig.ListButtonPosition;

			// Rows are stacked at a pitch of the button height plus SEPARATOR_SIZE; with a height
			// of 20 they sit at Y offsets 0, 23, 46 and so on.
			int itemHeight = menuConfig.cListButton.Height;
			for (int a = 0; a < NUM_LIST_ITEMS; a++)
			{
				listButtons[a] = new CTextButton(menuConfig.cListButton);
				listButtons[a].Position = buttonPosition;
				listButtons[a].Action += new CButtonMenuItem.ActionHandler(OnListButtonPressed);
				listButtons[a].StateChange += new CButtonMenuItem.StateChangeHandler(OnListButtonStateChanged);

				AddMenuItem(listButtons[a]);

				buttonPosition.Y += itemHeight + SEPARATOR_SIZE;

				listButtons[a].ImageCache = imageCache;
			}

			AddMenuItem(menuConfig.cDownArrow);
			menuConfig.cDownArrow.ButtonSounds = CButtonMenuItem.SoundMode.None;
			menuConfig.cDownArrow.EnableDualEventPress = true;
			menuConfig.cDownArrow.Position = (Point)menuConfig.DownArrowPosition;
			menuConfig.cDownArrow.Action += new CButtonMenuItem.ActionHandler(OnDownArrowPressed);
			menuConfig.cDownArrow.StateChange += new CButtonMenuItem.StateChangeHandler(OnOtherButtonStateChanged);

			menuConfig.cSelectedToken.Position = (Point)menuConfig.SelectedTokenPosition;
			AddMenuItem(menuConfig.cSelectedToken);

			AddMenuItem(menuConfig.cBack);
			menuConfig.cBack.Position = (Point)menuConfig.BackPosition;
			menuConfig.cBack.Action += new CButtonMenuItem.ActionHandler(OnBackPressed);
			menuConfig.cBack.StateChange += new CButtonMenuItem.StateChangeHandler(OnOtherButtonStateChanged);

			// Backboard and title image are optional; the other items are used without a null
			// check.
			if (menuConfig.cBackboard != null)
			{
				menuConfig.cBackboard.Position = (Point)menuConfig.BackboardPosition;
				AddMenuItem(menuConfig.cBackboard);
			}

			if (menuConfig.cTitleImage != null)
			{
				menuConfig.cTitleImage.Position = (Point)menuConfig.TitleImagePosition;
				AddMenuItem(menuConfig.cTitleImage);
			}
		}

		internal override void Activated()
		{
			// Each activation hides the token and resets the list to the top before the base class
			// runs.
			SetupMenu();
			base.Activated();
		}

		internal override void Deactivated()
		{
			base.Deactivated();
		}

		private void OnUpArrowPressed(CButtonMenuItem item)
		{
			if (item.CurrentState == CButtonMenuItem.State.Pressed)
			{
				curState = State.ScrollUp;
				totalScrollTime = SCROLL_TIME_PER_ITEM;
			}
			else
			{
				curState = State.Normal;
			}
		}

		private void OnListButtonPressed(CButtonMenuItem item)
		{
			// The absolute index is topItemIndex plus the button's row; for example, with the list
			// at 5, the third button (a = 2) gives index 7.
			int index = topItemIndex;

			for (int a = 0; a < NUM_LIST_ITEMS; a++)
			{
				if (listButtons[a] == item)
				{
					break;
				}
				index++;
			}

			if (ListButtonPressed != null)
			{
				ListButtonPressed(items[index], index);
			}
		}

		private void OnListButtonStateChanged(CButtonMenuItem menuItem, CButtonMenuItem.State previousState)
		{
			if (menuItem.CurrentState == CButtonMenuItem.State.Highlighted)
			{
				Point tokenPosition = menuConfig.cSelectedToken.Position;
				// Centres the token vertically on the highlighted row using integer division: a
				// button at Y 100 with height 20 and a token with height 10 gives Y 105.
				tokenPosition.Y = menuItem.Position.Y + menuItem.Size.Height / 2 - menuConfig.cSelectedToken.Size.Height / 2;
				menuConfig.cSelectedToken.Position = tokenPosition;
				menuConfig.cSelectedToken.Visible = true;
			}
		}

		private void OnOtherButtonStateChanged(CButtonMenuItem menuItem, CButtonMenuItem.State previousState)
		{
			// When the arrows or Back are highlighted, the token is hidden because it only marks
			// list rows.
			if (menuItem.CurrentState == CButtonMenuItem.State.Highlighted)
			{
				menuConfig.cSelectedToken.Visible = false;
			}
		}

		private void OnDownArrowPressed(CButtonMenuItem item)
		{
			if (item.CurrentState == CButtonMenuItem.State.Pressed)
			{
				curState = State.ScrollDown;
				totalScrollTime = SCROLL_TIME_PER_ITEM;
			}
			else
			{
				curState = State.Normal;
			}
		}

		private void OnBackPressed(CButtonMenuItem item)
		{
			if (BackButtonPressed != null)
			{
				BackButtonPressed();
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			if (curState != State.Normal)
			{
				// With dt 0.05 after a press, the total becomes 0.25, so one step is taken and
				// 0.05 is carried over; after that a step follows every 0.2 seconds of holding.
				totalScrollTime += dt;
				int numItems = (int)Math.Floor(totalScrollTime / SCROLL_TIME_PER_ITEM);
				totalScrollTime -= numItems * SCROLL_TIME_PER_ITEM;

				if (curState == State.ScrollDown)
				{
					ScrollDown(numItems);
				}
				else
				{
					ScrollUp(numItems);
				}
			}
		}

		public void ScrollUp(int numItems)
		{
			topItemIndex = Math.Max(topItemIndex - numItems, 0);
			SetupButtons();
		}

		public void ScrollDown(int numItems)
		{
			// Stops so that the last page stays full. With 12 items, a list at 2 and 3 steps gives
			// min(3, 5) = 3; with 5 items it stays at 0. Items must not be null here.
			topItemIndex = Math.Min(Math.Max(0, items.Length - NUM_LIST_ITEMS), topItemIndex + numItems);
			SetupButtons();
		}

		private void SetupMenu()
		{
			menuConfig.cSelectedToken.Visible = false;
			HighlightButton(-1);

			topItemIndex = 0;
			SetupButtons();
		}

		private void SetupButtons()
		{
			// The number of visible rows is min(9, items.Length), or 0 when there is no list.
			int numButtons = NUM_LIST_ITEMS;
			if (items == null)
			{
				numButtons = 0;
			}
			else if (items.Length < NUM_LIST_ITEMS)
			{
				numButtons = items.Length;
			}

			for (int a = 0; a < numButtons; a++)
			{
				listButtons[a].Visible = true;
				if (topItemIndex + a <= maxSelectableIndex)
				{
					listButtons[a].SetState(CButtonMenuItem.State.Default);
				}
				else
				{
					listButtons[a].SetState(CButtonMenuItem.State.Disabled);
				}
			}

			// Rows with no entry are both hidden and disabled, so they cannot be selected.
			for (int a = numButtons; a < NUM_LIST_ITEMS; a++)
			{
				listButtons[a].Visible = false;
				listButtons[a].SetState(CButtonMenuItem.State.Disabled);
			}

			if (items != null)
			{
				// Stops at the end of the list or at the last button, whichever comes first.
				for (int a = 0; topItemIndex + a < items.Length && a < NUM_LIST_ITEMS; a++)
				{
					if (itemsProcessed[topItemIndex + a])
					{
						listButtons[a].Text = items[topItemIndex + a];
					}
					else
					{
						SetButtonText(listButtons[a], items[topItemIndex + a], MAX_ITEM_WIDTH);
						// The shortened text replaces the entry in Items, so later reads of Items
						// and ListButtonPressed see the text with "...".
						items[topItemIndex + a] = listButtons[a].Text;
						itemsProcessed[topItemIndex + a] = true;
					}
				}
			}

			// At the top, the up arrow is hidden. Otherwise it is reset to Default only if it was
			// disabled, so an arrow that is being held keeps its state across scroll steps.
			if (topItemIndex == 0)
			{
				menuConfig.cUpArrow.Visible = false;
				menuConfig.cUpArrow.SetState(CButtonMenuItem.State.Disabled);
			}
			else if (menuConfig.cUpArrow.CurrentState == CButtonMenuItem.State.Disabled)
			{
				menuConfig.cUpArrow.Visible = true;
				menuConfig.cUpArrow.SetState(CButtonMenuItem.State.Default);
			}

			// The down arrow is hidden once the last entry is on screen; for example, 12 items
			// with the list at 3 gives 12 >= 12.
			if (items == null || topItemIndex + NUM_LIST_ITEMS >= items.Length)
			{
				menuConfig.cDownArrow.Visible = false;
				menuConfig.cDownArrow.SetState(CButtonMenuItem.State.Disabled);
			}
			else if (menuConfig.cDownArrow.CurrentState == CButtonMenuItem.State.Disabled)
			{
				menuConfig.cDownArrow.Visible = true;
				menuConfig.cDownArrow.SetState(CButtonMenuItem.State.Default);
			}
		}

		/// <summary>
		/// Measures the text in the button's own font and leaves it unchanged if it fits or is
		/// empty. Otherwise it estimates an average character width and keeps as many characters as
		/// fit, minus three for "...". For example, 30 characters measuring 240 px give 8 px each;
		/// 165 / 8 = 20, minus 3 gives 17 characters plus "...".
		/// </summary>
		private static void SetButtonText(CTextButton button, string text, int maxWidth)
		{
			SizeF textSize = CGame.Instance.RenderSystem.MeasureString(text, (button.MenuItemConfigRef as CTextButtonConfig).cFont);

			if (textSize.Width <= maxWidth || text.Length == 0)
			{
				button.Text = text;
				return;
			}

			// Character width
			float charWidth = textSize.Width / text.Length;
			
			// Number of characters we can fit in
			int realTextLength = (int)(maxWidth / charWidth);
			// including space for "..."
			realTextLength -= 3;
			// Bounds the kept length by 0 and text.Length - 1, so at least one character is always
			// cut.
			realTextLength = CMath.Clamp(0, realTextLength, text.Length - 1);

			// Get the string we can fit with "..." at the end
			text = text.Substring(0, realTextLength) + "...";
			button.Text = text;
		}
	}

	/// <summary>
	/// The public fields are serialized file names and positions. CacheResources turns them into
	/// the internal c-prefixed objects that the menu uses, and AddCachedResources registers those
	/// objects back under the same names.
	/// </summary>
	public class CGenericListMenuConfig : CMenuConfig
	{
		public string Background = null;
		public string UpArrow = null;
		public CPoint UpArrowPosition;
		public string ListButton = null;
		public CPoint ListButtonPosition;
		public string DownArrow = null;
		public CPoint DownArrowPosition;
		public string SelectedToken = null;
		public CPoint SelectedTokenPosition;
		public string Back = null;
		public CPoint BackPosition;
		public string Backboard = null;
		public CPoint BackboardPosition;
		public string TitleImage = null;
		public CPoint TitleImagePosition;

		internal CBitmap cBackground = null;
		internal CBitmapButton cUpArrow = null;
		internal CTextButtonConfig cListButton = null;
		internal CBitmapButton cDownArrow = null;
		internal CImageMenuItem cSelectedToken = null;
		internal CBitmapButton cBack = null;
		internal CImageMenuItem cBackboard = null;
		internal CImageMenuItem cTitleImage = null;

		/// <summary>
		/// Writes a template with default resource names and all positions set to zero.
		/// </summary>
		public static void SaveDefault(string filename)
		{
			CGenericListMenuConfig config = new CGenericListMenuConfig();

			config.Background = "Background.bmp";

			config.UpArrow = "UpArrow.xml.txt";
			config.UpArrowPosition = new CPoint(0, 0);

			config.ListButton = "ListButton.xml.txt";
			config.ListButtonPosition = new CPoint(0, 0);

			config.DownArrow = "DownArrow.xml.txt";
			config.DownArrowPosition = new CPoint(0, 0);

			config.SelectedToken = "SelectedToken.bmp";
			config.SelectedTokenPosition = new CPoint(0, 0);

			config.Back = "Back.xml.txt";
			config.BackPosition = new CPoint(0, 0);

			config.Backboard = "Backboard.bmp";
			config.BackboardPosition = new CPoint(0, 0);

			config.TitleImage = "TitleImage.bmp";
			config.TitleImagePosition = new CPoint(0, 0);

			SimpleXmlSerializer.Serialize(config, filename);
		}

		public override CMenu CreateMenu()
		{
			return new CGenericListMenu(this);
		}

		internal override void CacheResources(CResourceManager resourceManager)
		{
			if (Background != null)
			{
				cBackground = resourceManager.GetMenuBitmap(Background);
			}

			if (UpArrow != null)
			{
				cUpArrow = (CBitmapButton)resourceManager.GetMenuItemConfig(UpArrow).CreateMenuItem();
				cUpArrow.UseAutoTransparency = true;
			}

			if (ListButton != null)
			{
				// The list button is kept as a config rather than an item, because the menu builds
				// nine buttons from it. The as cast leaves it null if the config is not a text
				// button config.
				cListButton = resourceManager.GetMenuItemConfig(ListButton) as CTextButtonConfig;
			}

			if (DownArrow != null)
			{
				cDownArrow = (CBitmapButton)resourceManager.GetMenuItemConfig(DownArrow).CreateMenuItem();
				cDownArrow.UseAutoTransparency = true;
			}

			if (SelectedToken != null)
			{
				cSelectedToken = new CImageMenuItem(resourceManager.GetMenuBitmap(SelectedToken));
				cSelectedToken.UseAutoTransparency = true;
			}

			if (Back != null)
			{
				cBack = (CBitmapButton)resourceManager.GetMenuItemConfig(Back).CreateMenuItem();
				cBack.UseAutoTransparency = true;
			}

			if (Backboard != null)
			{
				cBackboard = new CImageMenuItem(resourceManager.GetMenuBitmap(Backboard));
				cBackboard.UseAutoTransparency = true;
			}

			if (TitleImage != null)
			{
				cTitleImage = new CImageMenuItem(resourceManager.GetMenuBitmap(TitleImage));
				cTitleImage.UseAutoTransparency = true;
			}
		}

		/// <summary>
		/// Registers each loaded resource under its file name; for buttons and labels it is their
		/// MenuItemConfigRef that gets registered.
		/// </summary>
		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			if (cBackground != null)
			{
				resourceManager.AddUniqueMenuBitmap(Background, cBackground);
			}

			if (cUpArrow != null)
			{
				resourceManager.AddUniqueMenuItemConfig(UpArrow, cUpArrow.MenuItemConfigRef);
			}

			if (cListButton != null)
			{
				resourceManager.AddUniqueMenuItemConfig(ListButton, cListButton);
			}

			if (cDownArrow != null)
			{
				resourceManager.AddUniqueMenuItemConfig(DownArrow, cDownArrow.MenuItemConfigRef);
			}

			if (cSelectedToken != null)
			{
				resourceManager.AddUniqueMenuBitmap(SelectedToken, cSelectedToken.Image);
			}

			if (cBack != null)
			{
				resourceManager.AddUniqueMenuItemConfig(Back, cBack.MenuItemConfigRef);
			}

			if (cBackboard != null)
			{
				resourceManager.AddUniqueMenuBitmap(Backboard, cBackboard.Image);
			}

			if (cTitleImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(TitleImage, cTitleImage.Image);
			}
		}
	}
}
