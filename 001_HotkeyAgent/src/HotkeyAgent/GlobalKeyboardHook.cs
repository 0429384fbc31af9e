/*
 * Installs a system-wide low-level keyboard hook and sends each key event to the callbacks
 * registered for that key. Callers register first, then call Run. Every event first updates the
 * set of held keys and the held-modifier flags, and only then runs the callbacks, so a callback
 * that asks IsKeyDown or IsModifierDown already sees the current press. A callback that sets
 * Handled swallows the key. Otherwise the event passes on to the next hook. Dispose removes the
 * hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace HotkeyAgent;

public class HotkeyEventArgs(Key key, bool isKeyDown) : HandledEventArgs
{
  public Key Key { get; } = key;

  public bool IsKeyDown { get; } = isKeyDown;

  public bool IsKeyUp { get; } = !isKeyDown;
}

class Hotkey(Key key, Action<HotkeyEventArgs> callback)
{
  public Key Key { get; } = key;

  public Action<HotkeyEventArgs> Callback { get; } = callback;
}

public class GlobalKeyboardHook : IDisposable
{
  /// <summary>
  /// Holds WPF keys converted from virtual-key codes. A key is added on a down event and removed on
  /// an up event.
  /// </summary>
  readonly HashSet<Key> _downKeys = [];
  readonly Dictionary<Key, List<Hotkey>> _registeredHotkeys = new();
  bool _disposed;

  ModifierKeys _downModifierKeys;
  /// <summary>
  /// Kept in a field so the delegate given to native code is not garbage-collected while the hook
  /// is installed.
  /// </summary>
  HOOKPROC _hookProc = null!;
  UnhookWindowsHookExSafeHandle? _hookExSafeHandle;

  public void Dispose()
  {
    Dispose(disposing: true);
    GC.SuppressFinalize(this);
  }

  public void Run()
  {
    _hookProc = HookProc;
    // SetWindowsHookEx gives no handle on failure, and then Run throws instead of leaving the hook
    // half set up.
    _hookExSafeHandle = SetHook(_hookProc) ?? throw new Exception("Failed to initialize hook");
  }

  public void Register(Key key, Action<HotkeyEventArgs> callback)
  {
    // Each key keeps a list, so it can have several callbacks. They run in the order they were
    // registered.
    if (!_registeredHotkeys.ContainsKey(key))
    {
      _registeredHotkeys.Add(key, []);
    }

    _registeredHotkeys[key].Add(new Hotkey(key, callback));
  }

  public bool IsKeyDown(Key key) => _downKeys.Contains(key);

  /// <summary>
  /// Returns true only when every requested bit is set. For Shift|Windows both must be held, and
  /// any other modifiers being down as well does not matter.
  /// </summary>
  public bool IsModifierDown(ModifierKeys modifier) => (_downModifierKeys & modifier) == modifier;


  static UnhookWindowsHookExSafeHandle? SetHook(HOOKPROC proc)
  {
    using var curProcess = Process.GetCurrentProcess();
    using var curModule = curProcess.MainModule;
    // Thread id 0 with WH_KEYBOARD_LL hooks keyboard input from all threads on the desktop, not
    // just this process.
    return PInvoke.SetWindowsHookEx(WINDOWS_HOOK_ID.WH_KEYBOARD_LL, proc, PInvoke.GetModuleHandle(curModule?.ModuleName), 0);
  }

  LRESULT HookProc(int nCode, WPARAM wParam, LPARAM lParam)
  {
    // A negative nCode means the event must go straight to CallNextHookEx without being processed.
    if (nCode >= 0)
    {
      var pressedKey = KeyInterop.KeyFromVirtualKey((int)Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam).vkCode);
      // WM_SYSKEYDOWN is what arrives while Alt is held. Every other message counts as a key
      // release.
      var isKeyDown = wParam.Value is PInvoke.WM_KEYDOWN or PInvoke.WM_SYSKEYDOWN;
      if (isKeyDown)
      {
        _downKeys.Add(pressedKey);
      }
      else
      {
        _downKeys.Remove(pressedKey);
      }

      var modifierKey = pressedKey switch
      {
        Key.LWin or Key.RWin => ModifierKeys.Windows,
        Key.LeftCtrl or Key.RightCtrl => ModifierKeys.Control,
        Key.LeftShift or Key.RightShift => ModifierKeys.Shift,
        Key.LeftAlt or Key.RightAlt => ModifierKeys.Alt,
        _ => ModifierKeys.None
      };

      if (modifierKey != ModifierKeys.None)
      {
        if (isKeyDown)
        {
          _downModifierKeys |= modifierKey;
        }
        else
        {
          _downModifierKeys &= ~modifierKey;
        }
      }

      // Key-up events reach the callbacks too, so each callback checks IsKeyDown or IsKeyUp
      // itself.
      if (_registeredHotkeys.GetValueOrDefault(pressedKey) is { } hotkeys)
      {
        foreach (var hotkey in hotkeys)
        {
          try
          {
            var args = new HotkeyEventArgs(hotkey.Key, isKeyDown);
            hotkey.Callback(args);
            if (args.Handled)
            {
              // A nonzero result keeps the key from the target window and from later hooks. Any
              // callbacks left for this key are skipped.
              return new LRESULT(1);
            }
          }
          catch
          {
            // ignored
          }
        }
      }
    }

    return PInvoke.CallNextHookEx(_hookExSafeHandle, nCode, wParam, lParam);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (_disposed)
    {
      return;
    }

    if (_hookExSafeHandle != null)
    {
      PInvoke.UnhookWindowsHookEx((HHOOK)_hookExSafeHandle.DangerousGetHandle());
      _hookExSafeHandle.Dispose();
      _hookExSafeHandle = null;
    }

    _disposed = true;
  }
}
