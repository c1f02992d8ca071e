/*
 * Runs the game's menus: a front menu and a user-interface menu drawn behind it, both layered on
 * one canvas. They are updated each tick, fed key and mouse input, and drawn through a menu camera
 * that is mapped onto the render viewport. The constructor stores a single static instance, which
 * other code reaches through Instance. Activate must run before Update does anything; it registers
 * the system as the render system's menu layer, hooks the world's Deactivated event and starts
 * menu music. Redraws are limited to a dirty area built by MenuClipAddRectangle, or made full by
 * MenuClipInfinite, and each Draw consumes and clears that state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Cavemen.Engine;

namespace Cavemen
{
	public class CMenuSystem : Cavemen.Engine.ISystem
		, Cavemen.Engine.IUpdate
		, IDisposable
		, Cavemen.Engine.ILayer2D
	{

		#region Accessor Functions

		#region CMenuSystem Functions

		/// <summary>
		/// Returns the most recently constructed system; it is null until the constructor has run
		/// once.
		/// </summary>
		public static CMenuSystem Instance
		{
			get { return instance; }
		}

		public bool IsActive
		{
			get { return isActive; }
		}

		public CMenu ActiveMenu
		{
			get { return activeMenu; }
			// Assigning goes through SetActiveMenu, so the previous menu is deactivated and its
			// layer removed.
			set { SetActiveMenu(value); }
		}

		public CMenu ActiveUserInterfaceMenu
		{
			get { return activeUserInterfaceMenu; }
			set { SetActiveUserInterfaceMenu(value); }
		}

		/// <summary>
		/// Forces a full menu redraw, plus a full world redraw if the world is running. It then
		/// calls Deactivated on the old menu and removes its layer, and adds the new menu in front
		/// before calling Activated. Passing null just clears the slot.
		/// </summary>
		public void SetActiveMenu(CMenu menu)
		{
			MenuClipInfinite();
			if (CGame.Instance.World.IsActive)
			{
				CGame.Instance.World.WorldClipInfinite();
			}

			if (activeMenu != null)
			{
				this.activeMenu.Deactivated();
				this.menuSystemCanvas.RemoveLayer(activeMenu);
			}

			this.activeMenu = menu;

			if (this.activeMenu != null)
			{
				this.menuSystemCanvas.AddLayer(activeMenu);
				this.menuSystemCanvas.BringToFront(activeMenu);

				// While this flag is set PlaySound returns early, so any sound a menu requests
				// from inside Activated is not played.
				this.callingActivated = true;
				this.activeMenu.Activated();
				this.callingActivated = false;
			}
		}

		/// <summary>
		/// Same steps as SetActiveMenu, except that the new menu is activated before it is added
		/// and is sent to the back, so the front menu draws over it.
		/// </summary>
		public void SetActiveUserInterfaceMenu(CMenu menu)
		{
			MenuClipInfinite();
			if (CGame.Instance.World.IsActive)
			{
				CGame.Instance.World.WorldClipInfinite();
			}

			if (activeUserInterfaceMenu != null)
			{
				this.activeUserInterfaceMenu.Deactivated();
				this.menuSystemCanvas.RemoveLayer(activeUserInterfaceMenu);
			}

			this.activeUserInterfaceMenu = menu;

			if (this.activeUserInterfaceMenu != null)
			{
				this.callingActivated = true;
				this.activeUserInterfaceMenu.Activated();
				this.callingActivated = false;

				this.menuSystemCanvas.AddLayer(activeUserInterfaceMenu);
				this.menuSystemCanvas.SendToBack(activeUserInterfaceMenu);
			}
		}

		public bool StartLevel(CLevelDetails levelDetails)
		{
			// Start a new level, returns true if the level starts loading (the menu system wasn't busy)
			CWorld world = CGame.Instance.World;
			if (world.IsActive == true)
			{
				return false;
			}

			// Drops every menu not needed during play; the game, user-interface and loading menus
			// stay cached. The resource manager is only reset if at least one of these was loaded.
			CavemenMenuRegistry allMenus = this.globalMenuRegistry;
			allMenus.UnloadMenus(
				CavemenMenuRegistry.MenuType.CreditsMenu,
				CavemenMenuRegistry.MenuType.GenericListMenu,
				CavemenMenuRegistry.MenuType.LevelIntroductionMenu,
				CavemenMenuRegistry.MenuType.LevelSummaryMenu,
				CavemenMenuRegistry.MenuType.MainMenu,
				CavemenMenuRegistry.MenuType.OptionsMenu,
				CavemenMenuRegistry.MenuType.SlideshowMenu
				);
			// Forces a collection so the memory of the menus just released is reclaimed before the
			// level loads.
			GC.Collect();

			// Setup the world
			world.LevelFilename = levelDetails.LevelFilename;
			world.LevelDetails.CopyFrom(levelDetails);

			// The loading menu is shown, and its indicator is handed to the world, only for the
			// length of world.Activate(). Afterwards the indicator is detached and the front menu
			// slot is cleared.
			SetActiveMenu(this.globalMenuRegistry.LoadingMenuInstance);
			world.LoadingIndicator = this.globalMenuRegistry.LoadingMenuInstance.LoadingIndicator;
			world.Activate();
			world.LoadingIndicator = null;
			SetActiveMenu(null);

			return true;
		}

		/// <summary>
		/// Returns false when no level is running; otherwise deactivates the world and returns
		/// true.
		/// </summary>
		public bool StopLevel()
		{
			CWorld world		= CGame.Instance.World;
			if (world.IsActive == false)
			{
				return false;
			}

			world.Deactivate();
			return true;
		}

		public void Terminate()
		{
			CGame.Instance.Terminate();
		}

		#endregion

		#region ILayer Functions

		/// <summary>
		/// Always reports visible; assignments are ignored.
		/// </summary>
		public bool Visible
		{
			get { return true; }
			set { }
		}

		/// <summary>
		/// Input goes to the front menu first; the user-interface menu sees it only if the front
		/// menu left passOn true. All the key and mouse handlers below follow the same rule.
		/// </summary>
		internal virtual void OnKeyDown(KeyEventArgs args, ref bool passOn)
		{
			if (activeMenu != null)
			{
				this.activeMenu.OnKeyDown(args, ref passOn);
			}

			if (activeUserInterfaceMenu != null)
			{
				if (passOn)
				{
					this.activeUserInterfaceMenu.OnKeyDown(args, ref passOn);
				}
			}
		}

		internal virtual void OnKeyUp(KeyEventArgs args, ref bool passOn)
		{
			if (activeMenu != null)
			{
				this.activeMenu.OnKeyUp(args, ref passOn);
			}

			if (activeUserInterfaceMenu != null)
			{
				if (passOn)
				{
					this.activeUserInterfaceMenu.OnKeyUp(args, ref passOn);
				}
			}
		}

		/// <summary>
		/// Mouse handlers pass on a copy whose position has been converted from screen to menu
		/// coordinates by TranslatePosition.
		/// </summary>
		internal virtual void OnMouseDown(MouseEventArgs args, ref bool passOn)
		{
			MouseEventArgs		translatedArgs	= null;

			TranslatePosition(args, out translatedArgs);

			if (activeMenu != null)
			{
				this.activeMenu.OnMouseDown(translatedArgs, ref passOn);
			}

			if (activeUserInterfaceMenu != null)
			{
				if (passOn)
				{
					this.activeUserInterfaceMenu.OnMouseDown(translatedArgs, ref passOn);
				}
			}
		}

		internal virtual void OnMouseMove(MouseEventArgs args, ref bool passOn)
		{
			MouseEventArgs		translatedArgs	= null;

			TranslatePosition(args, out translatedArgs);

			if (activeMenu != null)
			{
				this.activeMenu.OnMouseMove(translatedArgs, ref passOn);
			}

			if (activeUserInterfaceMenu != null)
			{
				if (passOn)
				{
					this.activeUserInterfaceMenu.OnMouseMove(translatedArgs, ref passOn);
				}
			}
		}

		internal virtual void OnMouseUp(MouseEventArgs args, ref bool passOn)
		{
			MouseEventArgs		translatedArgs	= null;

			TranslatePosition(args, out translatedArgs);

			if (activeMenu != null)
			{
				this.activeMenu.OnMouseUp(translatedArgs, ref passOn);
			}

			if (activeUserInterfaceMenu != null)
			{
				if (passOn)
				{
					this.activeUserInterfaceMenu.OnMouseUp(translatedArgs, ref passOn);
				}
			}
		}

		#endregion

		#endregion

		#region Construction

		/// <summary>
		/// Menus are drawn through a 240x320 camera, the same size as the world camera.
		/// </summary>
		public CMenuSystem()
		{
			// Each construction replaces the static instance. Starting with an infinite clip makes
			// the first Draw paint the whole menu camera.
			instance = this;
			this.globalMenuRegistry = new CavemenMenuRegistry();
			this.menuSystemCanvas = new Cavemen.Engine.Canvas();
			this.menuClipRegion = new Cavemen.Engine.CRegion();
			this.menuCamera = new Rectangle(0, 0, 240, 320);
			MenuClipInfinite();
		}

		#endregion

		#region ISystem Functions

		/// <summary>
		/// Does nothing if already active. The sound and music wrappers are created on the first
		/// activation only and are reused after that.
		/// </summary>
		public void Activate()
		{
			if (this.isActive == true)
			{
				return;
			}

			// REGISTER MENU AS A LAYER
			CGame.Instance.RenderSystem.MenuLayer = this;

			// REGISTER FOR EVENTS ON DEPENDENT SYSTEMS
			CGame.Instance.World.Deactivated += new CWorld.ActivationHandler(OnWorldDeactivated);

			// FINALLY GET HANDLE ON MENU SOUNDS
			if (this.menuSounds == null)
			{
				this.menuSounds = new PredefinedMenuSounds(CGame.Instance.SoundSystem);
			}
			if (this.menuMusic == null)
			{
				this.menuMusic = new PredefinedMenuMusic(CGame.Instance.SoundSystem);
			}
			CGame.Instance.SoundSystem.MenuSounds  = this.menuSounds;
			CGame.Instance.SoundSystem.MusicSounds = this.menuMusic;
			PlayMenuMusic();

			// Deactivate disposes this image, so every activation loads it again.
			LoadHourGlassImage();

			this.isActive = true;
		}

		/// <summary>
		/// Ticks the front menu, then the user-interface menu; does nothing while inactive.
		/// </summary>
		public void Update(float dt)
		{
			if (this.isActive == false)
			{
				return;
			}

			if (this.activeMenu != null)
			{
				this.activeMenu.Update(dt);
			}

			if (this.activeUserInterfaceMenu != null)
			{
				this.activeUserInterfaceMenu.Update(dt);
			}
		}

		/// <summary>
		/// Undoes Activate's layer and event registration and frees the hour glass image. The sound
		/// and music wrappers are kept for the next Activate.
		/// </summary>
		public void Deactivate()
		{
			if (this.isActive == false)
			{
				return;
			}

			// UNREGISTER MENU AS A LAYER
			CGame.Instance.RenderSystem.MenuLayer = null;

			// UNREGISTER FOR EVENTS ON DEPENDENT SYSTEMS
			CGame.Instance.World.Deactivated -= new CWorld.ActivationHandler(OnWorldDeactivated);

			// Free pre-cached images
			if (hourGlassImage != null)
			{
				hourGlassImage.Dispose();
				hourGlassImage = null;
			}

			this.isActive = false;
		}

		#endregion

		#region IDisposable Functions

		/// <summary>
		/// Only deactivates; cached menus and sound wrappers are not released here.
		/// </summary>
		public void Dispose()
		{
			Deactivate();
		}

		#endregion

		#region Events - Event Handlers

		#region Event Handlers

		/// <summary>
		/// Shows the level summary only when no front menu is set, so a menu that is already
		/// showing takes precedence.
		/// </summary>
		private void OnWorldDeactivated(CWorld world)
		{
			// If we don't already have a menu around turn up the level summary!
			if (this.activeMenu == null)
			{
				SetActiveMenu(this.globalMenuRegistry.LevelSummaryMenuInstance);
			}
		}

		#endregion

		#endregion

		#region Functions

		#region CMenuSystem New Functions

		public CavemenMenuRegistry GlobalMenuRegistry
		{
			get { return this.globalMenuRegistry; }
		}

		/// <summary>
		/// Which screen ActivateLastLevelSelectMenu returns to.
		/// </summary>
		public enum LevelSelectMenu
		{
			MainMenu,
			SelectLevel,
			CustomLevel,
		};

		public LevelSelectMenu LastLevelSelectMenu
		{
			get { return this.lastLevelSelectMenu; }
			set { this.lastLevelSelectMenu = value; }
		}

		public Rectangle MenuCamera
		{
			get { return this.menuCamera; }
			set { this.menuCamera = value; }
		}

		public Engine.CRegion MenuClipRegion
		{
			get { return this.menuClipRegion; }
		}

		#endregion

		#region ILayer Functions

		/// <summary>
		/// The clip region is held in screen coordinates and the union box in menu coordinates.
		/// With a finite clip only the union box is drawn, mapped to the screen by MenuToScreen;
		/// with an infinite clip the whole camera is drawn into destination.
		/// </summary>
		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			// Set the clip region of interest for menu drawing into the world.
			if (this.isClipInfinite == false)
			{
				target.Clip	= this.menuClipRegion;
			}
			else
			{
				target.ResetClip();
			}

			// If the area of redraw is empty then set the clip region to empty to ensure nothing is drawn.
			if (this.isClipEmpty == false)
			{
				if (this.isClipInfinite == false)
				{
					// Example: TL (10,10) and BR (240,320) give the rectangle (10,10,230,310).
					Rectangle redrawMenu	= new Rectangle(
						unionClipRectsTL.X,
						unionClipRectsTL.Y,
						unionClipRectsBR.X - unionClipRectsTL.X,
						unionClipRectsBR.Y - unionClipRectsTL.Y);
					Rectangle destRect		= MenuToScreen(redrawMenu);

					menuSystemCanvas.Draw(target, redrawMenu, destRect);
				}
				else
				{
					menuSystemCanvas.Draw(target, this.menuCamera, destination);
				}
			}
			
			// Resets to empty, so the next frame draws nothing unless MenuClipAddRectangle or
			// MenuClipInfinite is called before it.
			this.menuClipRegion.MakeEmpty();

			this.isClipInfinite	= false;
			this.isClipEmpty	= true;
		}

		// Actually draw the game overlay.
		public void DrawGameOverlay(CGraphics target, Rectangle source, Rectangle destination)
		{
			// No game overlay if there are no menus!
			if (activeMenu == null && activeUserInterfaceMenu == null)
			{
				return;
			}

			// Translate the world overlay clip area to translate it into a clip area for the menu system.
			source		= CGame.Instance.RenderSystem.WorldToScreen(source);
			source		= ScreenToMenu(source);

			if (this.activeMenu != null)
			{
				this.activeMenu.DrawGameOverlay(target, source, destination);
			}

			if (this.activeUserInterfaceMenu != null)
			{
				this.activeUserInterfaceMenu.DrawGameOverlay(target, source, destination);
			}
		}

		#endregion

		#region MenuSystem Functions

		/// <summary>
		/// Skipped while Activated is running. A sound plays only if the sound system has menu
		/// sounds assigned, and the enum value is used as the sound index.
		/// </summary>
		public void PlaySound(PredefinedMenuSounds.Sounds sound)
		{
			if (this.callingActivated == true)
			{
				return;
			}

			// Play buttom press sound.
			CSoundSystem	soundSystem	= CGame.Instance.SoundSystem;
			if (soundSystem.MenuSounds != null)
			{
				soundSystem.MenuSounds.Play((int)sound);
			}
		}

		/// <summary>
		/// Reassigns the sound system's music set to the menu music, then plays its track 0.
		/// </summary>
		public void PlayMenuMusic()
		{
			CGame.Instance.SoundSystem.MusicSounds = this.menuMusic;
			this.menuMusic.Play(0);
		}

		private static CMenuSystem instance = null;

		#endregion

		#region PreCached Hour Glass - Loading Indicator

		/// <summary>
		/// Draws only once the render system exists, the image has been loaded by Activate and
		/// start-up has finished; otherwise it does nothing. The registry calls this before every
		/// menu load.
		/// </summary>
		public void DrawHourGlass()
		{
			// As we may be at start-up be careful!!!
			if (CGame.Instance.RenderSystem != null
				&& this.hourGlassImage != null
				&& CGame.Instance.StartingUp == false)
			{
				CGame.Instance.RenderSystem.DrawCentredImage(this.hourGlassImage);
			}
		}

		#endregion

		#region Activation Of Pending Level Select Menu

		/// <summary>
		/// Restarts the menu music, then returns to the screen recorded in LastLevelSelectMenu; a
		/// value matching no case only plays the music.
		/// </summary>
		public void ActivateLastLevelSelectMenu()
		{
			PlayMenuMusic();

			switch (this.lastLevelSelectMenu)
			{
				default:
				{
					break;
				}
				case LevelSelectMenu.MainMenu:
				{
					this.globalMenuRegistry.MainMenuInstance.SetAsCurrentMenu();
					break;
				}
				case LevelSelectMenu.CustomLevel:
				{
					this.globalMenuRegistry.MainMenuInstance.SetCustomLevelAsActiveMenu();
					break;
				}
				case LevelSelectMenu.SelectLevel:
				{
					this.globalMenuRegistry.MainMenuInstance.SetSelectLevelLevelAsActiveMenu();
					break;
				}
			}
		}

		#endregion

		#region Coordinate Transforms

		/// <summary>
		/// Scales the offset inside the viewport to the camera size and truncates. Example:
		/// viewport at (0,0) sized 480x640 and camera (0,0,240,320): screen (100,200) gives
		/// (50,100).
		/// </summary>
		public Point ScreenToMenu(System.Drawing.Point screenPoint)
		{
			int x							= screenPoint.X;
			int y							= screenPoint.Y;
			Viewport viewport				= CGame.Instance.RenderSystem.Viewport;

			// The world screen location to convert	- Coordinate to localize with respect to the viewport.  
			// The world screen sub portion			- x and y indices to start from, coordinates to move the direct sub screen by.  
			//						Need to work out where the corner of the viewport is relative to the sub window.
			// The world screen size					- sub screen width and height, indices and values to move the image relative to.
			// The world screen sub portion drawn	- how much of the view stretches to cover the whole port, we want the reverse, so invert the ratio! (notice viewport height is as zoom level goes up).
			// The result = (sourcePoint - subWindowPoint) * (reciprocalSubWindowSize) * (subWindowSpotDrawn)

			x								= (int)(((float)(x - viewport.Position.X)) / ((float)viewport.Size.Width) * this.menuCamera.Width) + this.menuCamera.X;
			y								= (int)(((float)(y - viewport.Position.Y)) / ((float)viewport.Size.Height) * this.menuCamera.Height) + this.menuCamera.Y;

			return new Point(x, y);
		}

		/// <summary>
		/// Scales each edge and size, then rounds to nearest. With the same numbers,
		/// (100,200,48,64) gives (50,100,24,32).
		/// </summary>
		public Rectangle ScreenToMenu(Rectangle rect)
		{
			Viewport viewport				= CGame.Instance.RenderSystem.Viewport;

			float	left					= (float)(rect.Left - viewport.Position.X) / (float)viewport.Size.Width;
			float	top						= (float)(rect.Top - viewport.Position.Y) / (float)viewport.Size.Height;
			float	width					= (float)rect.Width / (float)viewport.Size.Width;
			float	height					= (float)rect.Height / (float)viewport.Size.Height;


			left							= this.menuCamera.X + (left * this.menuCamera.Width);
			top								= this.menuCamera.Y + (top * this.menuCamera.Height);
			width							*= this.menuCamera.Width;
			height							*= this.menuCamera.Height;

			return new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(width), (int)Math.Round(height));
		}

		/// <summary>
		/// Inverse of ScreenToMenu, with rounding: with the same numbers, menu (50,100) gives
		/// screen (100,200).
		/// </summary>
		public Point MenuToScreen(System.Drawing.Point menuPoint)
		{
			int x							= menuPoint.X;
			int y							= menuPoint.Y;
			Viewport viewport				= CGame.Instance.RenderSystem.Viewport;

			// The result = (menuPoint - cameraPoint) / (cameraSize) * (viewportSize) + viewportPoint

			x								= (int)Math.Round((float)(x - menuCamera.X) / (float)menuCamera.Width * viewport.Size.Width) + viewport.Position.X;
			y								= (int)Math.Round((float)(y - menuCamera.Y) / (float)menuCamera.Height * viewport.Size.Height) + viewport.Position.Y;

			return new Point(x, y);
		}

		/// <summary>
		/// Floor on the left and top edges and ceiling on the right and bottom ones, so the screen
		/// rectangle fully covers the menu rectangle and no dirty pixel is missed.
		/// </summary>
		public Rectangle MenuToScreen(Rectangle rect)
		{
			Viewport viewport				= CGame.Instance.RenderSystem.Viewport;

			// Example: viewport 360x480 at the origin and camera 240x320. Menu rect (1,1,1,1)
			// spans 1.5 to 3.0 on each axis and becomes screen (1,1)-(3,3).
			float	left					= ((float)(rect.Left - menuCamera.X)) / (float)menuCamera.Width;
			float	top						= ((float)(rect.Top - menuCamera.Y)) / (float)menuCamera.Height;
			float	width					= (float)rect.Width / (float)menuCamera.Width;
			float	height					= (float)rect.Height / (float)menuCamera.Height;

			left							= viewport.Position.X + (left * viewport.Size.Width);
			top								= viewport.Position.Y + (top * viewport.Size.Height);
			width							*= viewport.Size.Width;
			height							*= viewport.Size.Height;

			return Rectangle.FromLTRB((int)Math.Floor(left), (int)Math.Floor(top), (int)Math.Ceiling(left + width), (int)Math.Ceiling(top + height));
		}

		/// <summary>
		/// The screen rectangle is cut to the viewport; it is empty when it lies wholly outside.
		/// </summary>
		public Rectangle MenuToScreenClamp(Rectangle rect)
		{
			Viewport viewport				= CGame.Instance.RenderSystem.Viewport;
			Rectangle  screenRect		= MenuToScreen(rect);
			screenRect.Intersect(viewport.Rectangle);

			return screenRect;
		}




		// 
		// Funcs to move camera position for menu system, check which layers are using dirty state.
		//

		internal void UpdateAllClippingRegions()
		{
			// Front menu first, then the user-interface menu; each recomputes its own clipping
			// region.
			if (this.activeMenu != null)
			{
				this.activeMenu.UpdateClippingRegion();
			}
			if (this.activeUserInterfaceMenu != null)
			{
				this.activeUserInterfaceMenu.UpdateClippingRegion();
			}
		}

		/// <summary>
		/// Ignored while the clip is infinite, because everything is redrawn then. Rectangles that
		/// miss the camera or only touch its edge are also ignored, since the right and bottom
		/// edges are exclusive.
		/// </summary>
		public void MenuClipAddRectangle(Rectangle rect)
		{
			if (this.isClipInfinite == true)
			{
				return;
			}

			// If rect intersects the menu camera at all the clip it.
			if (false == (rect.X >= menuCamera.Right || rect.Right <= menuCamera.X || rect.Bottom <= menuCamera.Top || rect.Y >= menuCamera.Bottom))
			{
				// The first rectangle after a Draw sets the box, and later ones grow it. Example:
				// with camera (0,0,240,320), adding (10,10,20,20) then (200,300,60,40) gives TL
				// (10,10) and BR (260,340), which is clamped to (240,320) below.
				if (this.isClipEmpty == true)
				{
					this.unionClipRectsTL.X	= rect.X;
					this.unionClipRectsTL.Y	= rect.Y;
					this.unionClipRectsBR.X	= rect.Right;
					this.unionClipRectsBR.Y	= rect.Bottom;
				}
				else
				{
					if (rect.X < unionClipRectsTL.X)
					{
						this.unionClipRectsTL.X	= rect.X;
					}

					if (rect.Y < unionClipRectsTL.Y)
					{
						this.unionClipRectsTL.Y = rect.Y;
					}

					if (rect.Right > unionClipRectsBR.X)
					{
						this.unionClipRectsBR.X = rect.Right;
					}

					if (rect.Bottom > unionClipRectsBR.Y)
					{
						this.unionClipRectsBR.Y = rect.Bottom;
					}
				}

				// Clamps the box to the camera, so Draw never asks for area outside it.
				if (this.unionClipRectsTL.X < this.menuCamera.X)
				{
					this.unionClipRectsTL.X	= this.menuCamera.X;
				}
				if (this.unionClipRectsTL.Y < this.menuCamera.Y)
				{
					this.unionClipRectsTL.Y	= this.menuCamera.Y;
				}
				if (this.unionClipRectsBR.X > this.menuCamera.Right)
				{
					this.unionClipRectsBR.X	= this.menuCamera.Right;
				}
				if (this.unionClipRectsBR.Y > this.menuCamera.Bottom)
				{
					this.unionClipRectsBR.Y	= this.menuCamera.Bottom;
				}

				this.isClipEmpty = false;

				// The region takes the screen form of this rectangle itself, not of the union box,
				// so the target clip can be tighter than the area redrawn.
				Rectangle  screenRect		= MenuToScreenClamp(rect);
				if (screenRect.IsEmpty == false)
				{
					this.menuClipRegion.Union(screenRect);
				}
			}
		}

		/// <summary>
		/// Marks a full redraw with a non-empty, infinite region; MenuClipAddRectangle then ignores
		/// additions until the next Draw resets the state.
		/// </summary>
		public void MenuClipInfinite()
		{
			this.isClipInfinite		= true;
			this.isClipEmpty		= false;
			this.menuClipRegion.MakeInfinite();
		}

		#endregion

		#region Translate Mouse Args

		/// <summary>
		/// The new args keep the button and the converted position; click count and wheel delta are
		/// zero.
		/// </summary>
		private void TranslatePosition(MouseEventArgs original, out MouseEventArgs modified)
		{
			Point  menuPos		= new Point(original.X, original.Y);
			menuPos				= ScreenToMenu(menuPos);
			modified = new MouseEventArgs(original.Button, 0, menuPos.X, menuPos.Y, 0);
		}

		#endregion

		// Method to pre-cache the Hour Glass image.
		private void LoadHourGlassImage()
		{
			if (hourGlassImage != null)
			{
				return;
			}

			CResourceManager  resourceLoader = CGame.Instance.ResourceManager;
			string  dataArchiveFile = resourceLoader.DataArchiveFile;
			string  dataDirectory = resourceLoader.DataDirectory;

			// Points the resource manager at the core menu archive with no data directory, and
			// restores both settings afterwards.
			resourceLoader.DataArchiveFile	= Kernel.GetFullPath("Core\\Menu.pak");
			resourceLoader.DataDirectory = null;

			this.hourGlassImage = CGame.Instance.ResourceManager.GetBitmapUnmanaged(HOUR_GLASS_IMAGE_FILENAME);
			// The top-left pixel's colour becomes the transparent colour.
			this.hourGlassImage.SetTransparentColor(hourGlassImage.GetPixel(0,0));

			resourceLoader.DataArchiveFile = dataArchiveFile;
			resourceLoader.DataDirectory = dataDirectory;
		}
		#endregion

		public const string HOUR_GLASS_IMAGE_FILENAME = "HourGlass.bmp";

		private bool							isActive;
		private CMenu							activeMenu;
		private CMenu							activeUserInterfaceMenu;
		private Cavemen.Engine.Canvas			menuSystemCanvas;
		private Rectangle						menuCamera;

		private CavemenMenuRegistry				globalMenuRegistry;
		private LevelSelectMenu					lastLevelSelectMenu;
		private bool							callingActivated;

		private PredefinedMenuSounds			menuSounds;
		private PredefinedMenuMusic				menuMusic;

		private Cavemen.Engine.CRegion			menuClipRegion;
		/// <summary>
		/// Corners of the dirty box in menu coordinates; meaningful only while isClipEmpty is
		/// false.
		/// </summary>
		private Point							unionClipRectsTL;
		private Point							unionClipRectsBR;
		/// <summary>
		/// isClipEmpty and isClipInfinite are both reset by Draw, and at most one of them is true
		/// at a time.
		/// </summary>
		private bool							isClipEmpty;
		private bool							isClipInfinite;

		private CBitmap							hourGlassImage;
	}

}
