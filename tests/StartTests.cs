/*
 * Checks startup parameters from the settings file and command line, the fallbacks for bad values,
 * and that the game starts to the main menu.
 */
using System.Drawing;
using System.Windows.Forms;
using Cavemen;
using Xunit;

public class StartTests
{
	[Fact]
	public void SettingsFileGivesDefaultsAndCommandLineOverridesThem()
	{
		// Only the screen size comes from the command line; the other values are the settings-file
		// defaults.
		StartupParameters parameters = Program.ReadStartupParameters(new string[] { "-screensize", "320x240" });

		Assert.False(parameters.Fullscreen);
		Assert.True(parameters.Border);
		Assert.Equal(50f, parameters.GameCameraScrollSpeed);
		Assert.Equal(new Size(320, 240), parameters.ScreenSize);
	}

	[Fact]
	public void UnparsableValuesFallBack()
	{
		StartupParameters parameters = new StartupParameters();
		// Each value fails to parse, and -fullscreen comes last with nothing after it.
		parameters.DecodeCommandLine(new string[] { "-screensize", "big", "-border", "yes", "-gamecamerascrollspeed", "fast", "-fullscreen" });

		// The unparsable size leaves 240x320, and the other options stay at their defaults.
		Assert.Equal(new Size(240, 320), parameters.ScreenSize);
		Assert.False(parameters.Border);
		Assert.Equal(0f, parameters.GameCameraScrollSpeed);
		Assert.False(parameters.Fullscreen);
	}

	[Fact]
	public void GameStartsToTheMainMenu()
	{
		Assert.True(GameRunner.RunUntil(new string[0], delegate { return CMenuSystem.Instance.ActiveMenu is CMainMenu; }));
	}
}
