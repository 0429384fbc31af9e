/*
 * P/Invoke declarations for the user32 functions that DisplayUtil uses to list display devices and
 * to read and apply display modes.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Graphics.Gdi;

namespace HotkeyAgent;

public class NativeMethods
{
  [DllImport("user32.dll")]
  public static extern DISP_CHANGE ChangeDisplaySettingsEx(string? lpszDeviceName, ref DEVMODE lpDevMode, nint hwnd, ChangeDisplaySettingsFlags dwflags, nint lParam);

  /// <summary>
  /// Takes the mode as nint so 0 can be passed. DisplayUtil does this to apply the pending registry
  /// changes in one call.
  /// </summary>
  [DllImport("user32.dll")]
  public static extern DISP_CHANGE ChangeDisplaySettingsEx(string? lpszDeviceName, nint lpDevMode, nint hwnd, ChangeDisplaySettingsFlags dwflags, nint lParam);

  [DllImport("user32.dll")]
  public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

  /// <summary>
  /// modeNum -1 is ENUM_CURRENT_SETTINGS, which reads the mode currently in use.
  /// </summary>
  [DllImport("user32.dll")]
  public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);
}
