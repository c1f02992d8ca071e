/*
 * Runs the in-game control panel: a top row of scroll, pause/play, fast-forward/normal-speed, menu
 * and scroll buttons, two rows of six ability buttons with stock-count labels, a status display,
 * timed messages and an optional keyboard-driven cursor. Ability stock lives in abilityCount,
 * indexed by an ability masked with Caveman.Ability.IndexMask; abilityLabels and abilityButtons
 * use the same index, and SetAbilityCount keeps all three in step, disabling a button at zero. The
 * selected ability is whichever ability button is highlighted, because ability buttons cannot be
 * pressed. World scrolling is published through ScrollDirection, which key handlers, the
 * scroll-button actions and the cursor update all write, so the last writer wins. Update must run
 * every frame to move the cursor, recompute its highlight and expire messages, while UpdateStatus
 * only redraws the status when one of its five inputs changes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Cavemen.Engine;

namespace Cavemen
{
	//------------------------------------------------------------------------
	// In game menu with ability buttons and speed controls.
	//------------------------------------------------------------------------
	public class CUserInterfaceMenu : CMenu
	{
		/// <summary>
		/// Source of every button, image, colour and layout position used here; the menu keeps the
		/// reference and reads its buttons on every state change, so the buttons are shared with
		/// the config rather than created here.
		/// </summary>
		private CUserInterfaceMenuConfig userInterfaceMenuConfig = null;

		// scroll the world with left and right buttons
		private int scrollDirection = 0;
		
		// ability counts
		private int[] abilityCount = null;
		/// <summary>
		/// Count labels, one per masked ability index, parallel to abilityCount and abilityButtons.
		/// </summary>
		private CLabelMenuItem[] abilityLabels = null;
		/// <summary>
		/// Buttons by masked ability index; slots with no mapped ability stay null, and their count
		/// stays 0, so loops that check the count first never touch them.
		/// </summary>
		private CButtonMenuItem[] abilityButtons = null;
		/// <summary>
		/// One shared label config for all twelve count labels.
		/// </summary>
		private CLabelMenuItemConfig userInterfaceMenuLabelConfig = null;

		// messages
		private CLabelMenuItemConfig userInterfaceMenuMessageLabelConfig = null;
		/// <summary>
		/// Single reused label for DisplayMessage; a new message replaces the text and position of
		/// the one on screen.
		/// </summary>
		private CLabelMenuItem messageLabel = null;
		/// <summary>
		/// Seconds, or whatever unit dt is in, until the message hides; 0 means no message is
		/// pending.
		/// </summary>
		private float messageTimeRemaining = 0.0f;
		/// <summary>
		/// Bit flags meant to be combined, one horizontal and one vertical, e.g. HMiddle|VBottom.
		/// DisplayMessage only tests HMiddle, HRight, VMiddle and VBottom, so HLeft and VTop, or
		/// leaving out a flag, both mean no offset from the camera's top-left.
		/// </summary>
		public enum Corner
		{
			HLeft = 1,
			HMiddle = 2,
			HRight = 4,
			VTop = 16,
			VMiddle = 32,
			VBottom = 64,
		}

		// pause/play buttons
		private bool pause = false;
		/// <summary>
		/// True while the pause button has been swapped for the play button; only OnPause and
		/// OnPlay change it.
		/// </summary>
		public bool Pause { get { return pause; } }

		// fast forward/normal buttons
		private bool fastForward = false;
		/// <summary>
		/// True while the fast-forward button has been swapped for the normal-speed button; only
		/// OnFastForward and OnNormalSpeed change it.
		/// </summary>
		public bool FastForward { get { return fastForward; } }

		// status display
		private CImageMenuItem statusBackboard = null;
		private CLabelMenuItem statusRemaining = null;
		private CLabelMenuItem statusSaved = null;
		private CLabelMenuItem statusIncapacitated = null;

		// 0 = neutral, 1 = success, -1 = failed; starts with no mode so the first update applies one
		private int statusMode = 1000;
		/// <summary>
		/// Inputs of the last UpdateStatus call. They start at zero, so a first call whose five
		/// values are all zero returns before anything is set.
		/// </summary>
		private int cacheLeftToSpawn = 0;
		private int cacheFreeInLevel = 0;
		private int cacheSaved = 0;
		private int cacheTotalToSave = 0;
		private int cacheTotalCavemen = 0;

		// cursor
		public bool CursorEnabled
		{
			// Cursor mode is the cursor image's visibility; Update and the input overrides branch
			// on it every call.
			get { return cursor.Visible; }
			// Switching mode either way resets state the other input path could have left behind:
			// a scroll button held down by the mouse, a nonzero scrollDirection from keys or the
			// cursor edge, and the highlighted cursor image. SetCursorHighlighted keeps the
			// cursor's centre fixed while it swaps the image, so a change in image size does not
			// move the point the cursor aims at.
			set
			{
				// force visible state
				cursor.Visible = value;

				// remove pressed state from scroll buttons
				if( userInterfaceMenuConfig.cScrollLeftButton.CurrentState==CButtonMenuItem.State.Pressed )
					userInterfaceMenuConfig.cScrollLeftButton.SetState( CButtonMenuItem.State.Default );
				// Pressed state is checked first so SetState only runs on a button that is
				// actually held.
				if( userInterfaceMenuConfig.cScrollRightButton.CurrentState==CButtonMenuItem.State.Pressed )
					userInterfaceMenuConfig.cScrollRightButton.SetState( CButtonMenuItem.State.Default );

				// disable scroll
				scrollDirection = 0;

				// unhighlight cursor
				SetCursorHighlighted( false );
			}
		}
		/// <summary>
		/// Position as the cursor's centre in menu coordinates; all callers, including UpdateCursor
		/// and CheckCursorHighlighted, work in centres, and only cursor.Position stores the
		/// top-left corner.
		/// </summary>
		public Point CursorPos
		{
			// Example: top-left (100,50) with a 16x16 image gives (108,58).
			get
			{
				// midpoint of cursor is used for pos
				return new Point( cursor.Position.X+cursor.Size.Width/2, cursor.Position.Y+cursor.Size.Height/2 );
			}
			// Clamps the requested centre to the visible world area, then stores it as a top-left
			// corner. Example: camera (0,0,640,400) and TopLeftMenuPos.Y 400; a request for
			// (700,450) becomes (639,399), so the cursor never reaches the button bar.
			set
			{
				Point cursorPos = value;
				// Camera rectangle in menu coordinates; its right and bottom edges are exclusive,
				// which is why each upper clamp subtracts 1.
				Rectangle cameraRect = CMenuSystem.Instance.MenuCamera;
				
				// do this adjust to cursorPos, because cameraRect.Bottom=TopLeftMenuPos.Y
				// (and camera rectangle has exclusive bottom and right edges)
				if( cursorPos.Y>=userInterfaceMenuConfig.TopLeftMenuPos.Y)
					cursorPos.Y = userInterfaceMenuConfig.TopLeftMenuPos.Y-1;

				// clip to camera bounds
				if( cursorPos.X<cameraRect.X )
					cursorPos.X = cameraRect.X;
				// Clamps run after the bar adjustment, so the camera's own bottom edge still wins
				// if it lies above the bar.
				if( cursorPos.Y<cameraRect.Y )
					cursorPos.Y = cameraRect.Y;
				// UpdateCursor's right-edge test uses this same X+Width-1 value to detect that the
				// cursor is pinned.
				if( cursorPos.X>=cameraRect.X+cameraRect.Width )
					cursorPos.X = cameraRect.X+cameraRect.Width-1;
				// Bottom clamp to the camera, kept in case the camera ends above the bar.
				if( cursorPos.Y>=cameraRect.Y+cameraRect.Height )
					cursorPos.Y = cameraRect.Y+cameraRect.Height-1;

				// position of cursor offset by midpoint
				int cursorHalfWidth = cursor.Size.Width/2;
				// Integer halves: with a 15-pixel image the offset is 7, matching the getter's
				// 15/2, so reading CursorPos back returns the stored value.
				int cursorHalfHeight = cursor.Size.Height/2;
				// Stores the top-left corner derived from the clamped centre.
				cursor.Position = new Point( cursorPos.X-cursorHalfWidth, cursorPos.Y-cursorHalfHeight );
			}
		}
		/// <summary>
		/// -1 scrolls left, 1 scrolls right, 0 stops. Keys, scroll-button actions and UpdateCursor
		/// all write it, and the CursorEnabled setter zeroes it.
		/// </summary>
		public int ScrollDirection { get { return scrollDirection; } }
		/// <summary>
		/// Cursor image item; it is created in Init, so CursorEnabled and CursorPos must not run
		/// before the constructor finishes.
		/// </summary>
		private CImageMenuItem cursor = null;
		/// <summary>
		/// Arrow-key direction in cursor mode: -1, 0 or 1 per axis, set on key down and zeroed on
		/// key up.
		/// </summary>
		private int cursorScrollDirectionH = 0;
		/// <summary>
		/// Vertical arrow direction; -1 moves the cursor up.
		/// </summary>
		private int cursorScrollDirectionV = 0;
		/// <summary>
		/// Sub-pixel movement not yet applied. UpdateCursor moves only whole pixels and keeps the
		/// fraction here, so slow speeds still move steadily.
		/// </summary>
		private float cursorPartialScrollH = 0.0f;
		/// <summary>
		/// Same accumulator for the vertical axis.
		/// </summary>
		private float cursorPartialScrollV = 0.0f;

		// higher values of cursorScrollSpeed make it feel "lighter"
		private float cursorScrollSpeed = 50.0f;

		// result of this event dicates whether or not the cursor should display as highlighted
		public delegate void VetoCursorHighlightHandler( ArrayList cavemen, ref bool highlight );
		/// <summary>
		/// Raised by CheckCursorHighlighted only when at least one caveman is under the cursor;
		/// highlight arrives as true and any handler may set it false. Each handler gets the same
		/// ref value, so a later handler can undo an earlier veto.
		/// </summary>
		public event VetoCursorHighlightHandler VetoCursorHighlight = null;

		// reused array to save allocation cost on highlight test
		private static ArrayList cavemenAtCursor = new ArrayList();

		// selected ability
		public Caveman.Ability SelectedAbility
		{
			// Derived from the highlighted button on each read, not stored.
			get { return GetSelectedAbility(); }
		}

		//------------------------------------------------------------------------
		// Constructor.
		//------------------------------------------------------------------------
		public CUserInterfaceMenu( CUserInterfaceMenuConfig userInterfaceMenuConfig ) : base ( userInterfaceMenuConfig )
		{
			// Kept before Init runs, because Init reads every button through this field.
			this.userInterfaceMenuConfig = userInterfaceMenuConfig;

			// Sized by reflection from the fields the Ability enum type reports, so all three
			// parallel arrays grow when abilities are added. Every masked ability value must stay
			// below this length or the indexing in Init and SetAbilityCount throws.
			abilityCount = new int[typeof(Caveman.Ability).GetFields().Length];
			abilityLabels = new CLabelMenuItem[abilityCount.Length];
			abilityButtons = new CButtonMenuItem[abilityCount.Length];

			// Init needs the arrays allocated above.
			Init();
		}

		//------------------------------------------------------------------------
		// Initialize menu items and respond to events.
		//------------------------------------------------------------------------
		private void Init()
		{
			// dont allow exclusive input, as it affects menu construction
			ExclusiveInput = false;
			
			// set the background
			Background = userInterfaceMenuConfig.cBackground;
			
			// get the transparent color of the background image
			if( Background!=null )
			{
				// The top-left pixel of the background is taken as its transparent colour, so the
				// artwork's corner colour is what gets cut out.
				Color transparentColor = userInterfaceMenuConfig.cBackground.GetPixel( 0, 0 );
				userInterfaceMenuConfig.cBackground.SetTransparentColor( transparentColor );
			}
			
			// info for layout
			CButtonMenuItem[] bars = new CButtonMenuItem[]
				{
					userInterfaceMenuConfig.cScrollLeftButton, userInterfaceMenuConfig.cPauseButton, userInterfaceMenuConfig.cFastForwardButton,
					userInterfaceMenuConfig.cMenuButton, userInterfaceMenuConfig.cScrollRightButton
				};
			// Screen order of the ability buttons: indices 0–5 form the second row and 6–11 the
			// third. It differs from the masked-index order used by abilityButtons (e.g. Digger
			// comes before Tunneler here), so label placement below has to reorder the labels to
			// match.
			CButtonMenuItem[] abilities = new CButtonMenuItem[]
				{
					userInterfaceMenuConfig.cAbilityButtonBlocker, userInterfaceMenuConfig.cAbilityButtonDigger, userInterfaceMenuConfig.cAbilityButtonTunneler,
					userInterfaceMenuConfig.cAbilityButtonBurrower, userInterfaceMenuConfig.cAbilityButtonClimber, userInterfaceMenuConfig.cAbilityButtonParachuter,
					userInterfaceMenuConfig.cAbilityButtonGlider, userInterfaceMenuConfig.cAbilityButtonLongJumper, userInterfaceMenuConfig.cAbilityButtonThrower,
					userInterfaceMenuConfig.cAbilityButtonSlingShotter, userInterfaceMenuConfig.cAbilityButtonPusher, userInterfaceMenuConfig.cAbilityButtonExploder
				};

			// map buttons to abilities
			abilityButtons[(int)Caveman.Ability.Blocker & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonBlocker;
			// Each slot is the ability value masked with IndexMask; GetAbilityCount,
			// SetAbilityCount and HighlightFirstAvailableAbility all rely on this mapping.
			abilityButtons[(int)Caveman.Ability.Tunneler & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonTunneler;
			abilityButtons[(int)Caveman.Ability.Digger & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonDigger;
			abilityButtons[(int)Caveman.Ability.Burrower & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonBurrower;
			abilityButtons[(int)Caveman.Ability.Parachuter & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonParachuter;
			abilityButtons[(int)Caveman.Ability.Glider & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonGlider;
			abilityButtons[(int)Caveman.Ability.Climber & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonClimber;
			abilityButtons[(int)Caveman.Ability.Thrower & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonThrower;
			abilityButtons[(int)Caveman.Ability.LongJumper & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonLongJumper;
			abilityButtons[(int)Caveman.Ability.SlingShotter & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonSlingShotter;
			abilityButtons[(int)Caveman.Ability.Pusher & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonPusher;
			abilityButtons[(int)Caveman.Ability.Exploder & (int)Caveman.Ability.IndexMask] = userInterfaceMenuConfig.cAbilityButtonExploder;

			// layout the buttons - first row
			Point buttonPos = userInterfaceMenuConfig.TopLeftMenuPos;
			// Lays the top row left to right from TopLeftMenuPos, each button advancing X by its
			// own width, so the widths from the config set the spacing.
			CButtonMenuItem barButton = null;
			for( int i=0; i<bars.Length; i++ )
			{
				// Every bar button is silenced here; the menu button gets press sounds back after
				// the loop.
				barButton = bars[i];
				barButton.ButtonSounds = CButtonMenuItem.SoundMode.None;
				barButton.Position = buttonPos;
				buttonPos.X+=barButton.Size.Width;
				AddMenuItem( barButton );
				// The play button sits on top of the pause button; it starts hidden and disabled
				// so only one of the pair can be highlighted or receive input, and OnPause and
				// OnPlay swap them.
				if( barButton==userInterfaceMenuConfig.cPauseButton )
				{
					userInterfaceMenuConfig.cPlayButton.ButtonSounds = CButtonMenuItem.SoundMode.None;
					userInterfaceMenuConfig.cPlayButton.Position = userInterfaceMenuConfig.cPauseButton.Position;
					AddMenuItem( userInterfaceMenuConfig.cPlayButton );

					// hide initially
					userInterfaceMenuConfig.cPlayButton.Visible = false;
					userInterfaceMenuConfig.cPlayButton.SetState( CButtonMenuItem.State.Disabled );
				}
				// Same overlay arrangement for normal speed over fast forward, swapped by
				// OnFastForward and OnNormalSpeed.
				if( barButton==userInterfaceMenuConfig.cFastForwardButton )
				{
					userInterfaceMenuConfig.cNormalSpeedButton.ButtonSounds = CButtonMenuItem.SoundMode.None;
					userInterfaceMenuConfig.cNormalSpeedButton.Position = userInterfaceMenuConfig.cFastForwardButton.Position;
					AddMenuItem( userInterfaceMenuConfig.cNormalSpeedButton );
					
					// hide initially
					userInterfaceMenuConfig.cNormalSpeedButton.Visible = false;
					userInterfaceMenuConfig.cNormalSpeedButton.SetState( CButtonMenuItem.State.Disabled );
				}
			}

			// ability buttons
			userInterfaceMenuConfig.cMenuButton.ButtonSounds = CButtonMenuItem.SoundMode.Pressed;
			// The second row starts at the left edge, one bar-button height down; the first bar
			// button's height stands in for the whole row.
			buttonPos = userInterfaceMenuConfig.TopLeftMenuPos;
			buttonPos.Y+=bars[0].Size.Height;
			// Fixed count: the first six entries of abilities fill this row.
			for( int i=0; i<6; i++ )
			{
				barButton = abilities[i];
				barButton.ButtonSounds = CButtonMenuItem.SoundMode.None;
				barButton.Position = buttonPos;
				buttonPos.X+=barButton.Size.Width;
				AddMenuItem( barButton );
			}

			// The third row sits below the second, using the first ability button's height for the
			// whole row.
			buttonPos = userInterfaceMenuConfig.TopLeftMenuPos;
			buttonPos.Y+=bars[0].Size.Height;
			buttonPos.Y+=abilities[0].Size.Height;
			// Entries 6–11 of abilities fill the third row.
			for( int i=6; i<12; i++ )
			{
				barButton = abilities[i];
				barButton.ButtonSounds = CButtonMenuItem.SoundMode.None;
				barButton.Position = buttonPos;
				buttonPos.X+=barButton.Size.Width;
				AddMenuItem( barButton );
			}

			// set highlighting style
			userInterfaceMenuConfig.cMenuButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys|CButtonMenuItem.HighlightInput.Mouse;
			// Pause, play and speed buttons highlight only from keys, so hovering the mouse over
			// them does not move the menu's highlight.
			userInterfaceMenuConfig.cPauseButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
			userInterfaceMenuConfig.cPlayButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
			userInterfaceMenuConfig.cFastForwardButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
			userInterfaceMenuConfig.cNormalSpeedButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys;
			// Scroll buttons never highlight and are pressed only by the mouse. With dual-event
			// press, OnScrollLeftAction and OnScrollRightAction read the button state on each
			// Action, starting the scroll while Pressed and stopping it otherwise.
			userInterfaceMenuConfig.cScrollLeftButton.HighlightMode = CButtonMenuItem.HighlightInput.None;
			userInterfaceMenuConfig.cScrollLeftButton.PressMode = CButtonMenuItem.PressInput.Mouse;
			userInterfaceMenuConfig.cScrollLeftButton.EnableDualEventPress = true;	// even outside the area of the button
			userInterfaceMenuConfig.cScrollRightButton.HighlightMode = CButtonMenuItem.HighlightInput.None;
			userInterfaceMenuConfig.cScrollRightButton.PressMode = CButtonMenuItem.PressInput.Mouse;
			userInterfaceMenuConfig.cScrollRightButton.EnableDualEventPress = true;

			// ability buttons
			for( int i=0; i<abilities.Length; i++ )
			{
				// Ability buttons cannot be pressed; selection works by highlighting, which
				// GetSelectedAbility reads.
				barButton = abilities[i];
				
				barButton.PressMode = CButtonMenuItem.PressInput.None;
				barButton.HighlightMode = CButtonMenuItem.HighlightInput.Keys|CButtonMenuItem.HighlightInput.Mouse;
			}

			// set ability counts
			userInterfaceMenuLabelConfig = new CLabelMenuItemConfig();
			// Yellow 8-point count labels; "0" is only the initial text, since SetAbilityCount
			// rewrites it.
			userInterfaceMenuLabelConfig.Color = new CColor( 255, 255, 0 );
			userInterfaceMenuLabelConfig.FontName = "Tahoma";
			userInterfaceMenuLabelConfig.FontEMSize = 8.0f;
			userInterfaceMenuLabelConfig.FontStyle = FontStyle.Regular;
			userInterfaceMenuLabelConfig.Text = "0";
			// Font resources are cached before any label is built from this config.
			userInterfaceMenuLabelConfig.CacheResources( CGame.Instance.ResourceManager );
			// Labels are stored by masked ability index, parallel to abilityButtons.
			abilityLabels[(int)Caveman.Ability.Blocker & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Tunneler & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Digger & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Burrower & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Parachuter & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Glider & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Climber & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Thrower & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.LongJumper & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.SlingShotter & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Pusher & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );
			abilityLabels[(int)Caveman.Ability.Exploder & (int)Caveman.Ability.IndexMask] = new CLabelMenuItem( userInterfaceMenuLabelConfig );

			// The labels reordered into the same screen order as abilities, so label i sits on
			// button i in the loop below.
			CLabelMenuItem[] abilityCountLabels = new CLabelMenuItem[]
			{
				abilityLabels[(int)Caveman.Ability.Blocker & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Digger & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Tunneler & (int)Caveman.Ability.IndexMask],
				abilityLabels[(int)Caveman.Ability.Burrower & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Climber & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Parachuter & (int)Caveman.Ability.IndexMask],
				abilityLabels[(int)Caveman.Ability.Glider & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.LongJumper & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Thrower & (int)Caveman.Ability.IndexMask],
				abilityLabels[(int)Caveman.Ability.SlingShotter & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Pusher & (int)Caveman.Ability.IndexMask], abilityLabels[(int)Caveman.Ability.Exploder & (int)Caveman.Ability.IndexMask]
			};

			// place in ability buttons
			for( int i=0; i<12; i++ )
			{
				// Pairs each label with the button at the same screen index.
				CLabelMenuItem countLabel = abilityCountLabels[i];
				CButtonMenuItem button = abilities[i];

				// add and move to front
				AddMenuItem( countLabel );
				// Moved in front so the count is drawn over its button. Position is set after
				// adding, bottom-right with a 2-pixel inset: a 40x32 button at (200,420) with a
				// 10x12 label puts the label at (228,438).
				MoveToFront( countLabel );

				// right-align in bottom-right of button
				countLabel.Position = new Point( button.Position.X+button.Size.Width-countLabel.Size.Width-2, button.Position.Y+button.Size.Height-countLabel.Size.Height-2 );
			}

			// messages
			userInterfaceMenuMessageLabelConfig = new CLabelMenuItemConfig();
			// Red 24-point message style; "0" is replaced by DisplayMessage before the label is
			// shown.
			userInterfaceMenuMessageLabelConfig.Color = new CColor( 255, 0, 0 );
			userInterfaceMenuMessageLabelConfig.FontName = "Tahoma";
			userInterfaceMenuMessageLabelConfig.FontEMSize = 24.0f;
			userInterfaceMenuMessageLabelConfig.FontStyle = FontStyle.Regular;
			userInterfaceMenuMessageLabelConfig.Text = "0";
			userInterfaceMenuMessageLabelConfig.CacheResources( CGame.Instance.ResourceManager );

			// Hidden until DisplayMessage; Update hides it again when its time runs out.
			messageLabel = new CLabelMenuItem( userInterfaceMenuMessageLabelConfig );
			messageLabel.Visible = false;
			AddMenuItem( messageLabel );

			// button events
			userInterfaceMenuConfig.cScrollLeftButton.Action += new CButtonMenuItem.ActionHandler( OnScrollLeftAction );
			// Action handlers for the scroll, menu, pause/play and speed buttons; the ability
			// buttons get none because they are never pressed.
			userInterfaceMenuConfig.cScrollRightButton.Action += new CButtonMenuItem.ActionHandler( OnScrollRightAction );
			userInterfaceMenuConfig.cMenuButton.Action += new CButtonMenuItem.ActionHandler( OnMenuAction );
			userInterfaceMenuConfig.cPauseButton.Action += new CButtonMenuItem.ActionHandler( OnPause );
			userInterfaceMenuConfig.cPlayButton.Action += new CButtonMenuItem.ActionHandler( OnPlay );
			userInterfaceMenuConfig.cFastForwardButton.Action += new CButtonMenuItem.ActionHandler( OnFastForward );
			userInterfaceMenuConfig.cNormalSpeedButton.Action += new CButtonMenuItem.ActionHandler( OnNormalSpeed );

			// cursor
			cursor = new CImageMenuItem( userInterfaceMenuConfig.cCursorDefaultImage );
			// Placed so its centre is at the menu origin; the cursor stays invisible until
			// CursorEnabled is set.
			cursor.Position = new Point( -cursor.Size.Width/2, -cursor.Size.Height/2 );
			cursor.Visible = false;
			AddMenuItem( cursor );
			// Added after the count labels and moved in front last, so it draws over every other
			// item.
			MoveToFront( cursor );

			// status
			statusBackboard = new CImageMenuItem( userInterfaceMenuConfig.cStatusNeutralBackboardImage );
			// The status items are marked with AddToWorldClip and are also drawn explicitly by
			// DrawGameOverlay.
			statusBackboard.Position = userInterfaceMenuConfig.StatusBackboardPos;
			statusBackboard.AddToWorldClip = true;

			statusRemaining = new CLabelMenuItem( userInterfaceMenuConfig.cStatusTextConfig );
			statusRemaining.Position = userInterfaceMenuConfig.StatusCavemenRemainPos;
			statusRemaining.AddToWorldClip = true;

			statusSaved = new CLabelMenuItem( userInterfaceMenuConfig.cStatusTextConfig );
			statusSaved.Position = userInterfaceMenuConfig.StatusCavemenSavedPos;
			statusSaved.AddToWorldClip = true;

			statusIncapacitated = new CLabelMenuItem( userInterfaceMenuConfig.cStatusTextConfig );
			statusIncapacitated.Position = userInterfaceMenuConfig.StatusCavemenDeadPos;
			statusIncapacitated.AddToWorldClip = true;

			// Added in this order, with the backboard last.
			AddMenuItem( statusIncapacitated );
			AddMenuItem( statusSaved );
			AddMenuItem( statusRemaining );
			AddMenuItem( statusBackboard );
		}

		//------------------------------------------------------------------------
		// Returns the count of an ability.
		//------------------------------------------------------------------------
		public int GetAbilityCount( Caveman.Ability ability )
		{
			// No range check: an ability whose masked value falls outside the array throws.
			return abilityCount[(int)ability&(int)Caveman.Ability.IndexMask];
		}

		//------------------------------------------------------------------------
		// Sets the count of an ability.
		//------------------------------------------------------------------------
		public void SetAbilityCount( Caveman.Ability ability, int available )
		{
			// Negative counts are clamped to 0, so DecAbilityCount on an empty ability keeps it at
			// 0 and disabled.
			if( available<0 ) available = 0;

			abilityCount[(int)ability&(int)Caveman.Ability.IndexMask] = available;

			CLabelMenuItem abilityLabel = abilityLabels[(int)ability&(int)Caveman.Ability.IndexMask];
			CButtonMenuItem abilityButton = abilityButtons[(int)ability&(int)Caveman.Ability.IndexMask];
			
			abilityLabel.Text = available.ToString();
			// The label is right-aligned again because its width changes with the number of digits
			// (e.g. going from 10 to 9). Its Y is fixed at 19 below the button's top, unlike
			// Init's bottom alignment.
			abilityLabel.Position = new Point( abilityButton.Position.X+abilityButton.Size.Width-abilityLabel.Size.Width-2, abilityButton.Position.Y+19 );
			
			// disable ability if out of stock
			if( available==0 )
			{
				// A highlighted button means a selected ability; it is deselected before it is
				// disabled so an ability with no stock cannot remain selected.
				if( abilityButton.CurrentState==CButtonMenuItem.State.Highlighted )
					HighlightNothing();
				abilityButton.SetState( CButtonMenuItem.State.Disabled );
			}
            else if( abilityButton.CurrentState==CButtonMenuItem.State.Disabled )
			{
				// Only a disabled button is reset, so a highlighted one with new stock keeps its
				// highlight.
				abilityButton.SetState( CButtonMenuItem.State.Default );
			}
		}

		//------------------------------------------------------------------------
		// Sets all the ability counts for a level configuration.
		//------------------------------------------------------------------------
		public void SetAbilityCount( CLevelConfig level )
		{
			// Sets every ability from the level's config, clamping, relabelling and enabling or
			// disabling each button as SetAbilityCount does.
			SetAbilityCount( Caveman.Ability.Blocker, level.AbilityCountBlocker );
			SetAbilityCount( Caveman.Ability.Tunneler, level.AbilityCountTunneler );
			SetAbilityCount( Caveman.Ability.Digger, level.AbilityCountDigger );
			SetAbilityCount( Caveman.Ability.Burrower, level.AbilityCountBurrower );
			SetAbilityCount( Caveman.Ability.Parachuter, level.AbilityCountParachuter );
			SetAbilityCount( Caveman.Ability.Glider, level.AbilityCountGlider );
			SetAbilityCount( Caveman.Ability.Climber, level.AbilityCountClimber );
			SetAbilityCount( Caveman.Ability.Thrower, level.AbilityCountThrower );
			SetAbilityCount( Caveman.Ability.LongJumper, level.AbilityCountLongJumper );
			SetAbilityCount( Caveman.Ability.SlingShotter, level.AbilityCountSlingShotter );
			SetAbilityCount( Caveman.Ability.Pusher, level.AbilityCountPusher );
			SetAbilityCount( Caveman.Ability.Exploder, level.AbilityCountExploder );
		}
		/// <summary>
		/// Gives every ability the same count through SetAbilityCount, so the same clamping and
		/// button enabling apply.
		/// </summary>
		public void SetAllAbilityCounts( int count )
		{
			SetAbilityCount( Caveman.Ability.Blocker, count );
			SetAbilityCount( Caveman.Ability.Tunneler, count );
			SetAbilityCount( Caveman.Ability.Digger, count );
			SetAbilityCount( Caveman.Ability.Burrower, count );
			SetAbilityCount( Caveman.Ability.Parachuter, count );
			SetAbilityCount( Caveman.Ability.Glider, count );
			SetAbilityCount( Caveman.Ability.Climber, count );
			SetAbilityCount( Caveman.Ability.Thrower, count );
			SetAbilityCount( Caveman.Ability.LongJumper, count );
			SetAbilityCount( Caveman.Ability.SlingShotter, count );
			SetAbilityCount( Caveman.Ability.Pusher, count );
			SetAbilityCount( Caveman.Ability.Exploder, count );
		}

		//------------------------------------------------------------------------
		// Decrements the count of an ability.
		//------------------------------------------------------------------------
		public void DecAbilityCount( Caveman.Ability ability )
		{
			// Example: 3 becomes 2; 1 becomes 0 and disables the button; 0 stays 0 because of the
			// clamp.
			SetAbilityCount( ability, GetAbilityCount( ability )-1 );
		}

		//------------------------------------------------------------------------
		// Highlight first available ability button.
		//------------------------------------------------------------------------
		public void HighlightFirstAvailableAbility()
		{
			// Searches in masked-index order, not screen order, so the first ability highlighted
			// is the one with the lowest index that has stock.
			bool found = false;
			for( int i=0; i<abilityButtons.Length; i++ )
			{
				if( abilityCount[i]>0 )
				{
					found = true;
					abilityButtons[i].SetState( CButtonMenuItem.State.Highlighted );
					break;
				}
			}

			// no ability available to highlight, so force menu highlight
			if( !found )
				userInterfaceMenuConfig.cMenuButton.SetState( CButtonMenuItem.State.Highlighted );
		}

		//------------------------------------------------------------------------
		// Highlights the menu.
		//------------------------------------------------------------------------
		public void HighlightMenu()
		{
			// Moves the highlight to the menu button.
			userInterfaceMenuConfig.cMenuButton.SetState( CButtonMenuItem.State.Highlighted );
		}

		//------------------------------------------------------------------------
		// Dehighlights any highlighted menu.
		//------------------------------------------------------------------------
		public void HighlightNothing()
		{
			// -1 means no item is highlighted, so SelectedAbility reads None afterwards.
			HighlightedIndex = -1;
		}

		//------------------------------------------------------------------------
		// Forces the user to unpause the game.
		//------------------------------------------------------------------------
		public void ForceUserUnpause()
		{
			// Goes through OnPlay so the play/pause button swap stays consistent with the flag;
			// does nothing if not paused.
			if( pause )
				OnPlay( userInterfaceMenuConfig.cPlayButton );
		}

		//------------------------------------------------------------------------
		// Display a timed message.
		//------------------------------------------------------------------------
		public void DisplayMessage( string message, Corner corner, float time )
		{
			// Text is set before positioning because the offsets below use the label's size for
			// the new text.
			messageLabel.Visible = true;
			messageLabel.Text = message;

			// left edges
			Rectangle cameraRectangle = CMenuSystem.Instance.MenuCamera;
			// Starts at the camera's top-left. Example: camera (0,0,640,400), TopLeftMenuPos.Y
			// 400, label 200x30 with HMiddle|VMiddle gives x=(640-200)/2=220 and
			// y=(400-0-30)/2=185.
			int x = cameraRectangle.X;
			int y = cameraRectangle.Y;

			// horizontal
			if( ((int)corner&(int)Corner.HMiddle)>0 )
				x+=(cameraRectangle.Width-messageLabel.Size.Width)/2;
			else if( ((int)corner&(int)Corner.HRight)>0 )
				x+=cameraRectangle.Width-messageLabel.Size.Width;
			
			// vertical
			if( ((int)corner&(int)Corner.VMiddle)>0 )
				y+=(userInterfaceMenuConfig.TopLeftMenuPos.Y-cameraRectangle.Y-messageLabel.Size.Height)/2;
			else if( ((int)corner&(int)Corner.VBottom)>0 )
				y+=userInterfaceMenuConfig.TopLeftMenuPos.Y-cameraRectangle.Y-messageLabel.Size.Height;

			messageLabel.Position = new Point( x, y );

			// Replaces any remaining time, so a new message restarts the countdown.
			messageTimeRemaining = time;
		}

		//------------------------------------------------------------------------
		// Enables/disables the scroll button.
		//------------------------------------------------------------------------
		public void EnableScrollButton( bool enabled, bool left )
		{
			// The left button by default; any other value of left selects the right one.
			CButtonMenuItem scrollButton = userInterfaceMenuConfig.cScrollLeftButton;
			if( !left )
				scrollButton = userInterfaceMenuConfig.cScrollRightButton;

			// State changes only from Disabled or to Disabled, so a held or highlighted scroll
			// button is left alone while it stays enabled.
			if( enabled )
			{
				if( scrollButton.CurrentState==CButtonMenuItem.State.Disabled )
					scrollButton.SetState( CButtonMenuItem.State.Default );
			}
			else
			{
				if( scrollButton.CurrentState!=CButtonMenuItem.State.Disabled )
					scrollButton.SetState( CButtonMenuItem.State.Disabled );
			}
		}

		//------------------------------------------------------------------------
		// Update the menu.
		//------------------------------------------------------------------------
		public override void Update( float dt )
		{
			// The base update runs first, then the cursor and message countdown.
			base.Update( dt );

			// cursor
			if( CursorEnabled )
				UpdateCursor( dt );

			// messages
			if( messageTimeRemaining>0.0f )
			{
				// When the countdown crosses zero the label is hidden and its area is handed to
				// the world clip.
				messageTimeRemaining-=dt;
				if( messageTimeRemaining<=0.0f )
				{
					// Reset to exactly zero so the outer test stops running on later frames.
					messageTimeRemaining = 0.0f;
					messageLabel.Visible = false;

					// turning off so clear from world clip
					if( CWorld.Instance!=null && CWorld.Instance.IsActive )
					{
						// get world rectangle
						Rectangle menuRect = new Rectangle(0,0, 1, 1);
						// The label's menu rectangle goes through menu-to-screen and then
						// screen-to-world conversion, so the world clips the area the message
						// covered.
						menuRect.X = messageLabel.Position.X;
						menuRect.Y = messageLabel.Position.Y;
						menuRect.Width = messageLabel.Size.Width;
						menuRect.Height = messageLabel.Size.Height;
						menuRect = CMenuSystem.Instance.MenuToScreen(menuRect);
						menuRect = CGame.Instance.RenderSystem.ScreenToWorld( menuRect );

						// clip it
						CWorld.Instance.WorldClipAddRectangle( menuRect );
					}
				}
			}
		}

		//------------------------------------------------------------------------
		// Update the cursor.
		//------------------------------------------------------------------------
		private void UpdateCursor( float dt )
		{
			// Works on the centre position; the setter below clamps the moved result.
			Point cursorPos = CursorPos;

			// update horizontal movement amount
			if( cursorScrollDirectionH<0 )
				cursorPartialScrollH-=cursorScrollSpeed*dt;
			else if( cursorScrollDirectionH>0 )
				cursorPartialScrollH+=cursorScrollSpeed*dt;

			int delta = 0;
			// A negative total rounds up and a positive one rounds down, so only whole pixels move
			// and the remaining fraction keeps its sign. Example: speed 50, dt 0.016 adds 0.8 per
			// frame: the first frame moves 0, the second moves 1 and keeps 0.6.
			if( cursorPartialScrollH<0 )		// ceil
				delta = (int)Math.Ceiling(cursorPartialScrollH);
			else								// floor
				delta = (int)Math.Floor(cursorPartialScrollH);
			// Removes the pixels applied, keeping only the fraction below one.
			cursorPartialScrollH-=(float)delta;
			// Horizontal step applied before the vertical one is worked out.
			cursorPos.X+=delta;

			// update vertical movement amount
			if( cursorScrollDirectionV<0 )
				cursorPartialScrollV-=cursorScrollSpeed*dt;
			else if( cursorScrollDirectionV>0 )
				cursorPartialScrollV+=cursorScrollSpeed*dt;

			// Vertical uses the same accumulator method; there is no vertical world scroll.
			delta = 0;
			if( cursorPartialScrollV<0 )		// ceil
				delta = (int)Math.Ceiling(cursorPartialScrollV);
			else								// floor
				delta = (int)Math.Floor(cursorPartialScrollV);
			// Removes the vertical pixels applied, keeping the fraction.
			cursorPartialScrollV-=(float)delta;
			// Both axes are applied before the clamping setter runs.
			cursorPos.Y+=delta;
			
			// move cursor - may veto changes if outside camera rect
			CursorPos = cursorPos;

			// outside veto and so change cursor pos
			Rectangle cameraRect = CMenuSystem.Instance.MenuCamera;
			// The world scrolls only while the cursor is pinned at the left or right clamp edge
			// and the arrow key still pushes that way; releasing the key or moving off the edge
			// stops it.
			if( CursorPos.X<=cameraRect.X && cursorScrollDirectionH<0 )
				scrollDirection = -1;
			else if( CursorPos.X>=cameraRect.X+cameraRect.Width-1 && cursorScrollDirectionH>0 )
				scrollDirection = 1;
			else
				scrollDirection = 0;

			// check for highlight (done here, instead of OnMouseMove, because the menu may move independtly of mouse)
			CheckCursorHighlighted();
		}
		
		//------------------------------------------------------------------------
		// Update the status of the menu.
		//------------------------------------------------------------------------
		public void UpdateStatus( int leftToSpawn, int freeInLevel, int saved, int totalToSave, int totalCavemen )
		{
			// Skips all work when the five inputs match the previous call.
			if( cacheLeftToSpawn==leftToSpawn && cacheFreeInLevel==freeInLevel && cacheSaved==saved && cacheTotalToSave==totalToSave && cacheTotalCavemen==totalCavemen )
				return;

			// Cached only after the comparison, so the next call compares against these values.
			cacheLeftToSpawn = leftToSpawn;
			cacheFreeInLevel = freeInLevel;
			cacheSaved = saved;
			cacheTotalToSave = totalToSave;
			cacheTotalCavemen = totalCavemen;

			// calc current result (neutral)
			int newMode = 0;
			// Success once enough are saved; failure once even the saved, free and unspawned
			// cavemen together fall short. Example: totalToSave 10, saved 4, free 3, leftToSpawn 2
			// gives 9 < 10, so failed.
			if( saved>=totalToSave )
				newMode = 1;	// success
			else if( (saved+freeInLevel+leftToSpawn)<totalToSave )
				newMode = -1;	// failed

			// did change
			if( newMode!=statusMode )
			{
				// Backboard and text colours change only when the mode changes; statusMode
				// starting at 1000 makes the first change apply.
				statusMode = newMode;
				if( statusMode==0 )
				{
					// Neutral artwork and colours for all three labels.
					statusBackboard.Image = userInterfaceMenuConfig.cStatusNeutralBackboardImage;
					statusRemaining.TextColor = userInterfaceMenuConfig.NeutralStatusTextColor;
					statusSaved.TextColor = userInterfaceMenuConfig.NeutralStatusTextColor;
					statusIncapacitated.TextColor = userInterfaceMenuConfig.NeutralStatusTextColor;
				}
				else if( statusMode==1 )
				{
					// Success artwork and colours.
					statusBackboard.Image = userInterfaceMenuConfig.cStatusSuccessBackboardImage;
					statusRemaining.TextColor = userInterfaceMenuConfig.SuccessStatusTextColor;
					statusSaved.TextColor = userInterfaceMenuConfig.SuccessStatusTextColor;
					statusIncapacitated.TextColor = userInterfaceMenuConfig.SuccessStatusTextColor;
				}
				else
				{
					// Failure artwork and colours.
					statusBackboard.Image = userInterfaceMenuConfig.cStatusFailureBackboardImage;
					statusRemaining.TextColor = userInterfaceMenuConfig.FailureStatusTextColor;
					statusSaved.TextColor = userInterfaceMenuConfig.FailureStatusTextColor;
					statusIncapacitated.TextColor = userInterfaceMenuConfig.FailureStatusTextColor;
				}
			}

			// update labels
			int incapacitated = totalCavemen-saved-leftToSpawn-freeInLevel;
			// Incapacitated is everyone not saved, not yet spawned and not free: 20 total, 4
			// saved, 2 unspawned, 3 free gives 11, shown over totalCavemen minus totalToSave. The
			// text prefixes are added only when the backboard has no image.
			string labelString = "";
			if( statusBackboard.Image==null )
				labelString = "Remaining: ";
			labelString += leftToSpawn.ToString();
			statusRemaining.Text = labelString;
			labelString = "";
			if( statusBackboard.Image==null )
				labelString = "Saved: ";
			labelString += saved.ToString()+"/"+totalToSave.ToString();
			statusSaved.Text = labelString;
			labelString = "";
			if( statusBackboard.Image==null )
				labelString = "Incapacitated: ";
			labelString += incapacitated.ToString()+"/"+(totalCavemen-totalToSave).ToString();
			statusIncapacitated.Text = labelString;
		}

		//------------------------------------------------------------------------
		// Override draw to draw status displays.
		//------------------------------------------------------------------------
		public override void DrawGameOverlay( Cavemen.Engine.CGraphics target, Rectangle source, Rectangle destination )
		{
			// Backboard first so the three labels draw on top of it.
			statusBackboard.Draw( target, source, destination );

			// Labels are drawn with the same source and destination rectangles as the backboard.
			statusRemaining.Draw( target, source, destination );
			statusSaved.Draw( target, source, destination );
			statusIncapacitated.Draw( target, source, destination );
		}
		
		//------------------------------------------------------------------------
		// When the In Game Menu is chosen, menu screen animation complete.
		//
		// On start playing - clear buttons.
		//------------------------------------------------------------------------
		internal override void Activated()
		{
			// default off
			if( pause )
				OnPlay( userInterfaceMenuConfig.cPlayButton );
			// Pause and fast forward are reset through their handlers so the paired buttons swap
			// back with the flags.
			if( fastForward )
				OnNormalSpeed( userInterfaceMenuConfig.cNormalSpeedButton );
			// The highlight is cleared before the base activation, so no ability is selected when
			// play starts.
			HighlightNothing();

			// do base
			base.Activated();
		}
		
		//------------------------------------------------------------------------
		// When the In Game Menu dormant, menu screen animation starts.
		//------------------------------------------------------------------------
		internal override void Deactivated()
		{
		}
		
		//------------------------------------------------------------------------
		// Override OnKeyDown to respond to scroll keys.
		//------------------------------------------------------------------------
		internal override void OnKeyDown( KeyEventArgs args, ref bool passOn )
		{
			// In cursor mode the arrows move the cursor and every other key is dropped; otherwise
			// Left and Right scroll the world and other keys go to the base menu.
			if( CursorEnabled )
			{
				if( args.KeyCode==Keys.Left )
					cursorScrollDirectionH = -1;
				else if( args.KeyCode==Keys.Right )
					cursorScrollDirectionH = 1;
				else if( args.KeyCode==Keys.Up )
					cursorScrollDirectionV = -1;
				else if( args.KeyCode==Keys.Down )
					cursorScrollDirectionV = 1;
			}
			else
			{
				if( args.KeyCode==Keys.Left )
					scrollDirection = -1;
				else if( args.KeyCode==Keys.Right )
					scrollDirection = 1;
				else
					base.OnKeyDown( args, ref passOn );
			}
			
			// With exclusive input set, no key event passes to later handlers.
			if( exclusiveInput ) passOn=false;
		}
		
		//------------------------------------------------------------------------
		// Override OnKeyUp to respond to scroll keys.
		//------------------------------------------------------------------------
		internal override void OnKeyUp( KeyEventArgs args, ref bool passOn )
		{
			// Releasing either horizontal key stops that axis even if the opposite key is still
			// held.
			if( CursorEnabled )
			{
				if( args.KeyCode==Keys.Left || args.KeyCode==Keys.Right )
					cursorScrollDirectionH = 0;
				else if( args.KeyCode==Keys.Up || args.KeyCode==Keys.Down )
					cursorScrollDirectionV = 0;
			}
			else
			{
				// Outside cursor mode, releasing Left or Right stops the world scroll; other keys
				// go to the base menu.
				if( args.KeyCode==Keys.Left || args.KeyCode==Keys.Right )
					scrollDirection = 0;
				else
					base.OnKeyUp( args, ref passOn );
			}
			
			// Same exclusive-input rule as OnKeyDown.
			if( exclusiveInput ) passOn=false;
		}

		// mouse input is ignored while the cursor is enabled
		internal override void OnMouseDown( MouseEventArgs args, ref bool passOn )
		{
			// The base menu gets mouse presses only outside cursor mode.
			if( !CursorEnabled )
				base.OnMouseDown( args, ref passOn );
			// Passing stops here when input is exclusive.
			if( exclusiveInput ) passOn=false;
		}
		internal override void OnMouseMove( MouseEventArgs args, ref bool passOn )
		{
			// Mouse movement is withheld from the base menu in cursor mode, so hover cannot change
			// the highlight.
			if( !CursorEnabled )
				base.OnMouseMove( args, ref passOn );
			// Passing stops here when input is exclusive.
			if( exclusiveInput ) passOn=false;
		}
		/// <summary>
		/// Mouse releases follow the same cursor-mode rule.
		/// </summary>
		internal override void OnMouseUp( MouseEventArgs args, ref bool passOn )
		{
			// The base menu sees the release only outside cursor mode.
			if( !CursorEnabled )
				base.OnMouseUp( args, ref passOn );
			// Passing stops here when input is exclusive.
			if( exclusiveInput ) passOn=false;
		}
		
		//------------------------------------------------------------------------
		// Respond to scroll, menu, pause and speed buttons.
		//------------------------------------------------------------------------
		private void OnScrollLeftAction( CButtonMenuItem menuItem )
		{
			// Runs on both press and release: the scroll continues while the button reads Pressed
			// and stops otherwise.
			if( userInterfaceMenuConfig.cScrollLeftButton.CurrentState==CButtonMenuItem.State.Pressed )
				scrollDirection = -1;
			else
				scrollDirection = 0;
		}
		/// <summary>
		/// Right counterpart of OnScrollLeftAction.
		/// </summary>
		private void OnScrollRightAction( CButtonMenuItem menuItem )
		{
			// Scrolls right while Pressed and stops on any other state.
			if( userInterfaceMenuConfig.cScrollRightButton.CurrentState==CButtonMenuItem.State.Pressed )
				scrollDirection = 1;
			else
				scrollDirection = 0;
		}
		/// <summary>
		/// Clears the highlight, so the selected ability is reset to None, before switching menus.
		/// </summary>
		private void OnMenuAction( CButtonMenuItem menuItem )
		{
			// de-select UI and go to open in game menu
			HighlightNothing();

			// switch to open inGame menu
			CMenuSystem.Instance.GlobalMenuRegistry.GameMenuInstance.SetAsCurrentMenu();
		}
		/// <summary>
		/// Shows and enables play in the pause button's place; the pause button is hidden and
		/// disabled so only one of the pair takes input.
		/// </summary>
		private void OnPause( CButtonMenuItem menuItem )
		{
			// swap play and pause
			pause = true;
			
			// Play becomes visible and enabled.
			userInterfaceMenuConfig.cPlayButton.Visible = true;
			userInterfaceMenuConfig.cPlayButton.SetState( CButtonMenuItem.State.Default );
			// The newly shown button is moved forward so it draws over the hidden one.
			MoveForward( userInterfaceMenuConfig.cPlayButton );

			// The pause button is hidden and disabled.
			userInterfaceMenuConfig.cPauseButton.Visible = false;
			userInterfaceMenuConfig.cPauseButton.SetState( CButtonMenuItem.State.Disabled );
		}
		/// <summary>
		/// Reverse of OnPause; Activated and ForceUserUnpause also call it directly.
		/// </summary>
		private void OnPlay( CButtonMenuItem menuItem )
		{
			// swap play and pause
			pause = false;

			// Pause becomes visible and enabled.
			userInterfaceMenuConfig.cPauseButton.Visible = true;
			userInterfaceMenuConfig.cPauseButton.SetState( CButtonMenuItem.State.Default );
			// The restored pause button is moved forward to draw on top.
			MoveForward( userInterfaceMenuConfig.cPauseButton );			

			// The play button is hidden and disabled.
			userInterfaceMenuConfig.cPlayButton.Visible = false;
			userInterfaceMenuConfig.cPlayButton.SetState( CButtonMenuItem.State.Disabled );
		}
		/// <summary>
		/// Same swap as OnPause for the speed pair.
		/// </summary>
		private void OnFastForward( CButtonMenuItem menuItem )
		{
			// swap ff and normal
			fastForward = true;
			
			// Normal speed becomes visible, enabled and moved forward.
			userInterfaceMenuConfig.cNormalSpeedButton.Visible = true;
			userInterfaceMenuConfig.cNormalSpeedButton.SetState( CButtonMenuItem.State.Default );
			// The normal-speed button is moved forward to draw on top.
			MoveForward( userInterfaceMenuConfig.cNormalSpeedButton );

			// The fast-forward button is hidden and disabled.
			userInterfaceMenuConfig.cFastForwardButton.Visible = false;
			userInterfaceMenuConfig.cFastForwardButton.SetState( CButtonMenuItem.State.Disabled );
		}
		/// <summary>
		/// Reverse of OnFastForward; Activated calls it directly.
		/// </summary>
		private void OnNormalSpeed( CButtonMenuItem menuItem )
		{
			// swap ff and normal
			fastForward = false;

			// Fast forward becomes visible, enabled and moved forward.
			userInterfaceMenuConfig.cFastForwardButton.Visible = true;
			userInterfaceMenuConfig.cFastForwardButton.SetState( CButtonMenuItem.State.Default );
			// The fast-forward button is moved forward to draw on top.
			MoveForward( userInterfaceMenuConfig.cFastForwardButton );

			// The normal-speed button is hidden and disabled.
			userInterfaceMenuConfig.cNormalSpeedButton.Visible = false;
			userInterfaceMenuConfig.cNormalSpeedButton.SetState( CButtonMenuItem.State.Disabled );
		}
		
		// highlight the cursor when its over a legal place to click to input an ability
		private void CheckCursorHighlighted()
		{
			// convert current pos to world coords
			Point worldPos = CursorPos;
			// The cursor centre goes from menu to screen to world coordinates so the world query
			// hits what the cursor covers.
			worldPos = CMenuSystem.Instance.MenuToScreen( worldPos );
			// Screen-to-world step; the result is the point passed to GetCavemen.
			worldPos = CGame.Instance.RenderSystem.ScreenToWorld( worldPos );

			// get any cavemen in world range
			CGame.Instance.World.GetCavemen( worldPos, cavemenAtCursor, true );

			// default if no vetoing required
			bool cursorHighlight = true;

			// The highlight needs at least one caveman under the cursor and no veto from any
			// handler.
			if( cavemenAtCursor!=null && cavemenAtCursor.Count>0 )
			{
				// cavemen there, might be vetoed
				if( VetoCursorHighlight!=null )
					VetoCursorHighlight( cavemenAtCursor, ref cursorHighlight );
			}
			else
			{
				// no cavemen there, so can't highlight
				cursorHighlight = false;
			}

			// clear the reused array
			cavemenAtCursor.Clear();

			// set highlight
			SetCursorHighlighted( cursorHighlight );
		}
		
		// render highlighted or non highlighted based on boolean
		private void SetCursorHighlighted( bool highlighted )
		{
			// capture cursor pos
			Point cursorPos = CursorPos;

			// set image
			if( highlighted )
				cursor.Image = userInterfaceMenuConfig.cCursorHighlightedImage;
			else
				cursor.Image = userInterfaceMenuConfig.cCursorDefaultImage;

			// reset cursor pos
			CursorPos = cursorPos;
		}

		// a button is selected
		// convert this to an ability for creating a caveman
		private Caveman.Ability GetSelectedAbility()
		{
			// Compares the highlighted button against each ability button, so any other highlight,
			// such as the menu button, or none at all gives None.
			CButtonMenuItem selectedButton = HighlightedButton;
			// Blocker button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonBlocker )
				return Caveman.Ability.Blocker;
			// Tunneler button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonTunneler )
				return Caveman.Ability.Tunneler;
			// Digger button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonDigger )
				return Caveman.Ability.Digger;
			// Burrower button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonBurrower )
				return Caveman.Ability.Burrower;
			// Parachuter button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonParachuter )
				return Caveman.Ability.Parachuter;
			// Glider button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonGlider )
				return Caveman.Ability.Glider;
			// Climber button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonClimber )
				return Caveman.Ability.Climber;
			// Thrower button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonThrower )
				return Caveman.Ability.Thrower;
			// Long-jumper button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonLongJumper )
				return Caveman.Ability.LongJumper;
			// Sling-shotter button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonSlingShotter )
				return Caveman.Ability.SlingShotter;
			// Pusher button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonPusher )
				return Caveman.Ability.Pusher;
			// Exploder button.
			if( selectedButton==userInterfaceMenuConfig.cAbilityButtonExploder )
				return Caveman.Ability.Exploder;
			// Returned when no ability button is highlighted.
			return Caveman.Ability.None;
		}
	}
}
