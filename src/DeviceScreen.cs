using System;
using System.Runtime.InteropServices;
namespace Cavemen
{
    /// <summary>
    /// Wrappers over coredll display and power calls; the class is static-only.
    /// </summary>
    internal sealed class DeviceScreen
    {

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int ChangeDisplaySettingsEx(string deviceName, ref DeviceScreen.DeviceMode deviceMode, IntPtr hwnd, int flags, IntPtr param);

        public const int DM_DISPLAYORIENTATION = 0x00800000;
        public const int DM_DISPLAYQUERYORIENTATION = 0x01000000;
        public const int CDS_TEST = 0x00000002;
        public const int CDS_RESET = 0x40000000;

        public const int DMDO_DEFAULT = 0;
        public const int DMDO_90 = 1;
        public const int DMDO_180 = 2;
        public const int DMDO_270 = 3;

        public enum Angle : int
        {
            A_0 = 0,
            A_90 = 1,
            A_180 = 2,
            A_270 = 3
        }


        /// <summary>
        /// Field layout of the native DEVMODE record; order and sizes must not change because it is
        /// passed by reference to native code.
        /// </summary>
        public struct DeviceMode
        {
            /// <summary>
            /// Fixed 32-character name written out as separate fields so the struct marshals inline
            /// without arrays.
            /// </summary>
            public Char DeviceName0;
            public Char DeviceName1;
            public Char DeviceName2;
            public Char DeviceName3;
            public Char DeviceName4;
            public Char DeviceName5;
            public Char DeviceName6;
            public Char DeviceName7;
            public Char DeviceName8;
            public Char DeviceName9;
            public Char DeviceName10;
            public Char DeviceName11;
            public Char DeviceName12;
            public Char DeviceName13;
            public Char DeviceName14;
            public Char DeviceName15;
            public Char DeviceName16;
            public Char DeviceName17;
            public Char DeviceName18;
            public Char DeviceName19;
            public Char DeviceName20;
            public Char DeviceName21;
            public Char DeviceName22;
            public Char DeviceName23;
            public Char DeviceName24;
            public Char DeviceName25;
            public Char DeviceName26;
            public Char DeviceName27;
            public Char DeviceName28;
            public Char DeviceName29;
            public Char DeviceName30;
            public Char DeviceName31;
            public Int16 SpecVersion;
            public Int16 DriverVersion;
            public Int16 Size;
            public Int16 DriverExtra;
            public Int32 Fields;
            public Int16 Orientation;
            public Int16 PaperSize;
            public Int16 PaperLength;
            public Int16 PaperWidth;
            public Int16 Scale;
            public Int16 Copies;
            public Int16 DefaultSource;
            public Int16 PrintQuality;
            public Int16 Color;
            public Int16 Duplex;
            public Int16 YResolution;
            public Int16 TTOption;
            public Int16 Collate;
            public Char FormName0;
            public Char FormName1;
            public Char FormName2;
            public Char FormName3;
            public Char FormName4;
            public Char FormName5;
            public Char FormName6;
            public Char FormName7;
            public Char FormName8;
            public Char FormName9;
            public Char FormName10;
            public Char FormName11;
            public Char FormName12;
            public Char FormName13;
            public Char FormName14;
            public Char FormName15;
            public Char FormName16;
            public Char FormName17;
            public Char FormName18;
            public Char FormName19;
            public Char FormName20;
            public Char FormName21;
            public Char FormName22;
            public Char FormName23;
            public Char FormName24;
            public Char FormName25;
            public Char FormName26;
            public Char FormName27;
            public Char FormName28;
            public Char FormName29;
            public Char FormName30;
            public Char FormName31;
            public Int16 LogPixels;
            public Int32 BitsPerPel;
            public Int32 PelsWidth;
            public Int32 PelsHeight;
            public Int32 DisplayFlags;
            public Int32 DisplayFrequency;
            public Int32 DisplayOrientation;
        }


        public static System.Drawing.Size Size
        {
            get
            {
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
            }
        }

        private DeviceScreen()
        {
        }

