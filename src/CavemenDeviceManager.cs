/*
 * Prepares the device before the game runs and undoes those changes afterward. Setup loads the
 * persisted UserSettings, checks free memory, may rotate the screen and keeps the backlight on,
 * then saves the settings. The focus handlers switch between the rotated and original orientation,
 * and Shutdown releases the backlight and restores the orientation. Setup must run first, since it
 * fills the settings and flags the later methods read.
 */
using Cavemen.Engine;
using System;
using System.Windows.Forms;
using System.Drawing;

using System.IO;
using System.Xml.Serialization;

namespace Cavemen {
public class CavemenDeviceManager
{

  /// <summary>
  /// Persisted as XML so answers given in the dialogs carry over to later runs and are not asked
  /// again.
  /// </summary>
  public class UserSettings
  {
    public bool AcceptUnsupportedResolution = false;
    public bool AcceptAutoRotate            = false;
    public bool InformedUnsupportedOrientation = false;
  }

  public const uint NET_FRAMEWORK_STARTUP_FOOTPRINT     = 0x1CCCCC;
  /// <summary>
  /// Free memory is measured after the runtime has started, so its footprint is subtracted here and
  /// added back in the messages; the totals are 0x800000 bytes to run and 0xB00000 bytes with
  /// music.
  /// </summary>
  public const uint MINIMUM_MEMORY_REQUIREMENT_BYTES    = 0x800000u - NET_FRAMEWORK_STARTUP_FOOTPRINT;
  public const uint MINIMUM_MEMORY_REQUIREMENT_MUSIC_BYTES = 0xB00000u - NET_FRAMEWORK_STARTUP_FOOTPRINT;
  public const string USER_SETTINGS_FILENAME = "Core\\device_settings.xml";
    
  public static readonly Size MIN_RESOLUTION          = new Size(320, 240);
  /// <summary>
  /// 320/240 gives 4/3; IsSupported compares ratios exactly, which 640x480 still matches because
  /// both divisions round to the same double.
  /// </summary>
  public static readonly double SUPPORTED_ASPECT_RATIO      = (double)MIN_RESOLUTION.Width / (double)MIN_RESOLUTION.Height;

  private UserSettings userSettings = null;
  private bool deviceOrientationChanged = false;
  private bool deviceBacklightChanged = false;

  private DeviceScreen.Angle originalOrientation = DeviceScreen.Angle.A_0;
  private DeviceScreen.Angle newOrientation      = DeviceScreen.Angle.A_0;

  private bool userCancelled=false;
  private bool lowMemDisableMusic=false;

  public bool UserCancelled { get { return userCancelled; } }
  public bool LowMemDisableMusic { get { return lowMemDisableMusic; } }

  public bool Setup()
  {
    LoadUserSettings();

    // Screen and backlight steps run only when the memory check passes.
    bool success=SetupCheckMemory();

    if (success)
      success&=SetupScreen();

    if (success)
      SetupBacklight();

    // Saved even on failure, so dialog answers persist.
    SaveUserSettings();

    return success;
  }

  private void LoadUserSettings()
  {
    try {
      string settingsPath=Kernel.GetFullPath(USER_SETTINGS_FILENAME);
      // Missing or unreadable files fall back to defaults.
      if (File.Exists(settingsPath))
        userSettings=((UserSettings)SimpleXmlSerializer.Deserialize(settingsPath));
      else
        userSettings=new UserSettings();
    } catch {
      userSettings=new UserSettings();
    }
  }

  private void SaveUserSettings()
  {
    try{
      string settingsPath=Kernel.GetFullPath(USER_SETTINGS_FILENAME);
      SimpleXmlSerializer.Serialize(userSettings, settingsPath);
    } catch {}
  }

