using Cavemen;
using Xunit;

public class MenusRulesTests
{
	[Fact]
	public void VolumeStepsHoldAtOneAndTenAndMapOntoZeroToSixtyFour()
	{
		CSoundSystem sound = new CSoundSystem();
		CUserSoundOptions options = new CUserSoundOptions();
		options.MusicOn = false;
		options.SoundOn = false;
		options.MusicVolume = 10;
		options.SoundVolume = 1;

		options.IncVolume(true, sound);
		options.DecVolume(false, sound);
		options.UpdateSoundSystem(sound);
		Assert.Equal(10, options.MusicVolume);
		Assert.Equal(1, options.SoundVolume);
		Assert.Equal(64, sound.MusicVolume);
		Assert.Equal(6, sound.MenuVolume);
		Assert.Equal(6, sound.GameVolume);

		options.DecVolume(true, sound);
		options.IncVolume(false, sound);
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

		Assert.Same(first, profile.FindOrAddCampaignProgress("Renamed", "guid-1"));
		Assert.Equal("First", first.Name);
		Assert.Equal(2, first.CurrentLevel);
		Assert.Equal(new CPlayerCampaignProgress[] { first, second }, profile.ActiveCampaigns);
		Assert.Equal(0, second.CurrentArea);
	}
}
