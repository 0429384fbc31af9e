/*
 * Managed layouts of the ANSI display-device and display-mode structures, plus the result codes
 * and flags for changing display settings. With CharSet.Ansi and ByValTStr, each string field is
 * an inline fixed-size array of single-byte characters. Field order and the SizeConst values
 * therefore set every later field's offset and must match the native layout.
 */
using System;
using System.Runtime.InteropServices;

// Hand-written display settings types for HotkeyAgent.NativeMethods, which calls the ANSI entry
// points (EnumDisplayDevicesA, EnumDisplaySettingsA, ChangeDisplaySettingsExA).
namespace Windows.Win32.Graphics.Gdi
{
    /// <summary>
    /// Nothing here sets cb. It has to hold Marshal.SizeOf&lt;DISPLAY_DEVICE&gt;() before the call,
    /// because EnumDisplayDevicesA reads it as the structure size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        public int cb;

        /// <summary>
        /// SizeConst counts characters including the terminating null, so a longer value is cut
        /// short when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;

        public DisplayDeviceStateFlags StateFlags;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    [Flags]
    public enum DisplayDeviceStateFlags
    {
        AttachedToDesktop = 0x1
    }

    /// <summary>
    /// DEVMODEA with the display member of its first union. A new one carries its own size in
    /// dmSize, as EnumDisplaySettings and ChangeDisplaySettingsEx require.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;

        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public HotkeyAgent.POINTL dmPosition;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;

        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;

        /// <summary>
        /// Runs only for new DEVMODE(). A default(DEVMODE) or an array element skips it and keeps
        /// dmSize at 0.
        /// </summary>
        public DEVMODE()
        {
            dmDeviceName = dmFormName = string.Empty;
            dmSize = (short)Marshal.SizeOf<DEVMODE>();
        }
    }

    /// <summary>
    /// Results of ChangeDisplaySettingsExA: zero is success, RESTART means the change needs a
    /// restart to take effect, and the negative values are failures.
    /// </summary>
    public enum DISP_CHANGE
    {
        SUCCESSFUL = 0,
        RESTART = 1,
        FAILED = -1,
        BADMODE = -2,
        NOTUPDATED = -3,
        BADFLAGS = -4,
        BADPARAM = -5,
        BADDUALVIEW = -6
    }

    [Flags]
    public enum ChangeDisplaySettingsFlags : uint
    {
        CDS_NONE = 0,
        CDS_UPDATEREGISTRY = 0x00000001,
        CDS_SET_PRIMARY = 0x00000010,
        CDS_NORESET = 0x10000000
    }
}
