/*
 * Shows the screen before a level: the area and level number, the level name over up to two
 * centred lines, and the total and required survivor counts. The caller fills LevelDetails before
 * activation, and Activated loads the level config from its filename to fill the labels. Play
 * either launches the level's intro slideshow once and starts the level when it ends, or starts
 * the level directly. Deactivated clears the slideshow flags. The config class loads and registers
 * the screen's resources, and CLevelDetails carries the chosen level between menus.
 */
using System;
using System.Drawing;
using Cavemen.Engine;

namespace Cavemen
{
	public class CLevelIntroduction : CMenu
	{
		/// <summary>
		/// When set before Play is pressed, the level starts without its intro; Deactivated clears
		/// it.
		/// </summary>
		public bool SkipIntroSlideshow
		{
			get { return skipIntroSlideshow; }
			set { skipIntroSlideshow = value; }
		}

		private CLevelIntroductionConfig menuConfig = null;
		private CLevelConfig levelConfig = null;
		/// <summary>
		/// Set when the slideshow is launched, so a later Play press starts the level directly;
		/// cleared on deactivation.
		/// </summary>
		private bool playedIntroSlideshow = false;
		private bool skipIntroSlideshow = false;

		/// <summary>
		/// Must be filled, for example by SetupLevel or CopyFrom, before the menu is activated,
		/// because Activated reads LevelFilename from it.
		/// </summary>
		private CLevelDetails levelDetails = new CLevelDetails();
		public CLevelDetails LevelDetails { get { return levelDetails; } }

		public CLevelIntroduction(CLevelIntroductionConfig menuConfig)
			: base(menuConfig)
		{
			this.menuConfig = menuConfig;
			Init();
		}

		private void Init()
		{
			Background = menuConfig.cBackground;

			AddMenuItem(menuConfig.cPlay);
			menuConfig.cPlay.Position = (Point)menuConfig.PlayPosition;
			menuConfig.cPlay.Action += new CButtonMenuItem.ActionHandler(OnPlayPressed);

			// If we are testing a level we can't let them back
			if (CGame.Instance.GameConfig.TestLevel == null)
			{
				AddMenuItem(menuConfig.cBack);
				menuConfig.cBack.Position = (Point)menuConfig.BackPosition;
				menuConfig.cBack.Action += new CButtonMenuItem.ActionHandler(OnBackPressed);
			}

			menuConfig.cTotalCavemenImage.Position = (Point)menuConfig.TotalCavemenImagePosition;
			AddMenuItem(menuConfig.cTotalCavemenImage);

			menuConfig.cMustSurviveImage.Position = (Point)menuConfig.MustSurviveImagePosition;
			AddMenuItem(menuConfig.cMustSurviveImage);

			menuConfig.cTotalCavemen.Position = (Point)menuConfig.TotalCavemenPosition;
			AddMenuItem(menuConfig.cTotalCavemen);

			menuConfig.cMustSurvive.Position = (Point)menuConfig.MustSurvivePosition;
			AddMenuItem(menuConfig.cMustSurvive);

			menuConfig.cLevelName.Position = (Point)menuConfig.LevelNamePosition;
			AddMenuItem(menuConfig.cLevelName);

			// I know this looks weird but it's so we can use it to measure a basic string
			menuConfig.cLevelName.Text = "I";
			// Copy it as we aren't going to modify the Y co-ord
			Point wrapPosition = menuConfig.cLevelName.Position;
			// The wrap label sits one line below the name label, using the height measured with
			// the single-character text.
			wrapPosition.Y += menuConfig.cLevelName.Size.Height;
			menuConfig.cLevelNameWrap.Position = wrapPosition;
			AddMenuItem(menuConfig.cLevelNameWrap);
			menuConfig.cLevelNameWrap.Text = "";

			// Cleared so that nothing shows until Activated sets the real name.
			menuConfig.cLevelName.Text = "";

			menuConfig.cArea.Position = (Point)menuConfig.AreaPosition;
			AddMenuItem(menuConfig.cArea);
		}

