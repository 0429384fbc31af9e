using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;

namespace HotkeyAgent;

public class DisplayUtil
{
  // The display device index of the screen with this device name (e.g. \\.\DISPLAY2); the device
  // list can hold inactive outputs and differ in order from Screen.AllScreens.
  public static uint DeviceIndexOf(string deviceName)
  {
    var displayDevice = new DISPLAY_DEVICE();
    displayDevice.cb = Marshal.SizeOf(displayDevice);
    uint deviceIndex = 0;
    while (NativeMethods.EnumDisplayDevices(null, deviceIndex, ref displayDevice, 0) && displayDevice.DeviceName != deviceName)
    {
      displayDevice.cb = Marshal.SizeOf(displayDevice);
      deviceIndex++;
    }

    return deviceIndex;
  }

  public static unsafe void SetAsPrimaryDisplay(uint displayId)
  {
    var displayDevice = new DISPLAY_DEVICE();
    var devMode = new DEVMODE();

    displayDevice.cb = Marshal.SizeOf(displayDevice);
    // Return values are ignored; an out-of-range index leaves the structures empty.
    NativeMethods.EnumDisplayDevices(null, displayId, ref displayDevice, 0);
    // Mode -1 reads the current settings, whose position is the offset to subtract from every
    // other display.
    NativeMethods.EnumDisplaySettings(displayDevice.DeviceName, -1, ref devMode);

    var displayX = devMode.dmPosition.x;
    var displayY = devMode.dmPosition.y;

    devMode.dmPosition.x = 0;
    devMode.dmPosition.y = 0;

    // Set this display as the primary display.
    NativeMethods.ChangeDisplaySettingsEx(displayDevice.DeviceName, ref devMode, 0, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_SET_PRIMARY | ChangeDisplaySettingsFlags.CDS_NORESET, 0);

    // Iterate all the displays and position relatively to the previous primary display.
    // That way position of secondary displays stay the same as they were configured.
    displayDevice = new DISPLAY_DEVICE();
    displayDevice.cb = Marshal.SizeOf(displayDevice);
    uint deviceIndex = 0;
    while (NativeMethods.EnumDisplayDevices(null, deviceIndex, ref displayDevice, 0))
    {
      if (displayDevice.StateFlags.HasFlag(DisplayDeviceStateFlags.AttachedToDesktop) && deviceIndex != displayId)
      {
        displayDevice.cb = Marshal.SizeOf(displayDevice);
        var secondaryDevMode = new DEVMODE();
        NativeMethods.EnumDisplaySettings(displayDevice.DeviceName, -1, ref secondaryDevMode);
        // Shift each attached display by the old offset; e.g. old primary at (1920,0) moves a
        // display at (0,0) to (-1920,0).
        secondaryDevMode.dmPosition.x -= displayX;
        secondaryDevMode.dmPosition.y -= displayY;
        NativeMethods.ChangeDisplaySettingsEx(displayDevice.DeviceName, ref secondaryDevMode, 0, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET, 0);
      }

      // Reset before each call because the size field must be set on every enumeration.
      displayDevice.cb = Marshal.SizeOf(displayDevice);
      deviceIndex++;
    }

    // Null device and null mode apply all staged NORESET changes in one step.
    NativeMethods.ChangeDisplaySettingsEx(null, 0, 0, ChangeDisplaySettingsFlags.CDS_NONE, 0);
  }
}
