/*
 * Declares the user32 and kernel32 functions the hotkey agent calls, with thin wrappers for hooks.
 * A failed hook install comes back as null, and an installed hook is owned by a SafeHandle that
 * unhooks it when disposed or finalized. ExactSpelling with explicit W entry points binds each
 * import to one named export. Imports marked SetLastError keep the Win32 error for
 * Marshal.GetLastWin32Error after a failure.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

// Hand-written in place of the Microsoft.Windows.CsWin32 generated P/Invoke methods the hotkey
// agent calls.
namespace Windows.Win32
{
    internal static class PInvoke
    {
        /// <summary>
        /// Message ids that a low-level keyboard hook receives in wParam for key presses.
        /// </summary>
        internal const uint WM_KEYDOWN = 0x0100;
        internal const uint WM_SYSKEYDOWN = 0x0104;

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern BOOL SetCursorPos(int X, int Y);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern HWND GetShellWindow();

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern BOOL EnumWindows(WNDENUMPROC lpEnumFunc, LPARAM lParam);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern BOOL IsWindowVisible(HWND hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW", ExactSpelling = true, SetLastError = true)]
        internal static extern int GetWindowTextLength(HWND hWnd);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern BOOL SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SET_WINDOW_POS_FLAGS uFlags);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        internal static extern nint GetModuleHandle(string? lpModuleName);

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW", ExactSpelling = true, SetLastError = true)]
        private static extern nint SetWindowsHookExNative(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, nint hmod, uint dwThreadId);

        /// <summary>
        /// Null when the hook could not be installed.
        /// </summary>
        internal static UnhookWindowsHookExSafeHandle? SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, nint hmod, uint dwThreadId)
        {
            // Zero is the native failure value. The SafeHandle is created only for a real hook, so
            // disposing it never unhooks 0.
            var hook = SetWindowsHookExNative(idHook, lpfn, hmod, dwThreadId);
            return hook == 0 ? null : new UnhookWindowsHookExSafeHandle(hook);
        }

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx", ExactSpelling = true)]
        private static extern LRESULT CallNextHookExNative(HHOOK hhk, int nCode, WPARAM wParam, LPARAM lParam);

        /// <summary>
        /// The hook handle is optional for the system, so a missing one passes null.
        /// </summary>
        internal static LRESULT CallNextHookEx(SafeHandle? hhk, int nCode, WPARAM wParam, LPARAM lParam) =>
            CallNextHookExNative((HHOOK)(hhk?.DangerousGetHandle() ?? 0), nCode, wParam, lParam);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern BOOL UnhookWindowsHookEx(HHOOK hhk);
    }

    /// <summary>
    /// Owns a hook handle and removes the hook when released.
    /// </summary>
    internal class UnhookWindowsHookExSafeHandle : SafeHandle
    {
        /// <summary>
        /// Zero is the invalid value and ownsHandle is true, so this handle removes the hook itself
        /// when released.
        /// </summary>
        internal UnhookWindowsHookExSafeHandle(nint handle) : base(0, true) => SetHandle(handle);

        public override bool IsInvalid => handle == 0;

        /// <summary>
        /// SafeHandle calls this once, when the handle is released; the BOOL from
        /// UnhookWindowsHookEx becomes the release result.
        /// </summary>
        protected override bool ReleaseHandle() => PInvoke.UnhookWindowsHookEx((HHOOK)handle);
    }
}