		internal override void Activated()
		{
			levelConfig = CGame.Instance.ResourceManager.GetLevelConfigUnmanagedChecked(levelDetails.LevelFilename);

			// The area line is blank when either number is below 1, such as the default -1.
			// Otherwise the 1-based area number indexes Areas; area 2 and level 3 read
			// Areas[1].AreaName followed by ", Level 3".
			if (levelDetails.LevelNumber < 1 || levelDetails.LevelAreaNumber < 1)
			{
				menuConfig.cArea.Text = null;
			}
			else
			{
				menuConfig.cArea.Text = CGame.Instance.Campaign.Areas[levelDetails.LevelAreaNumber - 1].AreaName + ", Level " + levelDetails.LevelNumber;
			}

			// The name is wrapped and centred across the full width of the menu camera.
			SetTextWrap(menuConfig.cLevelName, menuConfig.cLevelNameWrap, levelConfig.LevelName, CMenuSystem.Instance.MenuCamera.Width, true);

			menuConfig.cMustSurvive.Text = levelConfig.Survivors.ToString();
			menuConfig.cTotalCavemen.Text = levelConfig.TotalCavemen.ToString();

			// Play starts highlighted, so it is the selected item when the screen opens.
			menuConfig.cPlay.SetState(CButtonMenuItem.State.Highlighted);

			base.Activated();
		}

		internal override void Deactivated()
		{
			playedIntroSlideshow = false;
			skipIntroSlideshow = false;

			base.Deactivated();
		}

		private void OnPlayPressed(CButtonMenuItem item)
		{
			if (levelConfig.Intro != null && !playedIntroSlideshow && !skipIntroSlideshow)
			{
				// Play intro slideshow
				CMenuSystem.Instance.DrawHourGlass();
				CSlide[] slides = CGame.Instance.ResourceManager.GetSlideArray(levelConfig.Intro, null);

				CSlideshow menu = CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance;
				// OnSlideshowEnd removes this handler again, so repeated plays do not stack
				// subscriptions.
				menu.SlideshowEnd += new CSlideshow.SlideshowEndHandler(OnSlideshowEnd);
				menu.Slides = slides;
				menu.SetAsCurrentMenu();

				playedIntroSlideshow = true;
			}
			else
			{
				// Start the level
				CMenuSystem.Instance.StartLevel(levelDetails);
			}
		}

		private void OnBackPressed(CButtonMenuItem item)
		{
			// Back only acts outside level testing, matching Init, which adds the Back button only
			// in that case.
			if (CGame.Instance.GameConfig.TestLevel == null)
			{
				CMenuSystem.Instance.ActivateLastLevelSelectMenu();
			}
		}

		/// <summary>
		/// The end condition is ignored: however the slideshow ends, its slides are released, this
		/// handler is unsubscribed and the level starts.
		/// </summary>
		private void OnSlideshowEnd(CSlideshow.SlideshowEndCondition condition)
		{
			CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance.Slides = null;
			CMenuSystem.Instance.GlobalMenuRegistry.SlideshowMenuInstance.SlideshowEnd -= new CSlideshow.SlideshowEndHandler(OnSlideshowEnd);
			CMenuSystem.Instance.StartLevel(levelDetails);
		}

		/// <summary>
		/// Puts the whole text in label1 to measure it, and splits it only if it is wider than
		/// maxWidth. The split point is the smaller of half the length and the number of characters
		/// that fit. For example, 23 characters measuring 230 px with maxWidth 160 give 10 px each,
		/// 16 characters fit, and the split point is min(11, 16) = 11.
		/// </summary>
		public static void SetTextWrap(CLabelMenuItem label1, CLabelMenuItem label2, string text, int maxWidth, bool centre)
		{
			label1.Text = text;

			if (text.Length > 0)
			{
				if (label1.Size.Width > maxWidth)
				{
					// Do we need to wrap it?
					// Character width
					float charWidth = (float)label1.Size.Width / (float)text.Length;
					// Number of characters we can fit in
					int wrapPoint = Math.Min(text.Length / 2, (int)(maxWidth / charWidth));

					string firstLine = "";
					string secondLine = "";

					// The search for a space uses IndexOfBackward first and falls back to
					// string.IndexOf forward if that returns -1. For "Into the Deep Dark Cave"
					// with a split point of 11, a space found at 8 gives the lines "Into the" and
					// "Deep Dark Cave".
					int nextSpace = CStringHelper.IndexOfBackward(text, ' ', wrapPoint);

					if (nextSpace == -1)
					{
						nextSpace = text.IndexOf(' ', wrapPoint);
					}

					// With no space, the text is cut at the split point; if the split point is 0,
					// everything stays on the first line.
					if (nextSpace == -1)
					{
						// No next space
						if (wrapPoint > 0)
						{
							firstLine = text.Substring(0, wrapPoint);
							secondLine = text.Substring(wrapPoint);
						}
						else
						{
							firstLine = text;
							secondLine = "";
						}
					}
					else
					{
						// The space itself is dropped from both lines. A space at index 0 would
						// leave the first line empty, so the whole text stays on the first line
						// instead.
						if (nextSpace > 0)
						{
							firstLine = text.Substring(0, nextSpace);
							if (text.Length > nextSpace + 1)
							{
								secondLine = text.Substring(nextSpace + 1);
							}
							else
							{
								secondLine = "";
							}
						}
						else
						{
							firstLine = text;
							secondLine = "";
						}
					}

					label1.Text = firstLine;
					label2.Text = secondLine;
				}
				else
				{
					label2.Text = "";
				}
			}
			else
			{
				label2.Text = "";
			}

			// Centres each label within maxWidth; a width of 200 in 640 gives X 220. Y positions
			// are kept.
			if (centre)
			{
				label1.Position = new Point((maxWidth - label1.Size.Width) / 2, label1.Position.Y);
				label2.Position = new Point((maxWidth - label2.Size.Width) / 2, label2.Position.Y);
			}
		}
	}

