/*
 * Checks the level result rule for moving on, the level and area advance order over the shipped
 * default campaign, and that ground survives a resize of the collision area.
 */
using System.Drawing;
using System.IO;
using Cavemen;
using Cavemen.Engine;
using Xunit;

public class PlayRulesTests
{
	[Fact]
	public void EnoughSavedMovesOnOnlyWithUggAmongThemWhenHeIsThere()
	{
		CLevelResult result = new CLevelResult();
		// All five required survivors are saved, which is enough while Ugg is not present.
		result.TotalMustSurvive = 5;
		result.TotalSurvived = 5;
		Assert.True(result.CanMoveOn());

		// With Ugg present, his survival is also needed.
		result.UggPresent = true;
		Assert.False(result.CanMoveOn());
		result.UggSurvived = true;
		Assert.True(result.CanMoveOn());

		result.TotalSurvived = 4;
		Assert.False(result.CanMoveOn());
	}

	[Fact]
	public void LevelsAdvanceAcrossAreasAndWrapAtTheEndOfTheCampaign()
	{
		// Deleting the profile starts the default campaign at area 0, level 0, which the index
		// checks below rely on.
		File.Delete(Kernel.GetFullPath("Core/Profile.xml"));
		Assert.True(GameRunner.RunUntil(new string[0], delegate { return CMenuSystem.Instance.ActiveMenu is CMainMenu; }));
		CGame game = CGame.Instance;

		// The default campaign: The Valley (Level1, Level2), The Caves (Level3).
		CLevelDetails details = new CLevelDetails();
		details.SetupLevel(1, 2, "Level2.xml", false);
		// From area 1, level 2, the next level is the first of area 2; after the last level it
		// wraps back to area 1, level 1.
		game.AdvanceLevel(details);
		Assert.Equal(new object[] { 2, 1, "Level3.xml", false }, new object[] { details.LevelAreaNumber, details.LevelNumber, details.LevelFilename, details.CurrentLevel });
		game.AdvanceLevel(details);
		Assert.Equal(new object[] { 1, 1, "Level1.xml", true }, new object[] { details.LevelAreaNumber, details.LevelNumber, details.LevelFilename, details.CurrentLevel });

		// Indices go 0,0 to 0,1 and then to 1,0, the first level of the second area.
		game.IncrementCurrentLevel();
		game.IncrementCurrentLevel();
		Assert.Equal(new int[] { 1, 0 }, new int[] { game.CampaignAreaIndex, game.CampaignLevelIndex });
		Assert.False(game.CampaignCompleted);
		// A third step past the last level wraps to 0,0 and marks the campaign completed.
		game.IncrementCurrentLevel();
		Assert.Equal(new int[] { 0, 0 }, new int[] { game.CampaignAreaIndex, game.CampaignLevelIndex });
		Assert.True(game.CampaignCompleted);
	}

	[Fact]
	public void GroundKeptWhenTheCollisionAreaGrows()
	{
		BitSurface floor = new BitSurface(new Size(8, 8));
		// The whole 8x8 floor is set, so (5,5) is ground before the resize.
		floor.FillRect(new Rectangle(0, 0, 8, 8), true, BitSurface.SET);
		CCollisionSystem collision = new CCollisionSystem(new Size(8, 8));
		collision.AddGroundSurface(floor, Point.Empty, false);
		collision.UpdateCache();
		// A second, empty surface is added and the cache rebuilt before the area grows.
		collision.AddGroundSurface(new BitSurface(new Size(2, 2)), Point.Empty, false);
		collision.UpdateCache();

		collision.Size = new Size(16, 16);
		Assert.True(collision.ScanGroundSurface(new Rectangle(5, 5, 1, 1), true));
	}
}
