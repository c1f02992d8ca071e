using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Cavemen;
using Cavemen.Engine;
using Xunit;

/// <summary>
/// The menus around play, driven through the game's own menus by pressing buttons at the
/// positions the menu data gives them.
/// </summary>
public class MenusTests
{
	static string ProfilePath { get { return Kernel.GetFullPath(CGame.PLAYER_PROFILE_FILE); } }

	static void WriteProfile(int area, int level)
	{
		File.WriteAllText(ProfilePath, "<t n=\"Cavemen.CPlayerProfileConfig\"><m f=\"ActiveCampaigns\"><t n=\"Cavemen.CPlayerCampaignProgress[]\" s=\"1\"><i><t n=\"Cavemen.CPlayerCampaignProgress\">" +
			"<m f=\"GUID\">5f0c2b9e-8d47-4a13-b6e1-c93a7f2d4b08</m><m f=\"CurrentArea\">" + area + "</m><m f=\"CurrentLevel\">" + level + "</m></t></i></t></m></t>");
	}

	static CPlayerProfileConfig ReadProfile()
	{
		return (CPlayerProfileConfig)SimpleXmlSerializer.Deserialize(ProfilePath);
	}

	static CMenu Active { get { return CMenuSystem.Instance.ActiveMenu; } }

	/// <summary>A step that waits for a menu of type T, then presses its button at (x, y). A
	/// bitmap button acts a few frames later, when its pressed animation ends.</summary>
	static Func<bool> On<T>(int x, int y) where T : CMenu
	{
		return delegate
		{
			if (!(Active is T))
				return false;
			Active.GetButtonMenuItemAt(new Point(x, y)).CurrentState = CButtonMenuItem.State.Pressed;
			return true;
		};
	}

	/// <summary>The list row that shows the given text.</summary>
	static CButtonMenuItem Row(string text)
	{
		for (int y = 68; y < 260; y++)
		{
			CTextButton row = Active.GetButtonMenuItemAt(new Point(40, y)) as CTextButton;
			if (row != null && row.Text == text)
				return row;
		}
		throw new InvalidOperationException("no row " + text);
	}

	static bool RowOpen(string text)
	{
		return Row(text).CurrentState != CButtonMenuItem.State.Disabled;
	}

	static bool PressRow(string text)
	{
		Row(text).CurrentState = CButtonMenuItem.State.Pressed;
		return true;
	}

	static CLevelResult result;

	/// <summary>Wins the running level with everyone, Ugg included. The world hides its result
	/// during play, so Run takes the one object it keeps at the main menu.</summary>
	static bool Win()
	{
		if (!CWorld.Instance.IsActive)
			return false;
		result.TotalSurvived = 10;
		result.UggSurvived = true;
		CWorld.Instance.Deactivate();
		return true;
	}

	/// <summary>One step a tick from the main menu on; a step that returns false is tried again on
	/// the next tick. Returns how many steps were done.</summary>
	static int Run(params Func<bool>[] steps)
	{
		int step = 0;
		GameRunner.RunUntil(new string[0], delegate
		{
			if (step == 0 && !(Active is CMainMenu))
				return false;
			result = CWorld.Instance.LevelResult ?? result;
			if (steps[step]())
				step++;
			return step == steps.Length;
		});
		return step;
	}

	[Fact]
	public void ReplayListsWhatWasReachedAndLeadsToTheIntroduction()
	{
		WriteProfile(0, 0);
		bool cavesOpen = true, valleyOpen = false, secondLevelOpen = true;

		Assert.Equal(4, Run(
			On<CMainMenu>(65, 105),
			delegate { if (!(Active is CGenericListMenu)) return false; cavesOpen = RowOpen("The Caves"); valleyOpen = RowOpen("The Valley"); return PressRow("The Valley"); },
			delegate { secondLevelOpen = RowOpen("Cliffs and Chasms"); return PressRow("First Steps"); },
			delegate { return Active is CLevelIntroduction; }));

		Assert.True(valleyOpen);
		Assert.False(cavesOpen);
		Assert.False(secondLevelOpen);
		CLevelDetails details = CMenuSystem.Instance.GlobalMenuRegistry.LevelIntroductionMenuInstance.LevelDetails;
		Assert.Equal("Level1.xml", details.LevelFilename);
		Assert.True(details.CurrentLevel);
	}

	[Fact]
	public void IntroPlaysBeforeTheLevelAndOutroAfterAWin()
	{
		WriteProfile(0, 1);
		bool lastAfterNext = false, firstAfterBack = false;
		int outroSlides = -1;

		// Back, Skip and Next sit at x 10, 90 and 170; a hidden one is not found.
		Assert.Equal(7, Run(
			On<CMainMenu>(65, 75),
			On<CLevelIntroduction>(65, 235),
			On<CSlideshow>(175, 297),
			delegate { lastAfterNext = Showing(15, 297) && !Showing(175, 297); return On<CSlideshow>(15, 297)(); },
			delegate { firstAfterBack = !Showing(15, 297) && Showing(175, 297); return On<CSlideshow>(95, 297)(); },
			Win,
			delegate { CSlideshow outro = Active as CSlideshow; if (outro == null) return false; outroSlides = outro.Slides.Length; return On<CSlideshow>(95, 297)(); }));

		Assert.True(lastAfterNext);
		Assert.True(firstAfterBack);
		Assert.Equal(1, outroSlides);
	}

	static bool Showing(int x, int y)
	{
		return Active.GetButtonMenuItemAt(new Point(x, y)) != null;
	}

	[Fact]
	public void WinningTheLastLevelEndsInTheCreditsAndCompletesTheCampaign()
	{
		WriteProfile(1, 0);
		bool savedCompleted = false, cavesOpen = false;

		Assert.Equal(7, Run(
			On<CMainMenu>(65, 75),
			On<CLevelIntroduction>(65, 235),
			Win,
			On<CLevelSummary>(65, 210),
			delegate { savedCompleted = Active is CCredits && ReadProfile().ActiveCampaigns[0].Completed; return On<CCredits>(65, 285)(); },
			On<CMainMenu>(65, 105),
			delegate { if (!(Active is CGenericListMenu)) return false; cavesOpen = RowOpen("The Caves"); return true; }));

		Assert.True(savedCompleted);
		Assert.True(cavesOpen);
	}

	[Fact]
	public void OptionsVolumeUpReachesTheSoundSystemAndTheNextStart()
	{
		File.Delete(ProfilePath);
		int volume = -1, nextStartVolume = -1;

		Assert.Equal(3, Run(
			On<CMainMenu>(65, 195),
			On<COptionsMenu>(180, 113),
			delegate { volume = CGame.Instance.SoundSystem.MusicVolume; return volume != 32; }));
		Assert.Equal(1, Run(delegate { nextStartVolume = CGame.Instance.SoundSystem.MusicVolume; return true; }));

		Assert.Equal(38, volume);
		Assert.Equal(38, nextStartVolume);
		Assert.Equal(6, ReadProfile().SoundOptions.MusicVolume);
	}

	[Fact]
	public void CreditsLeadBackToTheMainMenuWhoseExitEndsTheGameAndSavesTheProfile()
	{
		File.Delete(ProfilePath);
		Stopwatch watch = Stopwatch.StartNew();

		// The last step never reports done, so only Exit can end the game before the runner's
		// minute is up.
		Assert.Equal(3, Run(
			On<CMainMenu>(65, 225),
			On<CCredits>(65, 285),
			On<CMainMenu>(65, 255),
			delegate { return false; }));

		Assert.True(watch.Elapsed.TotalSeconds < 30);
		Assert.True(File.Exists(ProfilePath));
	}
}