	/// <summary>
	/// Follows the same load, register and create pattern as the list menu config, for the level
	/// introduction screen.
	/// </summary>
	public class CLevelIntroductionConfig : CMenuConfig
	{
		public string Background = null;
		public string Play = null;
		public CPoint PlayPosition;
		public string Back = null;
		public CPoint BackPosition;
		public string TotalCavemenImage = null;
		public CPoint TotalCavemenImagePosition;
		public string MustSurviveImage = null;
		public CPoint MustSurviveImagePosition;
		public string TotalCavemen = null;
		public CPoint TotalCavemenPosition;
		public string MustSurvive = null;
		public CPoint MustSurvivePosition;
		public string LevelName = null;
		public CPoint LevelNamePosition;
		public string Area = null;
		public CPoint AreaPosition;

		internal CBitmap cBackground = null;
		internal CBitmapButton cPlay = null;
		internal CBitmapButton cBack = null;
		internal CImageMenuItem cTotalCavemenImage = null;
		internal CImageMenuItem cMustSurviveImage = null;
		internal CLabelMenuItem cTotalCavemen = null;
		internal CLabelMenuItem cMustSurvive = null;
		internal CLabelMenuItem cLevelName = null;
		internal CLabelMenuItem cLevelNameWrap = null;
		internal CLabelMenuItem cArea = null;

		public static void SaveDefault(string filename)
		{
			CLevelIntroductionConfig config = new CLevelIntroductionConfig();

			config.Background = "Background.bmp";

			config.Play = "Play.xml.txt";
			config.PlayPosition = new CPoint(0, 0);

			config.Back = "Back.xml.txt";
			config.BackPosition = new CPoint(0, 0);

			config.TotalCavemenImage = "TotalCavemenImage.bmp";
			config.TotalCavemenImagePosition = new CPoint(0, 0);

			config.MustSurviveImage = "MustSurviveImage.bmp";
			config.MustSurviveImagePosition = new CPoint(0, 0);

			config.TotalCavemen = "TotalCavemen.xml.txt";
			config.TotalCavemenPosition = new CPoint(0, 0);

			config.MustSurvive = "MustSurvive.xml.txt";
			config.MustSurvivePosition = new CPoint(0, 0);

			config.LevelName = "LevelName.xml.txt";
			config.LevelNamePosition = new CPoint(0, 0);

			config.Area = "Area.xml.txt";
			config.AreaPosition = new CPoint(0, 0);

			SimpleXmlSerializer.Serialize(config, filename);
		}

		public override CMenu CreateMenu()
		{
			return new CLevelIntroduction(this);
		}