  private bool SetupCheckMemory()
  {
    // Below the first threshold the run is cancelled; between the two the game runs without music;
    // lowMemDisableMusic is true in both cases.
    uint freeMemory=NativeOS.GetFreePhysicalMemory();
    lowMemDisableMusic=false;

    if (freeMemory<MINIMUM_MEMORY_REQUIREMENT_BYTES)
    {
      string format="###,###,###,###";
      string msg="Your device does not have enough free memory to run Cavemen. Required:"+(MINIMUM_MEMORY_REQUIREMENT_BYTES+NET_FRAMEWORK_STARTUP_FOOTPRINT).ToString(format)+" bytes, Available:"+(freeMemory+NET_FRAMEWORK_STARTUP_FOOTPRINT).ToString(format)+" bytes";
      MessageBox.Show(msg,             "Not Enough Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
      userCancelled=true;

      lowMemDisableMusic=true;

      return false;
    }
    else
      if (freeMemory<MINIMUM_MEMORY_REQUIREMENT_MUSIC_BYTES)
      {
        string format="###,###,###,###";
        string msg="Music Disabled. Your device does not have enough free memory to run Cavemen with Music. Required:"+(MINIMUM_MEMORY_REQUIREMENT_MUSIC_BYTES+NET_FRAMEWORK_STARTUP_FOOTPRINT).ToString(format)+" bytes, Available:"+(freeMemory+NET_FRAMEWORK_STARTUP_FOOTPRINT).ToString(format)+" bytes";
        MessageBox.Show(msg, "Music Disabled", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        lowMemDisableMusic=true;
      }

    return true;
  }

  private bool SetupScreen()
  {
    Size size = DeviceScreen.Size;

    if (IsSupported(size))
    {
      return true;
    }
    else
    {
      // A portrait screen such as 240x320 fails the ratio test, but its swapped size 320x240
      // passes, which is when rotation is offered.
      Size rotatedSize = new Size(size.Height, size.Width);
      if (IsSupported(rotatedSize))
      {
        if (!userSettings.InformedUnsupportedOrientation)
        {
          // Set before the dialog so the question is asked at most once, since the settings are
          // saved at the end of Setup.
          userSettings.InformedUnsupportedOrientation=true;
          DialogResult result=MessageBox.Show("For best visual quality the screen should be rotated. Would you like Cavemen to rotate the screen?", "Rotate", MessageBoxButtons.YesNo,  MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
          userSettings.AcceptAutoRotate=(result==DialogResult.Yes);
        }

        if (userSettings.AcceptAutoRotate) {
          // Rotate fills both angle fields through ref; they are used later only when this flag is
          // true.
          deviceOrientationChanged = Rotate(ref originalOrientation, ref newOrientation);
          if (deviceOrientationChanged) {
            return true;
          }
          else {
            DialogResult result=MessageBox.Show("Cavemen was unable to rotate the screen. Continue anyway?", "Rotate Error", MessageBoxButtons.YesNo,  MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            if (result==DialogResult.Yes) {
              userSettings.AcceptUnsupportedResolution=true;
              return true;
            }
            userCancelled=true;
            return false;
          }
        }
      }

      // Reached when no rotation applies or the user declined it; a stored acceptance skips the
      // prompt.
      if (!userSettings.AcceptUnsupportedResolution)
      {
        DialogResult result=MessageBox.Show("Cavemen might look a little odd on your device. Continue anyway?", "Resolution", MessageBoxButtons.YesNo,  MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        if (result==DialogResult.Yes)
          userSettings.AcceptUnsupportedResolution=true;
        else
          userCancelled=true;
      }

      return userSettings.AcceptUnsupportedResolution;      
    }
  }

  private bool SetupBacklight()
  {
    // The flag lets Shutdown release the backlight only when it was set; Setup ignores the return
    // value.
    deviceBacklightChanged = DeviceScreen.SetBacklightAlwaysOn();
    return deviceBacklightChanged;
  }

  public void HandleGotWindowFocus()
  {
    // Reapplies the rotated angle when the game window becomes active again.
    if (deviceOrientationChanged) {
      DeviceScreen.Result result=DeviceScreen.SetScreenAngle(newOrientation);
    }
  }

  public void HandleLostWindowFocus()
  {
    // Puts back the orientation from before the game while its window is inactive.
    if (deviceOrientationChanged) {
      DeviceScreen.Result result=DeviceScreen.SetScreenAngle(originalOrientation);
    }
  }

  public void Shutdown()
  {
    if (deviceBacklightChanged) {
      DeviceScreen.ResetBacklight();
    }

    if (deviceOrientationChanged) {
      DeviceScreen.Result result = DeviceScreen.SetScreenAngle(originalOrientation);
    }
  }

  private bool IsSupported(Size resolution)
  {
    // A zero height yields Infinity or NaN, which fails the ratio test.
    double ratio = (double)resolution.Width / resolution.Height;

    if (ratio != SUPPORTED_ASPECT_RATIO) return false;

    // A 4:3 screen still needs at least 320x240, so 160x120 is rejected.
    if (resolution.Width  < MIN_RESOLUTION.Width  ||
        resolution.Height < MIN_RESOLUTION.Height)
      return false;

    return true;
}

  private bool Rotate(ref DeviceScreen.Angle originalAngle, ref DeviceScreen.Angle rotatedAngle)
  {
    // Tries angle A_0 and then A_90, accepting whichever makes the screen size the swap of the
    // size read on entry; the other angle is recorded as the original to restore. Any exception
    // counts as failure.
    try
    {
      Size size = DeviceScreen.Size;
      Size rotSize = new Size(size.Height, size.Width);
      if (DeviceScreen.SetScreenAngle(DeviceScreen.Angle.A_0) != DeviceScreen.Result.RError && DeviceScreen.Size == rotSize)
      {
        originalAngle = DeviceScreen.Angle.A_90;
        rotatedAngle  = DeviceScreen.Angle.A_0;

        return true;
      }
      else
        if (DeviceScreen.SetScreenAngle(DeviceScreen.Angle.A_90) != DeviceScreen.Result.RError && DeviceScreen.Size == rotSize)
        {
          originalAngle = DeviceScreen.Angle.A_0;
          rotatedAngle  = DeviceScreen.Angle.A_90;

          return true;
        }

      return false;
    }
    catch { return false; }

  }

}

}
