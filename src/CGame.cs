#region Using Directives
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;

using Cavemen.Engine;
#endregion

namespace Cavemen
{
	/// <summary>
	/// This class contains all of the global state for the Cavemen game and
	/// derives from Cavemen's main rendering loop, the Kernel.  The Kernel is
	/// a state machine, only one kernel may ever exist and when the kernel 
	/// stops running, so does the game.  The game actually performs most of
	/// its initialization in the kernel's Begin and End functions.
	/// </summary>
	public class CGame : Kernel
	{
		/// <summary>
		/// The name of the splash screen image files.
		/// </summary>
		private const string SPLASH_SCREEN_BMP = @"Splash.bmp";

		/// <summary>
		/// The log filename to use for debugging.
		/// </summary>
		private const string CAVEMEN_LOG_FILENAME = @"CavemenLog.txt";

		/// <summary>
		/// The splash screen sequence files to load.
		/// </summary>
		private static readonly string[] SPLASH_SEQUENCE_LOAD_IMAGES = {
			@"Splash.bmp", @"Splash2.bmp", @"MenuBackground.bmp"
		};

		/// <summary>
		/// The splash screen sequence load times, per image.
		/// </summary>
		private static readonly float[] SPLASH_SEQUENCE_LOAD_TIMES = {
			2f, 2f, 0f
		};

		/// <summary>
		/// Contains the number format information for numbers as they are
		/// written out to XML configuration files.
		/// </summary>
		private static NumberFormatInfo cavemenNumberFormat =
			CreateCavemenNumberFormatInfo();

		/// <summary>
		/// Global randomizer.
		/// </summary>
		private static Random rand = null;

		/// <summary>
		/// The currently running game instance.
		/// </summary>
		private static CGame instance = null;

		/// <summary>
		/// The filename where the player profile is stored.
		/// </summary>
		public const string PLAYER_PROFILE_FILE = @"Core\Profile.xml";

		/// <summary>
		/// The filename where the menu graphics are stored.
		/// </summary>
		public const string MENU_PAK_FILE = @"Core\Menu.pak";

		/// <summary>
		/// The filename where the default campaign graphics are stored.
		/// </summary>
		public const string DEFAULT_CAMPAIGN_PAK_FILE = @"Core\Data.pak";

		/// <summary>
		/// The directory where custom campaigns live.
		/// </summary>
		public const string CUSTOM_CAMPAIGN_DIRECTORY = "Campaigns";

		/// <summary>
		/// The directory where custom levels live.
		/// </summary>
		public const string CUSTOM_LEVEL_DIRECTORY = "Levels";

		/// <summary>
		/// The directory where themes live.
		/// </summary>
		public const string THEMES_DIRECTORY = "Themes";

		/// <summary>
		/// A private reference to the device manager we are using to setup
		/// the Direct3D device.
		/// </summary>
		private CavemenDeviceManager deviceManager = null;

		/// <summary>
		/// A collection of all of the system components that make Cavemen
		/// work.
		/// </summary>
		private CResourceManager resourceManager = null;

		/// <summary>
		/// The rendering subsystem.
		/// </summary>
		private CRenderSystem renderSystem = null;

		/// <summary>
		/// The sound subsystem.
		/// </summary>
		private CSoundSystem soundSystem = null;

		/// <summary>
		/// The input subsystem.
		/// </summary>
		private CInputSystem inputSystem = null;

		/// <summary>
		/// The menu subsystem.
		/// </summary>
		private CMenuSystem menuSystem = null;

		/// <summary>
		/// A reference to the world object.
		/// </summary>
		private CWorld world = null;

		/// <summary>
		/// If the game is paused or not.
		/// </summary>
		private bool paused = false;

		/// <summary>
		/// Where Direct3D will render windows to.
		/// </summary>
		private Control renderTarget = null;

		/// <summary>
		/// The configuration of the Cavemen executable.
		/// </summary>
		private StartupParameters startupParameters = null;

		/// <summary>
		/// The campaign configuration.
		/// </summary>
		private CCampaignConfig campaign = null;

		/// <summary>
		/// The player's profile configuration object.
		/// </summary>
		private CPlayerProfileConfig playerProfile = null;

		/// <summary>
		/// The player's campaign-specific progress.
		/// </summary>
		private CPlayerCampaignProgress campaignProgress = null;

		/// <summary>
		/// If we are playing a custom level or not.
		/// </summary>
		private bool playingCustomLevel = false;

		/// <summary>
		/// The sequence of images that are used to fade in from splash screen
		/// to the game.
		/// </summary>
		private string[] splashFilenames = null;

		/// <summary>
		/// How long different splash images should show in sequence.
		/// </summary>
		private float[] splashTimes = null;

		/// <summary>
		/// The index of the splash image currently shown.
		/// </summary>
		private int splashIndex = 0;

		/// <summary>
		/// The start time of the current splash time.
		/// </summary>
		private int splashTimeStart = 0;

		/// <summary>
		/// Filenames to custom levels that are available.  This is cached
		/// after the cache building process.
		/// </summary>
		private string[] cacheCustomLevelFilenames = null;

		/// <summary>
		/// Actual custom level names.  This is cached after the cache 
		/// building process.
		/// </summary>
		private string[] cacheCustomLevelNames = null;

		/// <summary>
		/// Filenames to custom campaigns that are available.  This is cached
		/// after the cache building process.
		/// </summary>
		private string[] cacheCustomCampaignFilenames = null;

		/// <summary>
		/// Actual custom campaign names.  This is cached after the cache 
		/// building process.
		/// </summary>
		private string[] cacheCustomCampaignNames = null;

		/// <summary>
		/// If the game is currently starting up.
		/// </summary>
		private bool startingUp = false;

		/// <summary>
		/// If we are playing a custom campaign or not.
		/// </summary>
		private bool customCampaign;

		/// <summary>
		/// Contains the number format information for numbers as they are
		/// written out to XML configuration files.
		/// </summary>
		public static NumberFormatInfo CavemenNumberFormat
		{
			get
			{
				return (cavemenNumberFormat);
			}
		}

		/// <summary>
		/// Returns the global device manager stored by this game object.
		/// </summary>
		public CavemenDeviceManager DeviceManager
		{
			get
			{	// Return back the device manager.
				return (deviceManager);
			}
		}

		/// <summary>
		/// Global singleton random number generator.
		/// </summary>
		public static Random Rand
		{
			get
			{
				if (rand == null)
				{
					// Seeded once from the tick count on first use. Two instances created in the
					// same tick would repeat the same sequence, which is why every caller shares
					// this one.
					rand = new Random(Environment.TickCount);
				}

				return (rand);
			}
		}