		internal override void CacheResources(CResourceManager resourceManager)
		{
			if (Background != null)
			{
				cBackground = resourceManager.GetMenuBitmap(Background);
			}

			if (Play != null)
			{
				cPlay = (CBitmapButton)resourceManager.GetMenuItemConfig(Play).CreateMenuItem();
				cPlay.UseAutoTransparency = true;
			}

			if (Back != null)
			{
				cBack = (CBitmapButton)resourceManager.GetMenuItemConfig(Back).CreateMenuItem();
				cBack.UseAutoTransparency = true;
			}

			if (TotalCavemenImage != null)
			{
				cTotalCavemenImage = new CImageMenuItem(resourceManager.GetMenuBitmap(TotalCavemenImage));
				cTotalCavemenImage.UseAutoTransparency = true;
			}

			if (MustSurviveImage != null)
			{
				cMustSurviveImage = new CImageMenuItem(resourceManager.GetMenuBitmap(MustSurviveImage));
				cMustSurviveImage.UseAutoTransparency = true;
			}

			if (TotalCavemen != null)
			{
				cTotalCavemen = (CLabelMenuItem)resourceManager.GetMenuItemConfig(TotalCavemen).CreateMenuItem();
			}

			if (MustSurvive != null)
			{
				cMustSurvive = (CLabelMenuItem)resourceManager.GetMenuItemConfig(MustSurvive).CreateMenuItem();
			}

			if (LevelName != null)
			{
				CMenuItemConfig levelNameConfig = resourceManager.GetMenuItemConfig(LevelName);
				cLevelName = levelNameConfig.CreateMenuItem() as CLabelMenuItem;
				// Both name labels come from one config, so they share style; only cLevelName's
				// config is registered in AddCachedResources.
				cLevelNameWrap = levelNameConfig.CreateMenuItem() as CLabelMenuItem;
			}

			if (Area != null)
			{
				cArea = (CLabelMenuItem)resourceManager.GetMenuItemConfig(Area).CreateMenuItem();
			}
		}

		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			if (cBackground != null)
			{
				resourceManager.AddUniqueMenuBitmap(Background, cBackground);
			}

			if (cPlay != null)
			{
				resourceManager.AddUniqueMenuItemConfig(Play, cPlay.MenuItemConfigRef);
			}

			if (cBack != null)
			{
				resourceManager.AddUniqueMenuItemConfig(Back, cBack.MenuItemConfigRef);
			}

			if (cTotalCavemenImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(TotalCavemenImage, cTotalCavemenImage.Image);
			}

			if (cMustSurviveImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(MustSurviveImage, cMustSurviveImage.Image);
			}

			if (cTotalCavemen != null)
			{
				resourceManager.AddUniqueMenuItemConfig(TotalCavemen, cTotalCavemen.MenuItemConfigRef);
			}

			if (cMustSurvive != null)
			{
				resourceManager.AddUniqueMenuItemConfig(MustSurvive, cMustSurvive.MenuItemConfigRef);
			}

			if (cLevelName != null)
			{
				resourceManager.AddUniqueMenuItemConfig(LevelName, cLevelName.MenuItemConfigRef);
			}

			if (cArea != null)
			{
				resourceManager.AddUniqueMenuItemConfig(Area, cArea.MenuItemConfigRef);
			}
		}
	}

	/// <summary>
	/// Identifies a level by 1-based area and level numbers plus its filename. The -1 defaults make
	/// the introduction leave the area line blank.
	/// </summary>
	public class CLevelDetails
	{
		public int LevelAreaNumber = -1; // 1 is first
		public int LevelNumber = -1; // 1 is first
		public string LevelFilename = null;
		public bool CurrentLevel = false;

		public void SetupLevel(int levelAreaNo, int levelNo, string filename, bool current)
		{
			LevelAreaNumber = levelAreaNo;
			LevelNumber = levelNo;
			LevelFilename = filename;
			CurrentLevel = current;
		}

		/// <summary>
		/// Copies all four fields, so this instance can be changed without affecting the source.
		/// </summary>
		public void CopyFrom(CLevelDetails other)
		{
			CurrentLevel = other.CurrentLevel;
			LevelAreaNumber = other.LevelAreaNumber;
			LevelFilename = other.LevelFilename;
			LevelNumber = other.LevelNumber;
		}

		public void SetupLevelFromCGame()
		{
			CGame game = CGame.Instance;

			// The game's 0-based campaign indices become 1-based numbers here, and the level is
			// marked as the current one.
			LevelAreaNumber = game.CampaignAreaIndex + 1;
			LevelNumber = game.CampaignLevelIndex + 1;
			LevelFilename = game.GetCurrentCampaignLevelFilename();
			CurrentLevel = true;
		}
	}
}
