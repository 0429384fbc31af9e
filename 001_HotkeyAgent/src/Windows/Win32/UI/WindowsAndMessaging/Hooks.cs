using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

// Hand-written in place of the Microsoft.Windows.CsWin32 generated types the hotkey agent uses.
namespace Windows.Win32.UI.WindowsAndMessaging
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate LRESULT HOOKPROC(int code, WPARAM wParam, LPARAM lParam);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate BOOL WNDENUMPROC(HWND hWnd, LPARAM lParam);

    internal enum WINDOWS_HOOK_ID
    {
        WH_KEYBOARD_LL = 13
    }

    [Flags]
    internal enum SET_WINDOW_POS_FLAGS : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOZORDER = 0x0004
    }

    /// <summary>
    /// What a low-level keyboard hook receives in lParam for each key event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KBDLLHOOKSTRUCT
    {
        internal uint vkCode;
        internal uint scanCode;
        internal uint flags;
        internal uint time;
        internal nuint dwExtraInfo;
    }
}
