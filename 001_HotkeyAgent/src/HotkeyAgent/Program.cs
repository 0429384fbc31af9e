/*
 * Single-instance agent that registers global hotkeys on one keyboard hook and blocks until the
 * close hotkey is pressed. Shift+Win+W moves windows to the cursor, Shift+Win+U unloads EDIDs and
 * Shift+Win+O centers the cursor on the primary screen. Win+P cycles the cursor across screens and
 * shows a popup. Releasing left Win while that popup is shown makes the screen under the cursor
 * primary.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using LibCommon;

namespace HotkeyAgent;

public class Program
{
  static int _isUnloadEdidsRunning;

  [STAThread]
  public static void Main()
  {
    using var instanceMutex = new Mutex(initiallyOwned: true, "Local\\Brasarix_Toolbox_HotkeyAgent_InstanceMutex", out bool createdNew);
    // A second instance finds the mutex already exists and exits with code 0.
    if (!createdNew)
    {
      Environment.Exit(exitCode: 0);
      return;
    }

    ParentAttacher.CloseWithParent();
    using var hook = new GlobalKeyboardHook();
    var closeHotkeyTask = RegisterCloseHotkey(hook);
    RegisterPrimaryScreenHotkey(hook);
    RegisterCenterMouseHotkey(hook);
    RegisterUnloadEdidsHotkey(hook);
    RegisterMoveWindowsToCursorHotkey(hook);
    hook.Run();
    // Blocks Main until Alt+Shift+Win+Esc completes the task. Leaving Main then disposes the hook,
    // which unhooks it.
    closeHotkeyTask.Wait();
  }

  static void RegisterMoveWindowsToCursorHotkey(GlobalKeyboardHook keyboardHook)
  {
    keyboardHook.Register(Key.W, callback: e =>
    {
      if (e is { IsKeyDown: true } && keyboardHook.IsModifierDown(ModifierKeys.Shift | ModifierKeys.Windows))
      {
        var cursorPosition = System.Windows.Forms.Control.MousePosition;
        // The cursor position is read when the key is pressed. The window moving runs on the
        // thread pool, away from the hook callback.
        Task.Run(() => Helper.MoveAllOpenWindowsToPoint(cursorPosition));

        e.Handled = true;
      }
    });
  }

  static void RegisterUnloadEdidsHotkey(GlobalKeyboardHook keyboardHook)
  {
    keyboardHook.Register(Key.U, callback: e =>
    {
      if (e is { IsKeyDown: true } && keyboardHook.IsModifierDown(ModifierKeys.Shift | ModifierKeys.Windows))
      {
        e.Handled = true;
        // Holding F7 together with the hotkey skips the confirmation box. The task is not awaited.
        _ = HandleUnloadEdidsHotkeyAsync(keyboardHook.IsKeyDown(Key.F7));
      }
    });
  }

  static async Task HandleUnloadEdidsHotkeyAsync(bool skipConfirmation)
  {
    // If a run is already in progress, the new press returns at once. The finally block resets the
    // flag, even after a refusal or an exception.
    if (Interlocked.Exchange(ref _isUnloadEdidsRunning, 1) == 1)
    {
      return;
    }

    try
    {
      if (!skipConfirmation && System.Windows.Forms.MessageBox.Show(
            "This will unload all EDIDs. Continue?",
            "Unload EDIDs",
            System.Windows.Forms.MessageBoxButtons.YesNo,
            System.Windows.Forms.MessageBoxIcon.Question)
          != System.Windows.Forms.DialogResult.Yes)
      {
        return;
      }

      // The WMI call runs on a new MTA thread instead of Main's STA thread.
      var success = await RunOnMtaThread(Helper.UnloadEdids);
      if (success)
      {
        System.Windows.Forms.MessageBox.Show("All EDIDs have been unloaded!",
          "Success",
          System.Windows.Forms.MessageBoxButtons.OK,
          System.Windows.Forms.MessageBoxIcon.Information);
      }
      else
      {
        System.Windows.Forms.MessageBox.Show("Failed to unload EDIDs!",
          "Error",
          System.Windows.Forms.MessageBoxButtons.OK,
          System.Windows.Forms.MessageBoxIcon.Error);
      }
    }
    catch (Exception e)
    {
      System.Windows.Forms.MessageBox.Show(e.Message, "Error",
        System.Windows.Forms.MessageBoxButtons.OK,
        System.Windows.Forms.MessageBoxIcon.Error);
    }
    finally
    {
      Interlocked.Exchange(ref _isUnloadEdidsRunning, 0);
    }
  }

  static Task<T> RunOnMtaThread<T>(Func<T> action)
  {
    // RunContinuationsAsynchronously keeps the code after the await from running inline on the
    // worker thread inside SetResult.
    var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
    var thread = new Thread(() =>
    {
      try
      {
        tcs.SetResult(action());
      }
      catch (Exception ex)
      {
        tcs.SetException(ex);
      }
    })
    {
      // As a background thread, it does not keep the process alive at exit.
      IsBackground = true
    };

    thread.SetApartmentState(ApartmentState.MTA);
    thread.Start();
    return tcs.Task;
  }

  static void RegisterCenterMouseHotkey(GlobalKeyboardHook keyboardHook)
  {
    keyboardHook.Register(Key.O, callback: e =>
    {
      if (e is { IsKeyDown: true } && keyboardHook.IsModifierDown(ModifierKeys.Shift | ModifierKeys.Windows))
      {
        Helper.CenterCursorOnPrimary();
        e.Handled = true;
      }
    });
  }

  static Task RegisterCloseHotkey(GlobalKeyboardHook keyboardHook)
  {
    var tcs = new TaskCompletionSource();
    keyboardHook.Register(Key.Escape, callback: e =>
    {
      if (e is { IsKeyDown: true } && keyboardHook.IsModifierDown(ModifierKeys.Alt | ModifierKeys.Shift | ModifierKeys.Windows))
      {
        tcs.SetResult();
        e.Handled = true;
      }
    });
    return tcs.Task;
  }

  static void RegisterPrimaryScreenHotkey(GlobalKeyboardHook keyboardHook)
  {
    var primaryPopup = new PrimaryPopup();
    primaryPopup.Show();
    // Showing and then hiding once creates the window, so PresentationSource.FromVisual has a
    // source when MoveToPointDpiAware runs later.
    primaryPopup.Hide();

    // Registered for the left Windows key only. It acts only while the popup is visible, that is,
    // after Win+P.
    keyboardHook.Register(Key.LWin, callback: e =>
    {
      if (e is { IsKeyUp: true } && primaryPopup.IsVisible)
      {
        primaryPopup.Hide();
        // Screen.AllScreens order differs from display device order, so the screen is mapped to
        // its device through its device name.
        var screen = System.Windows.Forms.Screen.AllScreens[Helper.PointToScreenIndex(System.Windows.Forms.Control.MousePosition)];
        DisplayUtil.SetAsPrimaryDisplay(DisplayUtil.DeviceIndexOf(screen.DeviceName));
      }
    });

    keyboardHook.Register(Key.P, callback: e =>
    {
      // Both the press and the release of P are swallowed while Win is held, so the system never
      // sees Win+P.
      if (keyboardHook.IsModifierDown(ModifierKeys.Windows))
      {
        if (e is { IsKeyDown: true })
        {
          Helper.MoveCursorToNextDisplayIndex();
          primaryPopup.MoveToPointDpiAware(System.Windows.Forms.Control.MousePosition);
          if (!primaryPopup.IsVisible)
          {
            primaryPopup.Show();
          }
        }

        e.Handled = true;
      }
    });
  }
}
