/*
 * Screen-index lookup, cursor placement, window moving and a WMI method call, used by the hotkey
 * handlers. Screen indexes here always refer to the order of Screen.AllScreens.
 */
using System;
using System.Drawing;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using Windows.Win32;

namespace HotkeyAgent;

class Helper
{
  public static bool UnloadEdids()
  {
    ManagementClass mc = new("\\\\.\\root\\CIMV2\\NV", "DisplayManager", null);
    var inParams = mc.GetMethodParameters("fakeEDIDAll");
    inParams["filePath"] = string.Empty;
    inParams["output"] = 9;
    var outParams = mc.InvokeMethod("fakeEDIDAll", inParams, null);
    // ReturnValue is parsed as a bool. Any text other than True or False makes bool.Parse throw.
    return bool.Parse(outParams!["ReturnValue"].ToString()!);
  }

  public static void MoveCursorToNextDisplayIndex()
  {
    var monitors = Screen.AllScreens;
    // The index wraps around. With 3 screens and the cursor on index 2, (2+1)%3 = 0. A cursor on
    // no screen counts as index 0, so it moves to 1.
    var nextMonitor = (PointToScreenIndex(System.Windows.Forms.Control.MousePosition) + 1) % monitors.Length;
    var monitor = monitors[nextMonitor];
    var bounds = monitor.Bounds;
    var left = bounds.X;
    var top = bounds.Y;
    var width = bounds.Width;
    var height = bounds.Height;
    // Centers the cursor in the target bounds. X=1920 and Width=2560 give x = 1920 + 1280 = 3200.
    var x = (int)(left + width / 2.0);
    var y = (int)(top + height / 2.0);

    PInvoke.SetCursorPos(x, y);
  }

  public static void CenterCursorOnPrimary()
  {
    // Screen bounds are in pixels, as SetCursorPos takes them; the primary screen starts at 0,0.
    PInvoke.SetCursorPos((int)(Screen.PrimaryScreen!.Bounds.Width / 2.0), (int)(Screen.PrimaryScreen.Bounds.Height / 2.0));
  }

  public static void MoveAllOpenWindowsToPoint(System.Drawing.Point p)
  {
    var shellWindow = PInvoke.GetShellWindow();
    // Returning true keeps the enumeration going. Every visible, titled top-level window except
    // the shell window gets moved.
    PInvoke.EnumWindows((hWnd, lParam) =>
    {
      if (hWnd == shellWindow)
      {
        return true;
      }

      if (!PInvoke.IsWindowVisible(hWnd))
      {
        return true;
      }

      if (PInvoke.GetWindowTextLength(hWnd) == 0)
      {
        return true;
      }

      // SWP_NOSIZE makes the 0,0 size ignored, so only the window's top-left corner moves to p.
      PInvoke.SetWindowPos(hWnd, Windows.Win32.Foundation.HWND.Null,
        p.X, p.Y, 0, 0,
        Windows.Win32.UI.WindowsAndMessaging.SET_WINDOW_POS_FLAGS.SWP_NOSIZE |
        Windows.Win32.UI.WindowsAndMessaging.SET_WINDOW_POS_FLAGS.SWP_NOZORDER);

      return true;
    }, 0);
  }

  public static uint PointToScreenIndex(System.Drawing.Point mousePoint)
  {
    var monitors = Screen.AllScreens;
    // Order follows Screen.AllScreens, which is not the display device order; DisplayUtil.DeviceIndexOf
    // maps a screen to its device.
    for (uint i = 0; i < monitors.Length; i++)
    {
      if (monitors[i].Bounds.Contains(mousePoint))
      {
        return i;
      }
    }

    // Default to monitor 0.
    return 0;
  }
}
