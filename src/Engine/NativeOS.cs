/*
 * Gathers platform-invoke declarations for the native coredll library, along with small wrappers
 * over them. The wrappers find a control's window handle, bring a form to the front, read free
 * physical memory and OEM text, and start a process. Each one fills a managed buffer or structure,
 * calls the native function and converts the result.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Cavemen.Engine
{
  public sealed class NativeOS
  {
    /// <summary>
    /// Receives handles and IDs from CreateProcess; StartProcess creates one and does not return
    /// it.
    /// </summary>
    public sealed class ProcessInfo
    {
      public IntPtr hProcess = IntPtr.Zero;
      public IntPtr hThread = IntPtr.Zero;
      public Int32 dwProcessID = 0;
      public Int32 dwThreadID = 0;
    }

    [DllImport("coredll.dll")]
    public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

    [DllImport("coredll.dll")]
    public static extern int GetSystemMemoryDivision( ref uint lpdwStorePages, ref uint lpdwRamPages, ref uint lpdwPageSize );

    public enum SystemParametersInfoAction : int
    {
      GetMouse = 0x0003,
      SetMouse = 0x0004,
      SetDeskWallpaper = 0x0014,
      SetDeskPattern = 0x0015,
      SetWorkArea = 0x002f,
      GetWorkArea = 0x0030,
      GetShowSounds = 0x0038,
      SetShowSounds = 0x0039,
      GetWheelScrollLines = 0x0068,
      SetWheelScrollLines = 0x0069,
      GetFontSmoothingContrast = 0x2004,
      SetFontSmoothingContrast = 0x2005,
      GetScreenSaveTimeout = 14,
      SetScreenSaveTimeout = 15,
      SetBatteryIdleTimeout = 251,
      GetBatteryIdleTimeout = 252,
      SetExternalIdleTimeout = 253,
      GetExternalIdleTimeout = 254,
      SetWakeupIdleTimeout = 255,
      GetWakeupIdleTimeout = 256,
      GetPlatformType = 257,
      GetOemInfo = 258,
    }

    public enum SystemParametersInfoFlags : int
    {
	    None = 0,
      UpdateIniFile = 1,
      SendChange = 2
    }

    [DllImport("coredll.dll")]
    static extern private IntPtr SetCapture(IntPtr hWnd);

	[DllImport("coredll.dll")]
	static extern private IntPtr GetCapture();

    /// <summary>
    /// GlobalMemoryStatus fills this structure in field order.
    /// </summary>
    public struct MEMORYSTATUS
	{
      public uint dwLength;
      public uint dwMemoryLoad;
      public uint dwTotalPhys;
      public uint dwAvailPhys;
      public uint dwTotalPageFile;
      public uint dwAvailPageFile;
      public uint dwTotalVirtual;
      public uint dwAvailVirtual;
    }

    /// <summary>
    /// Returns the window handle of the given Form.
    /// </summary>
    /// <param name="ctrl">The Form/Window for which the HWND is to be determined.</param>
    /// <returns>The handle of the window.</returns>
    static public IntPtr GetHWnd( Control ctrl ) {
      // Finds the handle indirectly. Capturing the mouse on the control makes GetCapture return
      // its window, and the earlier capture holder is then restored.
      IntPtr currCapture = GetCapture();

      ctrl.Capture = true;
      IntPtr hwnd = GetCapture();
      ctrl.Capture = false;

      // Restores whatever held capture before, which may be no window at all.
      SetCapture(currCapture);

      return hwnd;
    }


    [DllImport("coredll.dll")]
    public static extern bool SetForegroundWindow( IntPtr hWnd );

    /// <summary>
    /// Sets the window as a focus.
    /// </summary>
    /// <param name="window">The window to activate.</param>
    static public void SetForegroundWindow( Form window ) {
      // Lets callers bring a window forward with only a Form, using the handle GetHWnd finds.
      IntPtr hWnd = GetHWnd( window );
      SetForegroundWindow( hWnd );
    }

    /// <summary>
    /// Returns the amount of available physical memory in bytes.
    /// </summary>
    /// <returns>The amount of available physical memory in bytes.</returns>
    static public uint GetFreePhysicalMemory() {
      MEMORYSTATUS memoryStatus = new MEMORYSTATUS();
      GlobalMemoryStatus( ref memoryStatus );
      // Only the available physical memory field is read; the others are filled but ignored.
      return memoryStatus.dwAvailPhys;
    }

    [DllImport("coredll.dll")]
    public static extern bool SystemParametersInfo(SystemParametersInfoAction action, int size, byte[] buffer, SystemParametersInfoFlags winini);
    
    /// <summary>
    /// Returns the OEM information for this device (if any).
    /// </summary>
    /// <returns>The OEM information (if any).</returns>
    static public string GetDeviceOEMInfo() {
      // 128 bytes hold at most 64 UTF-16 characters, including the terminator.
      byte[] buf = new byte[128];

      // A false return throws instead of returning an empty string.
      bool result = SystemParametersInfo(SystemParametersInfoAction.GetOemInfo, buf.Length, buf, SystemParametersInfoFlags.None);
      if(!result)
        throw new InvalidOperationException("Retrieving OEM info failed");

      string retVal = Encoding.Unicode.GetString(buf, 0, buf.Length);
      // Keeps the text before the first NUL character written by the native call.
      return retVal.Substring(0, retVal.IndexOf("\0"));
    }

    [DllImport("coredll.dll")]
    public static extern bool CreateProcess(string pszImageName, string pszCmdLine, IntPtr psaProcess,
      IntPtr psaThread, Int32 fInheritHandles, Int32 fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir,
      IntPtr psiStartInfo, ProcessInfo pi);

    /// <summary>
    /// Launches an application.
    /// </summary>
    /// <param name="applicationName">The name of the application to be launched. This should be the fully qualified path name or URI.</param>
    /// <param name="arguments">Application arguments. Use null or String.Empty for no arguments.</param>
    /// <returns>True if the operation is successfull.</returns>
    static public bool StartProcess(string applicationName, string arguments) {
      ProcessInfo procInfo = new ProcessInfo();

      // Returns only the native success flag; the process and thread handles written into procInfo
      // are not kept by this method.
      return CreateProcess(applicationName, arguments,
        IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, procInfo);
    }
  }
}
