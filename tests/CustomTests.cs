/*
 * Drives the running game through its own menus with timed taps to check custom levels, custom
 * campaigns, the TestLevel and TestMenu start options and an alternate render target, plus two
 * static rules. Each scenario first builds pak archives or loose data folders under the game root
 * from the shipped data folders. It then hands GameRunner.RunUntil a predicate built by Steps,
 * which calls one step delegate per tick until that step taps through Tap<T>. Steps also record
 * what the active menu or resource manager shows, and those values are asserted only after
 * RunUntil returns. The created folders are deleted in finally blocks, so a failed run leaves no
 * custom content behind for later tests that share the game root and profile file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Cavemen;
using Cavemen.Engine;
using Xunit;

/// <summary>
/// Custom levels, custom campaigns and the host entries, played through the game's own menus.
/// The paks are packed at test time from the shipped data/ folders.
/// </summary>
public class CustomTests
{
	// Taps on the 240x320 screen, where the shipped menus put their buttons.
	static readonly Point MainPlay = new Point(114, 73), MainCustomCampaign = new Point(114, 128),
		MainCustomLevel = new Point(114, 155), CampaignBack = new Point(114, 128),
		ListFirst = new Point(40, 69), ListSecond = new Point(40, 90), ListBack = new Point(114, 273),
		IntroPlay = new Point(114, 219), IntroBack = new Point(114, 248),
		GameMenuButton = new Point(152, 222), GameMenuMainMenu = new Point(114, 150),
		SlideSkip = new Point(114, 275);

	/// <summary>
	/// {0} fills only the major number, with minor and platform fixed at 0; MakePak writes 1 and
	/// the first test writes 2 to build a pak the game must leave out of its list.
	/// </summary>
	const string VERSION = "<t n=\"Cavemen.CavemanGameVersion\"><m f=\"Major\">{0}</m><m f=\"Minor\">0</m><m f=\"Platform\">0</m></t>";

	/// <summary>
	/// Every custom folder and the profile file these tests touch sit below this root, so the tests
	/// share that state on disk.
	/// </summary>
	static string Game { get { return Kernel.GetRootDirectory(); } }

	[Fact]
	public void CustomLevelsAreListedByNameAndPlayedThenTheDefaultCampaignStillPlays()
	{
		// FreshFolder removes anything left from an earlier run, so the list holds only the paks
		// made here.
		string levels = FreshFolder(CGame.CUSTOM_LEVEL_DIRECTORY);
		MakeLevel(Path.Combine(levels, "A.pak"), "Zeta Walk");
		MakeLevel(Path.Combine(levels, "B.pak"), "Alpha Cliffs");
		// Neither Broken.pak nor Newer.pak (major version 2) may appear in the list, which the
		// assertion on listed checks.
		File.WriteAllText(Path.Combine(levels, "Broken.pak"), "not a pak");
		// A unique temp folder holding only version.xml, packed into a pak with no level in it.
		string newer = Path.Combine(Path.GetTempPath(), "Cavemen Newer " + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(newer);
		File.WriteAllText(Path.Combine(newer, "version.xml"), string.Format(VERSION, 2));
		ArchiveUtility.Pack(newer, Path.Combine(levels, "Newer.pak"), "*", true);

		// Each step notes what it sees on every tick until it taps, so the last note is the one
		// seen on the menu it tapped.
		string[] listed = null;
		// Filled at three points: the introduction reached from the second list row, the one
		// reached from the first row, and the main menu after leaving play.
		string[] archives = new string[3];
		try
		{
			// The list is sorted by level name, so the second row is Zeta Walk from A.pak and the
			// first is Alpha Cliffs from B.pak, giving archives[0] = A.pak and archives[1] =
			// B.pak.
			Assert.True(GameRunner.RunUntil(new string[0], Steps(
				delegate { return Tap<CMainMenu>(MainCustomLevel); },
				delegate { listed = ListedItems(); return Tap<CGenericListMenu>(ListSecond); },
				delegate { archives[0] = Archive(); return Tap<CLevelIntroduction>(IntroBack); },
				delegate { return Tap<CGenericListMenu>(ListFirst); },
				delegate { archives[1] = Archive(); return Tap<CLevelIntroduction>(IntroPlay); },
				delegate { return CGame.Instance.World.IsActive && Tap<CUserInterfaceMenu>(GameMenuButton); },
				delegate { return Tap<CGameMenu>(GameMenuMainMenu); },
				// The in-game Main Menu returns to the list, whose Back reaches the main buttons.
				delegate { return Tap<CGenericListMenu>(ListBack); },
				delegate { archives[2] = CGame.Instance.ResourceManager.DataArchiveFile; return Tap<CMainMenu>(MainPlay); },
				delegate { return CMenuSystem.Instance.ActiveMenu is CLevelIntroduction; })));
		}
		finally
		{
			// Deleted even when RunUntil fails, so later tests never see these paks in the list.
			Directory.Delete(levels, true);
		}

		// The order is by level name, not file name: A.pak holds Zeta Walk, yet it comes second.
		Assert.Equal(new string[] { "Alpha Cliffs", "Zeta Walk" }, listed);
		// The last entry is read as a full path rather than through Archive(), and it must be the
		// default campaign pak again once play has returned to the main menu.
		Assert.Equal(new string[] { "A.pak", "B.pak", Kernel.GetFullPath(CGame.DEFAULT_CAMPAIGN_PAK_FILE) }, archives);
	}

	[Fact]
	public void CustomCampaignIsChosenAndPlayedWithItsOwnProgressThenBackToTheDefault()
	{
		string campaigns = FreshFolder(CGame.CUSTOM_CAMPAIGN_DIRECTORY);
		// The copied Campaign.xml gets a new name and a changed GUID prefix, so its progress is
		// stored apart from the default campaign's.
		MakePak(Path.Combine(campaigns, "Trek.pak"), delegate(string folder)
		{
			string file = Path.Combine(folder, "Campaigns", "Campaign.xml");
			File.WriteAllText(file, File.ReadAllText(file).Replace(">Cavemen<", ">Custom Trek<").Replace("5f0c2b9e", "0000aaaa"));
		});
		// With no profile the custom campaign starts at level 0, and the profile read at the end
		// holds only what this run wrote.
		File.Delete(Kernel.GetFullPath(CGame.PLAYER_PROFILE_FILE));

		string[] listed = null;
		// Holds the introduction's level file, the archive in play, and the campaign name with its
		// level index after leaving.
		string[] seen = new string[3];
		try
		{
			// MainCustomCampaign and CampaignBack are the same point: on the main menu of a custom
			// campaign that button leads back to the default campaign, which seen[2] records as
			// Cavemen 0.
			Assert.True(GameRunner.RunUntil(new string[0], Steps(
				delegate { return Tap<CMainMenu>(MainCustomCampaign); },
				delegate { listed = ListedItems(); return Tap<CGenericListMenu>(ListFirst); },
				delegate
				{	// A won level moves the custom campaign on by one.
					// Waits until the chosen campaign is active and the main menu is showing; the
					// single increment moves level index 0 to 1, so Play opens Level2.xml.
					if (!CGame.Instance.PlayingCustomCampaign || !(CMenuSystem.Instance.ActiveMenu is CMainMenu))
						return false;
					CGame.Instance.IncrementCurrentLevel();
					return Tap<CMainMenu>(MainPlay);
				},
				delegate { seen[0] = IntroLevel(); return Tap<CLevelIntroduction>(IntroPlay); },
				delegate { return Tap<CSlideshow>(SlideSkip); },
				delegate { seen[1] = Archive(); return CGame.Instance.World.IsActive && Tap<CUserInterfaceMenu>(GameMenuButton); },
				delegate { return Tap<CGameMenu>(GameMenuMainMenu); },
				delegate { return Tap<CMainMenu>(CampaignBack); },
				delegate { seen[2] = CGame.Instance.Campaign.CampaignName + " " + CGame.Instance.CampaignLevelIndex; return true; })));
		}
		finally
		{
			// Removes the campaign pak even when a step fails, so the custom campaign list stays
			// empty for later runs.
			Directory.Delete(campaigns, true);
		}

		Assert.Equal(new string[] { "Custom Trek" }, listed);
		Assert.Equal(new string[] { "Level2.xml", "Trek.pak", "Cavemen 0" }, seen);
		// The profile on disk keeps the custom campaign under its own name and edited GUID, with
		// CurrentLevel 1 from the one increment.
		CPlayerProfileConfig profile = (CPlayerProfileConfig)SimpleXmlSerializer.Deserialize(Kernel.GetFullPath(CGame.PLAYER_PROFILE_FILE));
		Assert.Equal(1, profile.FindOrAddCampaignProgress("Custom Trek", "0000aaaa-8d47-4a13-b6e1-c93a7f2d4b08").CurrentLevel);
	}

	[Fact]
	public void TestLevelStartsAtItsIntroductionAndPlays()
	{
		string levels = FreshFolder(CGame.CUSTOM_LEVEL_DIRECTORY);
		MakeLevel(Path.Combine(levels, "Test.pak"), "Test Walk");
		// Parameters are read as if there were no command line, then TestLevel names a pak in the
		// custom level folder; the first step checks that play starts at its introduction.
		StartupParameters parameters = Program.ReadStartupParameters(new string[0]);
		parameters.TestLevel = "Test.pak";
		string archive = null;
		try
		{
			Assert.True(GameRunner.RunUntil(parameters, Steps(
				delegate { archive = Archive(); return Tap<CLevelIntroduction>(IntroPlay); },
				delegate { return CGame.Instance.World.IsActive; })));
		}
		finally
		{
			Directory.Delete(levels, true);
		}
		Assert.Equal("Test.pak", archive);
	}

	[Fact]
	public void TestMenuIsReadFromLooseFilesUnderData()
	{
		// The loose Data folder under the game root holds a copy of the shipped Menu files, and
		// TestMenu names one of them.
		string data = FreshFolder("Data");
		CopyFolder(Shipped("Menu"), data);
		StartupParameters parameters = Program.ReadStartupParameters(new string[0]);
		parameters.TestMenu = "MainMenu.xml";
		try
		{
			Assert.True(GameRunner.RunUntil(parameters, delegate { return CMenuSystem.Instance.ActiveMenu is CMainMenu; }));
		}
		finally
		{
			Directory.Delete(data, true);
		}
	}

	[Fact]
	public void AlternateRenderTargetIsDrawnIntoAndTakesInput()
	{
		// The panel sits at 10,10 inside a slightly larger form, so it has the 240x320 size the
		// tap points assume.
		Form host = new Form();
		host.ClientSize = new Size(260, 340);
		Panel panel = new Panel();
		panel.Bounds = new Rectangle(10, 10, 240, 320);
		host.Controls.Add(panel);
		host.Show();
		StartupParameters parameters = Program.ReadStartupParameters(new string[0]);
		parameters.AlternateRenderTarget = panel;
		Control drawn = null;

		// The tap on Play reaching the level introduction shows that input on the panel is mapped
		// onto the game screen.
		Assert.True(GameRunner.RunUntil(parameters, Steps(
			delegate { drawn = CGame.Instance.RenderSystem.RenderTarget; return Tap<CMainMenu>(MainPlay); },
			delegate { return CMenuSystem.Instance.ActiveMenu is CLevelIntroduction; })));

		Assert.Same(panel, drawn);
		// Ending the game must leave the caller's panel alive; the test disposes its own form
		// afterwards.
		Assert.False(panel.IsDisposed);
		host.Dispose();
	}

	[Fact]
	public void OnlyVersionOneZeroOnThisOrAnyPlatformIsCompatible()
	{
		// Versions 1.0 on platforms 0 and -1 are accepted; platform 2, minor 1 and major 2 are
		// refused.
		Assert.True(CLevelConfig.IsCompatible(new CavemanGameVersion(1, 0, 0)));
		Assert.True(CCampaignConfig.IsCompatible(new CavemanGameVersion(1, 0, -1)));
		Assert.False(CLevelConfig.IsCompatible(new CavemanGameVersion(1, 0, 2)));
		Assert.False(CCampaignConfig.IsCompatible(new CavemanGameVersion(1, 1, 0)));
		Assert.False(CLevelConfig.IsCompatible(new CavemanGameVersion(2, 0, 0)));
	}

	[Fact]
	public void NameSortKeepsEachFileWithItsName()
	{
		string[] names = { "Zeta", "Mid", "Alpha" };
		string[] files = { "z.pak", "m.pak", "a.pak" };
		// The private static sort is reached by reflection; it sorts names ascending and moves
		// each files entry with its name.
		typeof(CGame).GetMethod("SelectionSortAscending", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { names, files });
		Assert.Equal(new string[] { "Alpha", "Mid", "Zeta" }, names);
		Assert.Equal(new string[] { "a.pak", "m.pak", "z.pak" }, files);
	}

	/// <summary>
	/// Takes the steps in turn, each returning true once it has acted; a menu takes no input in
	/// its first updates, so each step waits a moment after the game starts or the last step.
	/// </summary>
	static Func<bool> Steps(params Func<bool>[] steps)
	{
		// Index of the step still waiting to act; it is shared by every call of the returned
		// predicate.
		int next = 0;
		Stopwatch wait = null;
		return delegate
		{
			// The first call only starts the clock, so no step runs on the game's first tick.
			if (wait == null)
				wait = Stopwatch.StartNew();
			else if (wait.ElapsedMilliseconds > 300 && steps[next]())
			{
				next++;
				wait.Restart();
			}
			// True once every step has acted, which ends RunUntil.
			return next == steps.Length;
		};
	}

	/// <summary>
	/// Taps a point once a menu of type T is the active one.
	/// </summary>
	static bool Tap<T>(Point point)
	{
		// Accepts T as the active menu, or as the in-game interface menu when no other menu is
		// open, which is how the game menu button is reached during play.
		if (!(CMenuSystem.Instance.ActiveMenu is T) && !(CMenuSystem.Instance.ActiveUserInterfaceMenu is T && CMenuSystem.Instance.ActiveMenu == null))
			return false;
		GameRunner.Tap(point);
		return true;
	}

	static string[] ListedItems()
	{
		CGenericListMenu list = CMenuSystem.Instance.ActiveMenu as CGenericListMenu;
		// Null when the active menu is not a list, so a step run on the wrong menu records null.
		return list == null ? null : list.Items;
	}

	static string IntroLevel()
	{
		CLevelIntroduction intro = CMenuSystem.Instance.ActiveMenu as CLevelIntroduction;
		return intro == null ? null : intro.LevelDetails.LevelFilename;
	}

	static string Archive()
	{
		// Only the file name, so the comparisons do not depend on where the game root is.
		return Path.GetFileName(CGame.Instance.ResourceManager.DataArchiveFile);
	}

	static string FreshFolder(string name)
	{
		string folder = Path.Combine(Game, name);
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The shipped data/ folder of this checkout, found above the test's game folder.
	/// </summary>
	static string Shipped(string name)
	{
		// Walks up from the game root through each parent until data/name exists, and throws once
		// it passes the filesystem root.
		for (string dir = Game; dir != null; dir = Path.GetDirectoryName(dir))
		{
			if (Directory.Exists(Path.Combine(dir, "data", name)))
				return Path.Combine(dir, "data", name);
		}
		throw new DirectoryNotFoundException("data/" + name);
	}

	/// <summary>
	/// Packs a copy of the shipped default-campaign data, with a 1.0 version.xml, after edit has
	/// changed the copy.
	/// </summary>
	static void MakePak(string pak, Action<string> edit)
	{
		// A unique temp folder per call, so paks made in one test never share a working copy.
		string folder = Path.Combine(Path.GetTempPath(), "Cavemen Pak " + Guid.NewGuid().ToString("N"));
		CopyFolder(Shipped("Data"), folder);
		// version.xml is written before edit runs, so an edit may still change it.
		File.WriteAllText(Path.Combine(folder, "version.xml"), string.Format(VERSION, 1));
		edit(folder);
		ArchiveUtility.Pack(folder, pak, "*", true);
		// The working copy is deleted only after a successful pack; a failed pack leaves it in the
		// temp folder.
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// A custom level pak: the shipped Level1 renamed, as Levels/level.xml.
	/// </summary>
	static void MakeLevel(string pak, string levelName)
	{
		// The music GUID entry is removed, the Levels folder is emptied, and only the renamed copy
		// of Level1 is written back as level.xml.
		MakePak(pak, delegate(string folder)
		{
			string levels = Path.Combine(folder, "Levels");
			// The level names its music by filename alone, with no GUID.
			string level = File.ReadAllText(Path.Combine(levels, "Level1.xml")).Replace("First Steps", levelName)
				.Replace("<m f=\"MusicSoundSetGUID\">e7a1d2c4-9b3f-4e8a-a5c6-2f4b8d0e1a73</m>", "");
			Directory.Delete(levels, true);
			Directory.CreateDirectory(levels);
			File.WriteAllText(Path.Combine(levels, "level.xml"), level);
		});
	}

	static void CopyFolder(string from, string to)
	{
		// File.Copy throws when a target file exists, so the target must be new or empty, as
		// FreshFolder and the unique temp folders make it.
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from))
			CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
	}
}
