using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Cavemen;
using Cavemen.Engine;
using Xunit;

/// <summary>
/// The default campaign played as a new user does: taps on the menus, the interface buttons and
/// the cavemen, with the game running as Main runs it.
/// </summary>
public class PlayTests
{
	static CMenuSystem Menus { get { return CMenuSystem.Instance; } }
	static CUserInterfaceMenu Tools { get { return Menus.GlobalMenuRegistry.UserInterfaceMenuInstance; } }

	static void NewProfile()
	{
		File.Delete(Kernel.GetFullPath("Core/Profile.xml"));
	}

	/// <summary>Main menu Play, then the introduction's Play and Skip of its slides (each menu ignores its first
	/// frames' taps, so a tap repeats until taken), then fast-forward; true once the level runs.</summary>
	static bool StartFromMainMenu()
	{
		if (Menus.ActiveMenu is CMainMenu || Menus.ActiveMenu is CLevelIntroduction)
			GameRunner.Tap(Menus.ActiveMenu, "menuConfig", "cPlay");
		else if (Menus.ActiveMenu is CSlideshow)
			GameRunner.Tap(Menus.ActiveMenu, "menuConfig", "cSkip");
		else if (CGame.Instance.World.IsActive && Menus.ActiveMenu == null && !Tools.FastForward)
			GameRunner.Tap(Tools, "userInterfaceMenuConfig", "cFastForwardButton");
		return CGame.Instance.World.IsActive && Tools.FastForward;
	}

	/// <summary>Taps an ability button, then the caveman.</summary>
	static void TapAbility(Caveman caveman, string button)
	{
		GameRunner.Tap(Tools, "userInterfaceMenuConfig", button);
		GameRunner.Tap(CGame.Instance.RenderSystem.WorldToScreen(new Point(caveman.Position.X + caveman.Size.Width / 2, caveman.Position.Y + caveman.Size.Height / 2)));
	}

	static ArrayList Cavemen()
	{
		return (ArrayList)GameRunner.Field(CGame.Instance.World, "cavemenList");
	}

	[Fact]
	public void PlayFromTheMainMenuSavesCavemenAndShowsTheSummary()
	{
		NewProfile();
		Assert.True(GameRunner.RunUntil(new string[0], delegate
		{
			if (Menus.ActiveMenu is CLevelSummary) return true;
			StartFromMainMenu();
			return false;
		}));

		CLevelResult result = CGame.Instance.World.LevelResult;
		Assert.Equal(10, result.TotalSurvived);
		Assert.True(result.CanMoveOn());
		Assert.Contains("<m f=\"CurrentLevel\">1</m>", File.ReadAllText(Kernel.GetFullPath("Core/Profile.xml")));
	}

	[Fact]
	public void AbilitiesTappedOnACavemanMakeHimClimbAndTunnelThroughTheDirt()
	{
		NewProfile();
		Caveman caveman = null;
		Rectangle dirt = new Rectangle(126, 76, 1, 1);
		bool dirtAtStart = false;
		Assert.True(GameRunner.RunUntil(new string[0], delegate
		{
			if (Menus.ActiveMenu is CMainMenu)
				CGame.Instance.CampaignLevelIndex = 1;	// Level 2, as a saved profile gives it
			if (caveman == null && !StartFromMainMenu())
				return false;
			if (caveman == null)
			{
				if (Cavemen().Count == 0 || ((Caveman)Cavemen()[0]).CavemanState != Caveman.StateID.Walking)
					return false;
				caveman = (Caveman)Cavemen()[0];
				dirtAtStart = CGame.Instance.World.CollisionSystem.ScanGroundSurface(dirt, true);
				TapAbility(caveman, "cAbilityButtonClimber");
			}
			// Over the stone pillar (x 50-59), on his way to the dirt wall (x 120-149).
			if (caveman.Position.X > 70 && caveman.CavemanState == Caveman.StateID.Walking && !caveman.HasAbility(Caveman.Ability.Tunneler))
				TapAbility(caveman, "cAbilityButtonTunneler");
			return caveman.CavemanState == Caveman.StateID.Tunneling && !CGame.Instance.World.CollisionSystem.ScanGroundSurface(dirt, true);
		}));

		Assert.True(dirtAtStart);
		Assert.True(caveman.HasAbility(Caveman.Ability.Climber));
		Assert.Equal(7, Tools.GetAbilityCount(Caveman.Ability.Climber));
		Assert.Equal(1, Tools.GetAbilityCount(Caveman.Ability.Tunneler));
		// Refusals: a held ability, a flag value, and one the tunneling state does not allow.
		Assert.False(caveman.CanAssignAbility(Caveman.Ability.Climber));
		Assert.False(caveman.CanAssignAbility(Caveman.Ability.QueryActive));
		Assert.False(caveman.CanAssignAbility(Caveman.Ability.SlingShotter));
		Assert.True(caveman.CanAssignAbility(Caveman.Ability.Blocker));
	}

	[Fact]
	public void InGameMenuRestartEndsTheTryAndMainMenuLeavesTheLevel()
	{
		NewProfile();
		int step = 0;
		bool failedTry = false;
		Assert.True(GameRunner.RunUntil(new string[0], delegate
		{
			if (step < 3) { step = StartFromMainMenu() ? 3 : 0; return false; }
			if ((step == 3 && Cavemen().Count > 0) || step == 5)
			{
				if (Menus.ActiveMenu is CGameMenu)
				{
					GameRunner.Tap(Menus.ActiveMenu, "gameMenuConfig", step == 3 ? "cRestartButton" : "cMainMenuButton");
					step++;
				}
				else if (Menus.ActiveMenu == null)
					GameRunner.Tap(Tools, "userInterfaceMenuConfig", "cMenuButton");
			}
			else if (step == 4 && Menus.ActiveMenu is CLevelSummary)
			{
				failedTry = !CGame.Instance.World.LevelResult.CanMoveOn();
				GameRunner.Tap(Menus.ActiveMenu, "menuConfig", "cReplay");
			}
			else if (step == 4 && CGame.Instance.World.IsActive && failedTry)
				step = 5;
			return step == 6 && Menus.ActiveMenu is CMainMenu && !CGame.Instance.World.IsActive;
		}));
		Assert.True(failedTry);
	}
}
