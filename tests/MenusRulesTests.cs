/*
 * Checks user sound options, campaign progress lookup in the player profile, and menu edge cases
 * run inside a started game. The volume steps map onto the sound system scale, and Inc/Dec push
 * the new value to the sound system themselves.
 */
using System.Drawing;
using Cavemen;
using Xunit;

public class MenusRulesTests
{
	[Fact]
	public void VolumeStepsHoldAtOneAndTenAndMapOntoZeroToSixtyFour()
	{
		CSoundSystem sound = new CSoundSystem();
		CUserSoundOptions options = new CUserSoundOptions();
		// Music and sound are switched off, yet the volumes still reach the sound system.
		options.MusicOn = false;
		options.SoundOn = false;
		options.MusicVolume = 10;
		options.SoundVolume = 1;

		// Music already at 10 and sound already at 1 stay there.
		options.IncVolume(true, sound);
		options.DecVolume(false, sound);
		options.UpdateSoundSystem(sound);
		Assert.Equal(10, options.MusicVolume);
		Assert.Equal(1, options.SoundVolume);
		// The expected values fit step * 64 / 10 rounded down: 10 gives 64 and 1 gives 6.
		Assert.Equal(64, sound.MusicVolume);
		Assert.Equal(6, sound.MenuVolume);
		Assert.Equal(6, sound.GameVolume);

		options.DecVolume(true, sound);
		options.IncVolume(false, sound);
		// No UpdateSoundSystem call here: music 9 gives 57 and sound 2 gives 12, so Inc/Dec update
		// the sound system directly.
		Assert.Equal(57, sound.MusicVolume);
		Assert.Equal(12, sound.MenuVolume);
	}

	[Fact]
	public void CampaignProgressIsFoundByGuidOrAddedAtTheEnd()
	{
		CPlayerProfileConfig profile = new CPlayerProfileConfig();
		CPlayerCampaignProgress first = profile.FindOrAddCampaignProgress("First", "guid-1");
		first.CurrentLevel = 2;

		CPlayerCampaignProgress second = profile.FindOrAddCampaignProgress("Second", "guid-2");

		// Lookup is by GUID alone: a different name returns the same entry and leaves its name and
		// level unchanged.
		Assert.Same(first, profile.FindOrAddCampaignProgress("Renamed", "guid-1"));
		Assert.Equal("First", first.Name);
		Assert.Equal(2, first.CurrentLevel);
		// New entries are appended in the order they were first asked for.
		Assert.Equal(new CPlayerCampaignProgress[] { first, second }, profile.ActiveCampaigns);
		Assert.Equal(0, second.CurrentArea);
	}

	[Fact]
	public void MenusTakeAShorterListAClearedHighlightAndNoProgressItems()
	{
		// Runs once inside the game when the main menu is active: clearing items leaves no button
		// at Play's point, a list shortened after scrolling shows its first item in the top row,
		// and a loading menu with no progress items accepts a progress update.
		Assert.True(GameRunner.RunUntil(new string[0], delegate
		{
			CMenu main = CMenuSystem.Instance.ActiveMenu;
			if (!(main is CMainMenu))
				return false;

			// Play is highlighted on the main menu.
			main.ClearMenuItems();
			Assert.Null(main.GetButtonMenuItemAt(new Point(114, 73)));

			CGenericListMenu list = CMenuSystem.Instance.GlobalMenuRegistry.GenericListMenuInstance;
			list.Items = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
			list.SetAsCurrentMenu();
			list.ScrollDown(3);
			list.Items = new string[] { "First", "Second" };
			Assert.Equal("First", ((CTextButton)list.GetButtonMenuItemAt(new Point(40, 69))).Text);

			CLoadingMenuConfig config = new CLoadingMenuConfig();
			config.ProgressImagePosition = new CPoint(0, 0);
			config.ProgressTextPosition = new CPoint(0, 0);
			((CLoadingMenu)config.CreateMenu()).UpdateProgress(0.5f, "Loading");
			return true;
		}));
	}
}