        static public Result QuerySupportsRotation()
        {
            DeviceMode dm = new DeviceMode();
            // The native call reads this size to identify the structure version, so it must match
            // the marshaled size.
            dm.Size = (short)Marshal.SizeOf(dm);
            dm.Fields = DM_DISPLAYQUERYORIENTATION;

            int res = ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, CDS_TEST, IntPtr.Zero);
            if (res == 0)
            {

                // A nonzero orientation field after the query means rotation is supported.
                if (dm.DisplayOrientation != 0)
                    return Result.RTrue;
                else
                    return Result.RFalse;
            }
            else
                return Result.RError;
        }

        static public Result SetScreenAngle(Angle angle)
        {
            DeviceMode dm = new DeviceMode();
            dm.Size = (short)Marshal.SizeOf(dm);
            // Only the orientation field is marked valid, so other display settings stay
            // unchanged.
            dm.Fields |= DM_DISPLAYORIENTATION;
            dm.DisplayOrientation = (int)angle;

            // Flags 0 apply the orientation at once (a dynamic change); a zero return is success.
            int res = ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, 0, IntPtr.Zero);
            if (res == 0)
            {
                return Result.RTrue;
            }
            return Result.RError;
        }

        public enum Result
        {
            RTrue,
            RFalse,
            RError
        }

        #region Windows 2.0 for Pockets PC
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr SetPowerRequirement(string pvDevice, PowerState deviceState, int deviceFlags, IntPtr pvSystemState, int StateFlags);

        /// <summary>
        /// Device power states from D0 (full on) to D4 (off), passed to SetPowerRequirement.
        /// </summary>
        public enum PowerState
        {
            D0, //Full On: full power, full functionality
            D1, //Low Power On: fully functional at low power/performance
            D2, //Standby: partially powered with automatic wake
            D3, //Sleep: partially powered with device initiated wake
            D4, //Off: unpowered
            PwrDeviceMaximum
        }

        //
        //  Function: SetPowerRequirement
        //
        //  Purpose: SetPowerRequirement is used drivers to register them as needing a certain
        //           power requirement.  A driver will usually use the ExtF method of passing
        //           out a handle to the registered device in response to an Open call.  In the
        //           response to the Close call the registration is undone.  If the UnsetPowerRequirement
        //           is missed for any reason the registration will be cleaned up when the system
        //           is rebooted.
        //
        //  Parameters: const char *pDevice - A null terminated string that is the name of the device to be registered - for example "BKL1:" for Backlight
        //              CEDEVICE_POWER_STATE DeviceFlags - power state to be set for the device
        //              int deviceFlags - additional attributes for the device
        //              CEDEVICE_POWER_STATE *pSysState - point to the minimum power state that must be enabled for the system to continue functioning properly
        //
        //  Return Value:
        //    If set for backlight - HANDLE to be used to call ReleasePowerRequirement
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int ReleasePowerRequirement(IntPtr handle);

        private static bool backlightAlwaysOn = false;
        private static IntPtr backlightPwrHandle = IntPtr.Zero;

        public static bool SetBacklightAlwaysOn()
        {
            // Repeated calls do not register a second requirement.
            if (backlightAlwaysOn) return true;
            // Device name of the backlight driver.
            string BACKLIGHT = "BKL1:";
            try
            {
                // Requires D0 so the backlight stays fully on; platforms without the export throw
                // MissingMethodException, which is reported as failure.
                backlightPwrHandle = SetPowerRequirement(BACKLIGHT, PowerState.D0, 1, IntPtr.Zero, 0);
            }
            catch (System.MissingMethodException)
            {
                return false;
            }
            // Set even when the returned handle is zero, so ResetBacklight will still try to
            // release it.
            backlightAlwaysOn = true;
            return true;
        }

        public static void ResetBacklight()
        {
            // Only releases what SetBacklightAlwaysOn registered.
            if (!backlightAlwaysOn) return;
            try
            {
                ReleasePowerRequirement(backlightPwrHandle);
            }
            catch (System.MissingMethodException)
            {
                return;
            }
            backlightAlwaysOn = false;
        }
        #endregion
    }
}