		/// <summary>
		/// Returns back the global CGame object for ease of access in static
		/// functions that require existing game data.
		/// </summary>
		/// <returns>The currently running CGame instance or null if one has not
		/// yet been created.</returns>
		public static CGame Instance
		{
			get
			{
				return (instance);
			}
		}

		/// <summary>
		/// Resource management (disk caching of loaded files).
		/// </summary>
		public CResourceManager ResourceManager
		{
			get
			{
				return (resourceManager);
			}
		}

		/// <summary>
		/// Returns a reference to the render subsystem used by Cavemen.
		/// </summary>
		public CRenderSystem RenderSystem
		{
			get
			{	// Return the render system.
				return (renderSystem);
			}
		}

		/// <summary>
		/// Returns a reference to the sound subsystem used by Cavemen.
		/// </summary>
		public CSoundSystem SoundSystem
		{
			get
			{	// Return the sound system.
				return (soundSystem);
			}
		}

		/// <summary>
		/// Returns a reference to the input subsystem used by Cavemen.
		/// </summary>
		public CInputSystem InputSystem
		{
			get
			{	// Return the input system.
				return (inputSystem);
			}
		}

		/// <summary>
		/// Returns a reference to the menu subsystem used by Cavemen.
		/// </summary>
		public CMenuSystem MenuSystem
		{
			get
			{	// Return the menu system.
				return (menuSystem);
			}
		}

		/// <summary>
		/// Returns a reference to the world managed by Cavemen.
		/// </summary>
		public CWorld World
		{
			get
			{	// Return the world.
				return (world);
			}
		}

		/// <summary>
		/// Returns true when we are paused.
		/// </summary>
		public bool Paused
		{
			get
			{	// Return the paused state.
				return (paused);
			}
		}

		/// <summary>
		/// Returns a reference to the cavemen configuration at startup.
		/// </summary>
		public StartupParameters GameConfig
		{
			get
			{	// Return the game configuration.
				return (startupParameters);
			}
		}

		/// <summary>
		/// Returns a reference to the campaign configuration.
		/// </summary>
		public CCampaignConfig Campaign
		{
			get
			{	// Return the campaign.
				return (campaign);
			}
		}

		/// <summary>
		/// Returns the campaign area that the player is currently on.
		/// </summary>
		public int CampaignAreaIndex
		{
			get
			{	// Return the campaign area.
				return (campaignProgress.CurrentArea);
			}
			set
			{	// Set the campaign area.
				campaignProgress.CurrentArea = value;
				SavePlayerProfile();
			}
		}

		/// <summary>
		/// Returns the campaign level that the player is currently on.
		/// </summary>
		public int CampaignLevelIndex
		{
			get
			{	// Return the campaign level.
				return (campaignProgress.CurrentLevel);
			}
			set
			{	// Set the campaign level.
				campaignProgress.CurrentLevel = value;
				SavePlayerProfile();
			}
		}

		/// <summary>
		/// Returns if we are finished the campaign.
		/// </summary>
		public bool CampaignCompleted
		{
			get
			{	// Return if the campaign is completed.
				return (campaignProgress.Completed);
			}
		}

		/// <summary>
		/// If we are currently playing a custom level.
		/// </summary>
		public bool PlayingCustomLevel
		{
			get
			{	// Return if we are supposed to be playing a custom level.
				return (playingCustomLevel);
			}
			set
			{	// Set if we are playing a custom level.
				playingCustomLevel = value;
			}
		}

		/// <summary>
		/// If we are currently playing a custom campaign.
		/// </summary>
		public bool PlayingCustomCampaign
		{
			get
			{	// Return if we are supposed to be playing a custom campaign.
				return (customCampaign);
			}
		}

		/// <summary>
		/// Returns a reference to the user's sound options in the player profile.
		/// </summary>
		public CUserSoundOptions UserSoundOptionsRef
		{
			get
			{	// Return a reference to the sound options.
				return (playerProfile.SoundOptions);
			}
		}

		/// <summary>
		/// Determines if Cavemen is currently starting up.
		/// </summary>
		public bool StartingUp
		{
			get
			{	// Returns if Cavemen is starting up.
				return (startingUp);
			}
		}

		/// <summary>
		/// Creates the Cavemen game instance.
		/// </summary>
		/// <param name="parameters">The startup parameters of Cavemen.</param>
		public CGame(StartupParameters parameters)
		{	// Set the instance.
			// Set before any subsystem exists, so during construction Instance may be read while
			// the subsystem fields are still null.
			instance = this;

			// Setup the startup parameters.
			if (parameters != null)
			{
				startupParameters = parameters;
			}
			else
			{
				startupParameters = new StartupParameters();
			}

			resourceManager = new CResourceManager();
			renderSystem = new CRenderSystem();
			soundSystem = new CSoundSystem();
			menuSystem = new CMenuSystem();
			world = new CWorld();
			inputSystem = new CInputSystem();
		}

