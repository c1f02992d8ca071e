/*
 * Checks that pak entries are found whatever the path separator and case, and that first-run
 * device setup accepts the screen and saves its answers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Cavemen;
using Cavemen.Engine;
using Xunit;

public class StartRulesTests
{
	[Fact]
	public void PackedEntriesAreFoundWhateverTheSeparatorAndCase()
	{
		// The path contains a space and mixed case, under a unique temp folder.
		string root = Path.Combine(Path.GetTempPath(), "Cavemen Tests " + Guid.NewGuid().ToString("N"), "Mixed Case");
		Directory.CreateDirectory(Path.Combine(root, "Source", "Images", "Sub"));
		using (Bitmap bitmap = new Bitmap(4, 3))
		{
			bitmap.SetPixel(1, 1, Color.Red);
			bitmap.Save(Path.Combine(root, "Source", "Images", "Sub", "Pic.bmp"), ImageFormat.Bmp);
		}
		string pak = Path.Combine(root, "Data.pak");
		ArchiveUtility.Pack(Path.Combine(root, "Source"), pak, "*", true);

		ArchiveFile archive = new ArchiveFile(pak);
		// Lookups ignore case, but GetFiles returns names in their stored case.
		Assert.True(archive.FileExists("images\\sub\\pic.bmp"));
		Assert.Equal(new string[] { "Images\\Sub\\Pic.bmp" }, archive.GetFiles("IMAGES\\SUB"));

		CResourceManager resources = new CResourceManager();
		resources.DataArchiveFile = pak;
		// Resource paths resolve under Images inside the pak, whatever their case.
		CBitmap found = resources.GetBitmapUnmanaged("Sub\\PIC.bmp");
		Assert.Equal(new Size(4, 3), found.Size);
		// Forward slashes also work.
		Assert.Equal(new Size(4, 3), resources.GetBitmapUnmanaged("sub/pic.BMP").Size);
	}

	[Fact]
	public void DeviceSetupAcceptsALandscapeScreenAndKeepsTheAnswers()
	{
		string settings = Kernel.GetFullPath(CavemenDeviceManager.USER_SETTINGS_FILENAME);
		// With no saved settings Setup runs from scratch and must write the settings file, typed
		// as UserSettings.
		File.Delete(settings);

		CavemenDeviceManager device = new CavemenDeviceManager();
		Assert.True(device.Setup());
		device.Shutdown();

		Assert.False(device.UserCancelled);
		Assert.IsType<CavemenDeviceManager.UserSettings>(SimpleXmlSerializer.Deserialize(settings));
	}
}