		/// <summary>
		/// Runs the Cavemen game.
		/// </summary>
		public override void Run()
		{	// Setup any serializer settings
			SimpleXmlSerializer.NumberFormat = CavemenNumberFormat;

			// Create the device manager we will start the game out with.
			deviceManager = new CavemenDeviceManager();

			try
			{	// Setup the device.
				if (deviceManager.Setup())
				{	// Run the rendering loop until it throws up its hands.
					base.Run();
				}
				else if (deviceManager.UserCancelled == false)
				{	// For some reason!?
					// A false Setup after the user cancelled is a normal exit and shows nothing.
					// Only a false Setup without a cancel is reported.
					MessageBox.Show("Error starting Cavemen",
						"Device Setup Error", MessageBoxButtons.OK,
						MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
			}
			catch (Exception e)
			{
				// Hiding the window is best effort. A second exception here must not stop the
				// error message below from being shown.
				try
				{
					// Each link is checked because the failure may have happened before the render
					// system or its target was assigned.
					if (Instance != null && Instance.RenderSystem != null &&
						Instance.RenderSystem.RenderTarget != null)
					{	// Hide the render target window.
						Instance.RenderSystem.RenderTarget.Hide();
					}
				}
				catch { }

				String message = "Error occurred while running Cavemen [" +
					e.GetType().Name + ":" + e.Message + "]";

				// Show the exception and cleanup.
				MessageBox.Show(message, "Exception", MessageBoxButtons.OK,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			finally
			{	// Shut down the device manager.
				try
				{
					// The device manager is created before the try, so it is never null here.
					// Errors during shutdown are swallowed so they cannot hide the original
					// failure.
					deviceManager.Shutdown();
				}
				catch { }
			}
		}

		/// <summary>
		/// Performs game initialization under the control of the kernel.  This
		/// function is where most of Cavemen's globals are actually created.
		/// </summary>
		protected override void Begin()
		{	// Game is in startup mode.
			startingUp = true;

			// Make a window to render in.
			if (startupParameters.AlternateRenderTarget != null)
			{	// Setup the render target.
				renderTarget = startupParameters.AlternateRenderTarget;
				renderTarget.Text = "Cavemen by Solnono Games";
			}
			else
			{	// Setup the render target.
				renderTarget = new CRenderForm(startupParameters.Fullscreen);
				renderTarget.Text = "Cavemen by Solnono Games";
			}

			// If there is a border on the render window, show said border.
			if (renderTarget is Form)
			{	// Get the form objects for the alternate render target.
				Form form = (Form)renderTarget;

				// If there is a border, setup the border information.
				if (startupParameters.Border)
				{	// Setup the border.
					form.ControlBox = true;
					form.FormBorderStyle = FormBorderStyle.Fixed3D;
				}
				else
				{	// Setup the border.
					form.ControlBox = false;
					form.FormBorderStyle = FormBorderStyle.None;
				}

				// Determine what the window should do.
				if (startupParameters.Fullscreen)
				{	// Start maximized in fullscreen mode.
					form.WindowState = FormWindowState.Maximized;
				}
				else
				{	// Start in a window.
					form.WindowState = FormWindowState.Normal;
					form.Size = startupParameters.ScreenSize;
				}

				// Need events for render window closing.
				form.Closing += new CancelEventHandler(OnRenderWindowClosing);
				// Focus events drive pausing. Losing focus pauses the game and drops input, and
				// regaining it resumes both.
				form.GotFocus += new EventHandler(OnRenderWindowGotFocus);
				form.LostFocus += new EventHandler(OnRenderWindowLostFocus);

				// Make sure no menu is present when showing a form.
				form.Menu = null;

				// Show the form and set the proper size.
				form.Show();

				// The size is applied again after Show because setting it before the form is shown
				// may not give the requested resolution.
				if (!startupParameters.Fullscreen)
				{	// Re-syncronize the window to ensure the resolution matches
					// the requested setup.
					form.Size = startupParameters.ScreenSize;
				}

				// Make sure this window has focus.
				NativeOS.SetForegroundWindow(form);
			}

			// Show the splash screen initially in bitmap mode.
			StartSplashScreenSequence(SPLASH_SEQUENCE_LOAD_IMAGES,
				SPLASH_SEQUENCE_LOAD_TIMES);

			// Completed the load.
			renderSystem.RenderTarget = renderTarget;
			// The viewport follows the window size while the camera keeps its own size, so
			// resizing scales the view rather than showing more of the world.
			renderSystem.AutoSyncViewportSize = true;
			renderSystem.AutoSyncCameraSize = false;

			// Activate all of the subsystems.
			renderSystem.Activate();
			soundSystem.Activate();
			menuSystem.Activate();
			inputSystem.Activate();

			// If not paused, take input from the render target.
			if (paused == false)
			{
				// Input is attached only when the game is not paused. This skips wiring it if
				// focus was lost during startup.
				inputSystem.InputSource = renderSystem.RenderTarget;
			}

			// Determine if we should be doing special startup stuff.
			if (startupParameters.TestMenu != null)
			{	// Setup arguments.
				// Test menus read loose files from the Data directory with no archive. Themes come
				// from the root directory.
				resourceManager.DataDirectory = Kernel.GetFullPath("Data");
				resourceManager.AdditionalArchivesDirectory = Kernel.
					GetRootDirectory();
				resourceManager.DataArchiveFile = null;

				// Load the test menu.
				CMenu testMenu = resourceManager.GetMenu(
					startupParameters.TestMenu);

				// Show the test menu.
				testMenu.SetAsCurrentMenu();
			}
			else if (startupParameters.TestLevel != null)
			{	// Setup the sound options.
				CUserSoundOptions sound = new CUserSoundOptions();
				sound.MusicOn = true;
				sound.SoundOn = true;
				sound.MusicVolume = 10;
				sound.SoundVolume = 10;
				sound.UpdateSoundSystem(soundSystem);

				// This is actually the level intro menu, but it contains all of
				// the level archive loading code, so we just use it here.
				resourceManager.DataDirectory = null;
				resourceManager.AdditionalArchivesDirectory =
					Kernel.GetFullPath(THEMES_DIRECTORY);
				resourceManager.DataArchiveFile =
					Kernel.GetFullPath(MENU_PAK_FILE);

				CLevelIntroduction testMenu = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance;
				// The level intro menu is fetched while the menu archive is active. Only after
				// that is the archive switched to the test level's pak, so level.xml is read from
				// the level.
				Instance.ResourceManager.DataArchiveFile = Kernel.GetFullPath(
					@"Levels\" + this.startupParameters.TestLevel);
				// -1 area and level mark a test level that is not part of any campaign.
				testMenu.LevelDetails.SetupLevel(-1, -1, "level.xml", false);
				testMenu.SetAsCurrentMenu();
			}
			else
			{	// Tell the resource manager to use its standard archive until
				// a play session begins.
				resourceManager.DataDirectory = null;
				resourceManager.AdditionalArchivesDirectory =
					Kernel.GetFullPath(THEMES_DIRECTORY);
				resourceManager.DataArchiveFile =
					Kernel.GetFullPath(MENU_PAK_FILE);

				// Load the main menu, which always exists.
				menuSystem.GlobalMenuRegistry.LoadMenus(
					CavemenMenuRegistry.MenuType.MainMenu);

				// Load all of the non-important menus in the game itself.
				menuSystem.GlobalMenuRegistry.LoadMenus(
					CavemenMenuRegistry.MenuType.GameMenu);

				// Switch back to the image splash screen.
				UpdateSplashScreenSequence();

				// Load all of the important menus in the game itself.
				menuSystem.GlobalMenuRegistry.LoadMenus(
					CavemenMenuRegistry.MenuType.UserInterfaceMenu);

				// End the splash screen sequence.
				EndSplashScreenSequence();

				// Bring up the main menu.
				this.MenuSystem.GlobalMenuRegistry.MainMenuInstance.
					SetAsCurrentMenu();

				// Load the default campaign and player's profile.
				LoadDefaultCampaign();
				// The campaign is loaded first because a new profile uses the campaign's name and
				// GUID. At that point playerProfile is still null, so LoadDefaultCampaign skips
				// setting progress and LoadPlayerProfile sets it instead.
				LoadPlayerProfile();
			}

			// Game setup is complete.
			startingUp = false;
		}

		/// <summary>
		/// A step in the kernel logic for the game.  This will be repeatedly
		/// called, like Windows, until the kernel stops running.
		/// </summary>
		/// <param name="dt">The change in game time.</param>
		protected override void Update(float dt)
		{	// Determine if we are paused.
			// Paused frames skip sound, menus and the world. They run input, and render only when
			// the window asks for a refresh.
			if (paused == false)
			{	// Update the scene graph and input.
				soundSystem.Update(dt);
				menuSystem.Update(dt);
				inputSystem.Update(dt);
				world.Update(dt);
				renderSystem.Update(dt);
			}
			else
			{	// Only perform input while we are paused.
				inputSystem.Update(dt);

				// Perform a hobbled render system routine.
				if (renderSystem.RefreshWindow)
				{	// Render the graphics.
					renderSystem.Update(dt);
				}

				// Stop rendering graphics while we are paused to save some 
				// processing time.
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Performs game shutdown under the control of the kernel.  This
		/// function is where the globals are actually destroyed.
		/// </summary>
		protected override void End()
		{	// Shutdown the logic in the kernel maintained parts of the game.
			world.Deactivate();
			inputSystem.Deactivate();
			inputSystem.InputSource = null;
			renderSystem.Deactivate();

			// Close the render window and free any resources.
			if (renderTarget is Form)
			{	// Get the form object for the alternate render target.
				Form form = (Form)renderTarget;
				// Unhooked first so that closing the form below does not cancel itself and call
				// Terminate again.
				form.Closing -= new CancelEventHandler(OnRenderWindowClosing);
				form.GotFocus -= new EventHandler(OnRenderWindowGotFocus);
				form.LostFocus -= new EventHandler(OnRenderWindowLostFocus);
			}

			// Only a form this class created is closed and disposed. An alternate target belongs
			// to the caller.
			if (startupParameters.AlternateRenderTarget == null)
			{	// Get the form object for the alternate render target.
				Form form = (Form)renderTarget;

				form.Close();
				form.Dispose();
				renderTarget = null;
			}

			// Test-level and test-menu runs never load a profile, so there is nothing to save.
			if (startupParameters.TestLevel == null && startupParameters.TestMenu == null)
			{	// Save the player profile.
				SavePlayerProfile();
			}
		}

		/// <summary>
		/// Returns the current level for the campaign that is being played with the
		/// current level and area indexes included.
		/// </summary>
		/// <returns>The full campaign level filename.</returns>
		public string GetCurrentCampaignLevelFilename()
		{
			// Throws if the saved indexes fall outside the current campaign's areas or levels.
			return (campaign.Areas[CampaignAreaIndex].Levels[CampaignLevelIndex]);
		}

		/// <summary>
		/// Returns the current campaign area that the player is on.
		/// </summary>
		/// <returns>The CCampaignArea.</returns>
		public CCampaignArea GetCurrentCampaignArea()
		{
			return (campaign.Areas[CampaignAreaIndex]);
		}

		/// <summary>
		/// Advances the given level details to the next level in the campaign.
		/// </summary>
		/// <param name="levelDetails">The details to advance.</param>
		public void AdvanceLevel(CLevelDetails levelDetails)
		{
			// LevelNumber and LevelAreaNumber are 1-based. Campaign indexes are 0-based, which
			// explains the -1 and +1 below. Past the last level of the last area it wraps to area
			// 1, level 1. For example, with 2 areas of 3 levels each, area 2 level 3 goes to area
			// 1 level 1.
			levelDetails.LevelNumber++;
			if (levelDetails.LevelNumber > this.campaign.Areas[levelDetails.LevelAreaNumber - 1].Levels.Length)
			{
				levelDetails.LevelNumber = 1;
				levelDetails.LevelAreaNumber++;
			}
			if (levelDetails.LevelAreaNumber > this.campaign.Areas.Length)
			{
				levelDetails.LevelNumber = 1;
				levelDetails.LevelAreaNumber = 1;
			}
			// CurrentLevel is true only when the player's saved position matches.
			if (levelDetails.LevelNumber == this.CampaignLevelIndex + 1 && levelDetails.LevelAreaNumber == this.CampaignAreaIndex + 1)
			{
				levelDetails.CurrentLevel = true;
			}
			else
			{
				levelDetails.CurrentLevel = false;
			}
			levelDetails.LevelFilename = this.campaign.Areas[levelDetails.LevelAreaNumber - 1].Levels[levelDetails.LevelNumber - 1];
		}

		/// <summary>
		/// Increments what we believe is the current level.
		/// </summary>
		public void IncrementCurrentLevel()
		{
			// Each index setter saves the profile, so one call may write the file up to five
			// times.
			CampaignLevelIndex++;
			if (CampaignLevelIndex >=
				campaign.Areas[CampaignAreaIndex].Levels.Length)
			{	// Increment the area, reset the level count.
				CampaignLevelIndex = 0;
				CampaignAreaIndex++;
			}

			// After the last level the campaign is marked completed and the position wraps to the
			// start. The mark comes first, so the index setters save it with the position.
			if (CampaignAreaIndex >= campaign.Areas.Length)
			{	// We are done.
				campaignProgress.Completed = true;

				CampaignLevelIndex = 0;
				CampaignAreaIndex = 0;
			}
		}

		/// <summary>
		/// Queries for the custom campaign filenames and names that are 
		/// available.
		/// </summary>
		/// <param name="filenames">This reference will contain back the 
		/// filename referred to by the entries.</param>
		/// <param name="campaignNames">This reference will contain back the
		/// actual campaign names.</param>
		public void GetCustomCampaignNames(out string[] filenames,
			out string[] campaignNames)
		{	// Determine if we have a cached campaign answer for this entry.
			// A null cache means not yet scanned. An empty array means scanned and nothing was
			// found, which is reported as null outputs.
			if (cacheCustomCampaignFilenames != null)
			{	// See if we really have no campaigns available and return 
				// null if we do not.
				if ((cacheCustomCampaignFilenames == null) ||
					(cacheCustomCampaignFilenames.Length == 0))
				{	// No available campaigns.
					filenames = null;
					campaignNames = null;
					return;
				}

				// Return the already cached copies.
				filenames = cacheCustomCampaignFilenames;
				campaignNames = cacheCustomCampaignNames;
				return;
			}

			// Determine what files are out there.
			String campaignDirectory = Kernel.GetFullPath(
				CUSTOM_CAMPAIGN_DIRECTORY);
			String[] foundFiles = null;
			
			if (Directory.Exists(campaignDirectory))
			{	// We should look in the directory for files.
				foundFiles = Directory.GetFiles(campaignDirectory);
			}
			else
			{	// We do not have such a path.
				foundFiles = new String[0];
			}

			ArrayList campaignFilenames = new ArrayList();
			ArrayList names = new ArrayList();

			// Setup the resource paths for the campaign we will load.
			String oldPakFile = resourceManager.DataArchiveFile;
			String oldDataPath = resourceManager.DataDirectory;
			// The resource manager is shared global state. Each candidate pak is made the active
			// archive in turn, and the previous settings are restored afterwards.
			resourceManager.DataDirectory = null;

			// Now go over each found campaign and load the version file.
			bool compatible = false;
			for (int i = 0; i < foundFiles.Length; i++)
			{
				resourceManager.DataArchiveFile = foundFiles[i];

				try
				{
					// Any failure to read version.xml counts as incompatible, so a broken pak is
					// skipped rather than failing the scan.
					compatible = CCampaignConfig.IsCompatible(
						resourceManager.GetVersion("version.xml"));
				}
				catch
				{
					compatible = false;
				}

				if (compatible)
				{
					// Add the file path.
					campaignFilenames.Add(foundFiles[i]);
				
					CCampaignConfig campaign = 
						resourceManager.GetCampaignConfigUnmanaged(
						"Campaign.xml");

					names.Add(campaign.CampaignName);
				}
			}

			// Restore the resource paths for normalcy.
			resourceManager.DataDirectory = oldDataPath;
			resourceManager.DataArchiveFile = oldPakFile;

			// Cache default answers for this.
			if (campaignFilenames.Count > 0)
			{
				filenames = cacheCustomCampaignFilenames =
					(String[])campaignFilenames.ToArray(typeof(String));
				campaignNames = cacheCustomCampaignNames =
					(String[])names.ToArray(typeof(String));
			}
			else
			{	// No campaigns.
				cacheCustomCampaignFilenames = new String[0];
				cacheCustomCampaignNames = new String[0];
				filenames = null;
				campaignNames = null;
			}

			// Sort the names by name, ascending order.
			if (campaignNames != null && campaignNames.Length > 0)
			{
				// The sort runs in place on the arrays that were just cached, so the cache also
				// ends up sorted. Filenames are reordered to stay paired with their names.
				SelectionSortAscending(campaignNames, filenames);
			}
		}

		/// <summary>
		/// Queries for the custom level filenames and names that are available.
		/// </summary>
		/// <param name="filenames">This reference will contain back the 
		/// filename referred to by the entries.</param>
		/// <param name="levelNames">This reference will contain back the actual
		/// level names.</param>
		public void GetCustomLevelNames(out string[] filenames,
			out string[] levelNames)
		{	// Determine if we have a cached level answer for this entry.
			if (cacheCustomLevelFilenames != null)
			{	// See if we really have no levels available and return null if
				// we do not.
				if ((cacheCustomLevelFilenames == null) ||
					(cacheCustomLevelFilenames.Length == 0))
				{	// No available levels.
					filenames = null;
					levelNames = null;
					return;
				}

				// Return the already cached copies.
				filenames = cacheCustomLevelFilenames;
				levelNames = cacheCustomLevelNames;
				return;
			}

			// Determine what files are out there.
			String levelDirectory = Kernel.GetFullPath(
				CUSTOM_LEVEL_DIRECTORY);
			String[] foundFiles = null;
			
			if (Directory.Exists(levelDirectory))
			{	// We should look in the directory for files.
				foundFiles = Directory.GetFiles(levelDirectory);
			}
			else
			{	// We do not have such a path.
				foundFiles = new String[0];
			}

			ArrayList levelFilenames = new ArrayList();
			ArrayList names = new ArrayList();

			// Setup the resource paths for the level we will load.
			String oldPakFile = resourceManager.DataArchiveFile;
			String oldDataPath = resourceManager.DataDirectory;
			resourceManager.DataDirectory = null;

			// Now go over each found level and load the level configuration.
			bool compatible = false;
			for (int i = 0; i < foundFiles.Length; i++)
			{
				resourceManager.DataArchiveFile = foundFiles[i];

				try
				{
					compatible = CLevelConfig.IsCompatible(
						resourceManager.GetVersion("version.xml"));
				}
				catch
				{
					compatible = false;
				}

				if (compatible)
				{	// Add the file path.
					levelFilenames.Add(foundFiles[i]);

					// Add the name.
					CLevelConfig levelPreview =
						resourceManager.GetLevelConfigUnmanagedChecked(
							"Level.xml");
					names.Add(levelPreview.LevelName);
				}
			}

			// Restore the resource paths for normalcy.
			resourceManager.DataDirectory = oldDataPath;
			resourceManager.DataArchiveFile = oldPakFile;

			// Cache default answers for this.
			if (levelFilenames.Count > 0)
			{
				filenames = cacheCustomLevelFilenames =
					(String[])levelFilenames.ToArray(typeof(String));
				levelNames = cacheCustomLevelNames =
					(String[])names.ToArray(typeof(String));
			}
			else
			{	// No levels.
				cacheCustomLevelFilenames = new String[0];
				cacheCustomLevelNames = new String[0];
				filenames = null;
				levelNames = null;
			}

			// Sort the names by name, ascending order.
			if (levelNames != null && levelNames.Length > 0)
			{
				// Sorts the cached arrays in place, keeping each filename paired with its level
				// name.
				SelectionSortAscending(levelNames, filenames);
			}
		}

		/// <summary>
		/// Checks to see if the custom campaign folder in the user's chosen
		/// theme has custom campaigns available.
		/// </summary>
		/// <returns>True if there is not custom campaigns available, false if
		/// there is.</returns>
		public bool CheckIsCustomCampaignFolderEmpty()
		{	// Query to see if we have checked.
			if (cacheCustomCampaignFilenames == null)
			{	// Query once.
				string[] f, n;
				GetCustomCampaignNames(out f, out n);
			}

			// After the query the cache is never null, because an empty scan stores a zero-length
			// array.
			return (cacheCustomCampaignFilenames.Length < 1);
		}

		/// <summary>
		/// Checks to see if the custom level folder in the user's chosen theme
		/// has custom levels available.
		/// </summary>
		/// <returns>True if there are not custom levels available, false if
		/// there are.</returns>
		public bool CheckIsCustomLevelFolderEmpty()
		{	// Query to see if we have checked.
			if (cacheCustomLevelFilenames == null)
			{	// Query once.
				string[] f, n;
				GetCustomLevelNames(out f, out n);
			}

			return (cacheCustomLevelFilenames.Length < 1);
		}

		/// <summary>
		/// Loads a custom campaign from the specified filename.
		/// </summary>
		/// <param name="filename">The filename to load.</param>
		public void LoadCustomCampaign(String filename)
		{	// Load the information for the archive we wish.
			// The filename is resolved under Campaigns. The active archive stays pointed at this
			// campaign afterwards.
			resourceManager.DataArchiveFile = Kernel.GetFullPath(System.IO.Path.
				Combine(CUSTOM_CAMPAIGN_DIRECTORY, filename));
			CCampaignConfig referencedCampaign =
				resourceManager.GetCampaignConfigUnmanaged("Campaign.xml");
			referencedCampaign.CacheResources(resourceManager);
			campaign = referencedCampaign;
			// A profile must already be loaded. Progress is matched by campaign name and GUID, and
			// a new entry is added when none exists.
			campaignProgress = playerProfile.FindOrAddCampaignProgress(
				referencedCampaign.CampaignName, referencedCampaign.CampaignGUID);
			customCampaign = true;
		}

		/// <summary>
		/// Loads the default Cavemen campaign.
		/// </summary>
		public void LoadDefaultCampaign()
		{	// Load the information for the default Cavemen campaign.
			resourceManager.DataDirectory = null;
			resourceManager.DataArchiveFile =
				Kernel.GetFullPath(DEFAULT_CAMPAIGN_PAK_FILE);
			CCampaignConfig referencedDefaultCampaign =
				resourceManager.GetCampaignConfigUnmanaged("Campaign.xml");

			// Cache resources for the campaign for faster game play.
			referencedDefaultCampaign.CacheResources(resourceManager);
			campaign = referencedDefaultCampaign;

			// Null during startup, because the profile is loaded after this call.
			if (playerProfile != null)
			{	// Setup the campaign progress.
				campaignProgress = playerProfile.FindOrAddCampaignProgress(
					referencedDefaultCampaign.CampaignName,
					referencedDefaultCampaign.CampaignGUID);
			}

			customCampaign = false;
		}

		/// <summary>
		/// Helper function to make a thread block until a debugger attaches,
		/// used for debugging.
		/// </summary>
		public static void SpinLockThread()
		{	// Wait until a debugger is attached.
			while (!Debugger.IsAttached)
			{	// Sleep 1/10th of a second until the debugger attaches.
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Creates the Cavemen default data directory that is used to get the
		/// latest version of the various file types.
		/// </summary>
		/// <param name="includeFiles">True to also write out the latest version
		/// of the files themselves.</param>
		private static void CreateDefaultDataDirectory(bool includeFiles)
		{	// Determine the full path of the data directory.
			String dataPath = System.IO.Path.Combine(
				Kernel.GetRootDirectory(), "Data");

			// Create the animation directory.
			String animationPath = System.IO.Path.Combine(
				dataPath, "Animations");
			if (Directory.Exists(animationPath) == false)
			{
				Directory.CreateDirectory(animationPath);
			}

			// Create the custom campaign directory.
			String customCampaignPath = System.IO.Path.Combine(
				dataPath, CUSTOM_CAMPAIGN_DIRECTORY);
			if (Directory.Exists(customCampaignPath) == false)
			{
				Directory.CreateDirectory(customCampaignPath);
			}

			// Create the collision data directory.
			String collisionDataPath = System.IO.Path.Combine(
				dataPath, "CollisionData");
			if (Directory.Exists(collisionDataPath) == false)
			{
				Directory.CreateDirectory(collisionDataPath);
			}

			// Create the images directory.
			String imagesPath = System.IO.Path.Combine(
				dataPath, "Images");
			if (Directory.Exists(imagesPath) == false)
			{
				Directory.CreateDirectory(imagesPath);
			}

			// Create the custom directory.
			String customLevelPath = System.IO.Path.Combine(
				dataPath, CUSTOM_LEVEL_DIRECTORY);
			if (Directory.Exists(customLevelPath) == false)
			{
				Directory.CreateDirectory(customLevelPath);
			}

			// Create the menu directory.
			String menuPath = System.IO.Path.Combine(
				dataPath, "Menus");
			if (Directory.Exists(menuPath) == false)
			{
				Directory.CreateDirectory(menuPath);
			}

			// Create the object directory.
			String objectPath = System.IO.Path.Combine(
				dataPath, "Objects");
			if (Directory.Exists(objectPath) == false)
			{
				Directory.CreateDirectory(objectPath);
			}

			// Create the cavemen directory.
			String cavemenObjectPath = System.IO.Path.Combine(
				dataPath, @"Objects\Cavemen");
			if (Directory.Exists(cavemenObjectPath) == false)
			{
				Directory.CreateDirectory(cavemenObjectPath);
			}

			// Create the cave directory.
			String caveObjectPath = System.IO.Path.Combine(
				dataPath, @"Objects\Caves");
			if (Directory.Exists(caveObjectPath) == false)
			{
				Directory.CreateDirectory(caveObjectPath);
			}

			// Create the interactive directory.
			String interactiveObjectPath = System.IO.Path.Combine(
				dataPath, @"Objects\Interactive");
			if (Directory.Exists(interactiveObjectPath) == false)
			{
				Directory.CreateDirectory(interactiveObjectPath);
			}

			// Create the projectile directory.
			String projectileObjectPath = System.IO.Path.Combine(
				dataPath, @"Objects\Projectiles");
			if (Directory.Exists(projectileObjectPath) == false)
			{
				Directory.CreateDirectory(projectileObjectPath);
			}

			// Create the sounds directory.
			String soundsPath = System.IO.Path.Combine(
				dataPath, "Sounds");
			if (Directory.Exists(soundsPath) == false)
			{
				Directory.CreateDirectory(soundsPath);
			}

			if (includeFiles == true)
			{
				// Generate animation confiugration file.
				String animationConfigFile = System.IO.Path.Combine(
					dataPath, @"Animations\animation.xml.txt");
				if (File.Exists(animationConfigFile) == false)
				{
					Cavemen.Engine.AnimationResource.AnimationResourceConfig.
						SaveDefault(animationConfigFile);
				}

				// Generate level confiugration file.
				String levelConfigFile = System.IO.Path.Combine(
					dataPath, @"Levels\level.xml.txt");
				if (File.Exists(levelConfigFile) == false)
				{
					CLevelConfig.SaveDefault(levelConfigFile);
				}

				// Generate bitmap button confiugration file.
				String bitmapButtonConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleButton.xml.txt");
				if (File.Exists(bitmapButtonConfigFile) == false)
				{
					CBitmapButtonConfig.SaveDefault(bitmapButtonConfigFile);
				}

				// Generate text button confiugration file.
				String textButtonConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleTextButton.xml.txt");
				if (File.Exists(textButtonConfigFile) == false)
				{
					CTextButtonConfig.SaveDefault(textButtonConfigFile);
				}
				
				// Generate label confiugration file.
				String labelConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleLabel.xml.txt");
				if (File.Exists(labelConfigFile) == false)
				{
					CLabelMenuItemConfig.SaveDefault(labelConfigFile);
				}

				// Generate image menu item confiugration file.
				String imageMenuItemConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleImageMenuItem.xml.txt");
				if (File.Exists(imageMenuItemConfigFile) == false)
				{
					CImageMenuItemConfig.SaveDefault(imageMenuItemConfigFile);
				}

				// Generate main menu confiugration file.
				String mainMenuConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleMainMenu.xml.txt");
				if (File.Exists(mainMenuConfigFile) == false)
				{
					CMainMenuConfig.SaveDefault(mainMenuConfigFile);
				}

				// Generate user interface menu confiugration file.
				String userInterfaceMenuConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleUserInterfaceMenu.xml.txt");
				if (File.Exists(userInterfaceMenuConfigFile) == false)
				{
					CUserInterfaceMenuConfig.SaveDefault(
						userInterfaceMenuConfigFile);
				}

				// Generate game menu confiugration file.
				String gameMenuConfigFile = System.IO.Path.Combine(
					dataPath, @"Menus\SampleGameMenu.xml.txt");
				if (File.Exists(gameMenuConfigFile) == false)
				{
					CGameMenuConfig.SaveDefault(gameMenuConfigFile);
				}
				
				// Generate caveman confiugration file.
				String cavemenConfigFile = System.IO.Path.Combine(
					dataPath, @"Objects\Cavemen\caveman.xml.txt");
				if (File.Exists(cavemenConfigFile) == false)
				{
					CavemanConfig.SaveDefault(cavemenConfigFile);
				}

				// Generate cave confiugration file.
				String caveConfigFile = System.IO.Path.Combine(
					dataPath, @"Objects\Caves\cave.xml.txt");
				if (File.Exists(caveConfigFile) == false)
				{
					CaveConfig.SaveDefault(caveConfigFile);
				}

				// Generate interactive object confiugration file.
				String interactiveObjectConfigFile = System.IO.Path.Combine(
					dataPath, @"Objects\Interactive\interactive.xml.txt");
				if (File.Exists(interactiveObjectConfigFile) == false)
				{
					InteractiveObjectConfig.SaveDefault(
						interactiveObjectConfigFile);
				}

				// Generate projectile confiugration file.
				String projectileConfigFile = System.IO.Path.Combine(
					dataPath, @"Objects\Projectiles\projectile.xml.txt");
				if (File.Exists(projectileConfigFile) == false)
				{
					ProjectileConfig.SaveDefault(projectileConfigFile);
				}
			}
		}

		/// <summary>
		/// Draws the splash screen onto the render target.
		/// </summary>
		/// <param name="splash">The splash screen to draw.</param>
		private void DrawSplashScreen(CBitmap splash)
		{	// Create the graphics surface.
			CGraphics g = CGraphics.FromControl(renderTarget);

			// Draw it to the screen.
			Rectangle client = renderTarget.ClientRectangle;
			g.DrawImage(splash, client, 0, 0, splash.Width, splash.Height);

			// Cleanup.
			g.Dispose();
		}

		/// <summary>
		/// Loads the player profile from disk or creates it with default
		/// settings.
		/// </summary>
		private void LoadPlayerProfile()
		{	// Determine if we can load from disk.
			String playerProfilePath = Kernel.GetFullPath(PLAYER_PROFILE_FILE);
			if (File.Exists(playerProfilePath) == true)
			{	// Load the profile from disk.
				// An existing file is used as read. Only a new profile is seeded with progress for
				// the current campaign.
				playerProfile = (CPlayerProfileConfig)SimpleXmlSerializer.
					Deserialize(playerProfilePath);
			}
			else
			{	// Create a brand new profile with the default Cavemen campaign
				// information and settings.
				playerProfile = new CPlayerProfileConfig();
				// Requires campaign to be loaded already, because a new profile reads its name and
				// GUID.
				playerProfile.ActiveCampaigns = new CPlayerCampaignProgress[1];
				playerProfile.ActiveCampaigns[0] = new CPlayerCampaignProgress(
					campaign.CampaignName, campaign.CampaignGUID);
			}

			// Get the campaign configuration so we can figure out where we
			// are supposed to start off.
			if (campaign != null)
			{
				campaignProgress = playerProfile.FindOrAddCampaignProgress(
					campaign.CampaignName, campaign.CampaignGUID);
			}

			// Update sound settings.
			if (soundSystem != null)
			{
				playerProfile.SoundOptions.UpdateSoundSystem(soundSystem);
			}
		}

		/// <summary>
		/// Saves the player profile to disk.
		/// </summary>
		internal void SavePlayerProfile()
		{	// Determine where to save on disk.
			String playerProfilePath = Kernel.GetFullPath(PLAYER_PROFILE_FILE);
			try
			{
				// Save failures are ignored, so the game keeps running and progress stays only in
				// memory.
				SimpleXmlSerializer.Serialize(playerProfile, playerProfilePath);
			}
			catch { }
		}

		/// <summary>
		/// Starts a new splash screen show with the given values.
		/// </summary>
		/// <param name="splashFilenames">The splash filenames to show.</param>
		/// <param name="splashTimes">The splash times to show, one per
		/// splash filename.</param>
		private void StartSplashScreenSequence(String[] splashFilenames,
			float[] splashTimes)
		{	// Set the new internal state.
			this.splashFilenames = splashFilenames;
			this.splashTimes = splashTimes;
			splashIndex = 0;
			// The splash timing uses the tick count in milliseconds. Subtraction is still correct
			// when the counter wraps.
			splashTimeStart = Environment.TickCount;

			// Keep the paths for later restore.
			String restorePath = resourceManager.DataArchiveFile;
			String restoreData = resourceManager.DataDirectory;
			// Splash images always come from the menu pak. The caller's archive settings are
			// restored afterwards.
			resourceManager.DataArchiveFile = Kernel.GetFullPath(
				MENU_PAK_FILE);
			resourceManager.DataDirectory = null;

			// Load the first splash image.
			CBitmap splash = resourceManager.GetBitmapUnmanaged(
				splashFilenames[0]);
			DrawSplashScreen(splash);
			splash.Dispose();

			// Restore the data paths.
			resourceManager.DataArchiveFile = restorePath;
			resourceManager.DataDirectory = restoreData;
		}

		/// <summary>
		/// Updates the splash screen sequence.
		/// </summary>
		/// <returns>True if the end has been reached.</returns>
		private bool UpdateSplashScreenSequence()
		{	// Get the duration so far, in seconds.
			float dt = (Environment.TickCount - splashTimeStart) / 1000f;

			// Determine if we are ready for a new image.
			if (dt >= splashTimes[splashIndex])
			{	// Determine if we should exit the loop.
				if (splashIndex == splashFilenames.Length - 1)
				{	// We are done.
					return (true);
				}

				// We are ready for the next loop.
				splashIndex++;
				splashTimeStart = Environment.TickCount;

				// Keep the paths for later restore.
				String restorePath = resourceManager.DataArchiveFile;
				String restoreData = resourceManager.DataDirectory;
				resourceManager.DataArchiveFile = Kernel.GetFullPath(
					MENU_PAK_FILE);
				resourceManager.DataDirectory = null;

				// Load the next splash image.
				CBitmap splash = resourceManager.GetBitmapUnmanaged(
					splashFilenames[splashIndex]);
				DrawSplashScreen(splash);
				splash.Dispose();

				// Restore the data paths.
				resourceManager.DataArchiveFile = restorePath;
				resourceManager.DataDirectory = restoreData;
			}

			return (false);
		}

		/// <summary>
		/// Ends the splash screen show.
		/// </summary>
		private void EndSplashScreenSequence()
		{	// Keep going.
			while (UpdateSplashScreenSequence() == false)
			{	// Give CPU back to other processes.
				// Sleep(0) only yields the CPU, so this loop busy-waits until the timer runs out.
				Thread.Sleep(0);
			}

			// Make sure we don't accidentally update the splash screen again.
			splashFilenames = null;
			splashTimes = null;
			splashIndex = 0;
			splashTimeStart = 0;
		}

		/// <summary>
		/// Creates Cavemen-specific number format info that contains decimal
		/// point formatting so that, regardless of locale, the decimal point
		/// will always be '.' and not ','.
		/// </summary>
		private static NumberFormatInfo CreateCavemenNumberFormatInfo()
		{	// Create the number format information.
			// A culture-independent format for the XML files, so a ',' decimal locale cannot write
			// numbers that read back wrongly.
			NumberFormatInfo formatInfo = new NumberFormatInfo();

			// Setup the formatter to work in a regimented way instead of using
			// the default locale format information.
			formatInfo.CurrencyDecimalDigits = 2;
			formatInfo.CurrencyDecimalSeparator = @".";
			formatInfo.CurrencyGroupSeparator = @",";
			formatInfo.CurrencyGroupSizes = new int[] { 3 };
			formatInfo.CurrencyNegativePattern = 1;
			formatInfo.CurrencyPositivePattern = 0;
			formatInfo.CurrencySymbol = @"$";
			formatInfo.NaNSymbol = @"NaN";
			formatInfo.NegativeInfinitySymbol = @"-Infinity";
			formatInfo.NegativeSign = @"-";
			formatInfo.NumberDecimalDigits = 2;
			formatInfo.NumberDecimalSeparator = @".";
			formatInfo.NumberGroupSeparator = @",";
			formatInfo.NumberGroupSizes = new int[] { 3 };
			formatInfo.NumberNegativePattern = 1;
			formatInfo.PercentDecimalDigits = 2;
			formatInfo.PercentDecimalSeparator = @".";
			formatInfo.PercentGroupSeparator = @",";
			formatInfo.PercentGroupSizes = new int[] { 3 };
			formatInfo.PercentNegativePattern = 0;
			formatInfo.PercentPositivePattern = 0;
			formatInfo.PercentSymbol = @"%";
			formatInfo.PerMilleSymbol = @"‰";
			formatInfo.PositiveInfinitySymbol = @"Infinity";
			formatInfo.PositiveSign = @"+";

			return (formatInfo);
		}

		/// <summary>
		/// Sorts the two first parameters based on the first's key values,
		/// using selection sort.
		/// </summary>
		/// <param name="keys">The keys to sort.</param>
		/// <param name="values">The values to sort.</param>
		private static void SelectionSortAscending(String[] keys,
			String[] values)
		{
			// The sort is O(n²), which suits short lists. Equal names keep no guaranteed order,
			// and a null key throws.
			for (int start = 0; start < keys.Length; start++)
			{	// Find the smallest key we can see.
				int smallestIndex = start;
				for (int i = start + 1; i < keys.Length; i++)
				{	// See if this key is smaller than the smallest.
					// The comparison is culture-sensitive through CompareTo.
					if (keys[i].CompareTo(keys[smallestIndex]) < 0)
					{	// Make this the new smallest.
						smallestIndex = i;
					}
				}

				if (start != smallestIndex)
				{
					// Swap the keys.
					String tempKey = keys[start];
					keys[start] = keys[smallestIndex];
					keys[smallestIndex] = tempKey;

					// Swap the values.
					String tempValue = values[start];
					values[start] = values[smallestIndex];
					values[smallestIndex] = tempValue;
				}
			}
		}

		/// <summary>
		/// This function is called when the render window is closed by the user
		/// and is used as a request to have the updates get finished.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The arguments for the event.</param>
		private void OnRenderWindowClosing(object sender,
			CancelEventArgs e)
		{	// Kill the render window and set us up to deal with timely
			// janitorial duties.
			e.Cancel = true;

			// Terminate the game.
			Terminate();
		}

		/// <summary>
		/// This function is called when the render window loses keyboard
		/// focus.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The arguments for the event.</param>
		private void OnRenderWindowLostFocus(object sender, EventArgs e)
		{	// Pause the application.
			// Pausing also drops the input source so keys are not read while the game is in the
			// background.
			paused = true;

			// Release input from the render target.
			if (inputSystem != null)
			{
				inputSystem.InputSource = null;
			}

			// Undo the device changes while another program has the screen.
			if (deviceManager != null)
			{
				deviceManager.HandleLostWindowFocus();
			}
		}

		/// <summary>
		/// This function is called when the render window regains keyboard
		/// focus.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The arguments for the event.</param>
		private void OnRenderWindowGotFocus(object sender, EventArgs e)
		{	// Unpause the application.
			paused = false;

			// Resume input from the render target.
			if (inputSystem != null && renderSystem != null)
			{
				inputSystem.InputSource = renderSystem.RenderTarget;
			}

			// Apply the device changes again.
			if (deviceManager != null)
			{
				deviceManager.HandleGotWindowFocus();
			}
		}
	}
}
