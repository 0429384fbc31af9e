/*
 * Runs the tool as one instance per session and opens a test pattern window on each attached
 * display. OnStartup claims a named mutex and exits at once if the name already exists.
 * Application_Startup then loads the saved settings, scales the grid and the windows by the factor
 * from GetScaleFactor, and shows the windows, which all share one TestpatternSettings object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using LibCommon;
using Microsoft.Win32;
using Rectangle = System.Drawing.Rectangle;

namespace AlignmentTool;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App: IDisposable
{
    private bool _disposed;
    /// <summary>
    /// Held from startup until exit or disposal, so a second launch finds the name already taken.
    /// </summary>
    private Mutex? _instanceMutex;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Prevent starting multiple instances using a mutex
        _instanceMutex = new Mutex(true, @"Local\Brasarix_Toolbox_AlignmentTool_InstanceMutex", out var createdNewMutex);
        // createdNewMutex is false when the session-local name already exists; Environment.Exit
        // ends the process here, so base.OnStartup is never reached for the second instance.
        if (!createdNewMutex)
        {
            // Instance already running
            Environment.Exit(0);
            return;
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _instanceMutex?.ReleaseMutex();
        _instanceMutex?.Dispose();
        base.OnExit(e);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Guard so that repeated Dispose calls release and dispose the mutex only once.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Dispose managed resources.
            _instanceMutex?.ReleaseMutex();
            _instanceMutex?.Dispose();
        }

        _disposed = true;
    }

    private async void Application_Startup(object sender, StartupEventArgs e)
    {
        // Create the dialog for each display and give them the corresponding arguments.
        var patternDialogs = new List<TestpatternView>();
        var patternSettings = new TestpatternSettings();

        var settingsUtil = new SettingsUtil<AlignmentToolSettings>("AlignmentTool");

        // A null result leaves the TestpatternSettings defaults in place.
        var settings = await settingsUtil.ReadSettingsAsync();
        if (settings is not null)
        {
            patternSettings.ApplySettings(settings);
        }

        // Get Brasarix machine name
        var machineName = Environment.MachineName;

        // Get scale factor to adjust grid and font size
        var scaleFactor = GetScaleFactor();

        // Adjust grid size
        patternSettings.Horiz = (int)(patternSettings.Horiz * scaleFactor);
        patternSettings.Vert = (int)(patternSettings.Vert * scaleFactor);

        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
        {
            // A device name such as \\.\DISPLAY2 yields name DISPLAY and id 2, shown as "DISPLAY
            // 2"; without a match both groups are empty and the label is a single space.
            var match = Regex.Match(screen.DeviceName, @"\\\\\.\\(?'name'[A-Za-z]+)(?'id'\d+)");
            var displayName = $"{match.Groups["name"]} {match.Groups["id"]}";
            var bounds = screen.Bounds;
            // Every view gets the same settings instance, so a change made through one window is
            // seen by all of them.
            var patternDialog = new TestpatternView(patternSettings, machineName, displayName, scaleFactor);
            // If the user manually closes a window all remaining windows will be closed
            patternDialog.IsVisibleChanged += (_, _) =>
            {
                if (patternDialog.Visibility == Visibility.Hidden)
                {
                    Environment.Exit(0);
                }
            };

            // Adjust font size
            patternDialog.FontSize *= scaleFactor;

            patternDialog.WindowStartupLocation = WindowStartupLocation.Manual;
            // Screen bounds are in physical pixels, and multiplying by the factor gives WPF units;
            // for example, at 144 DPI a 1920 by 1080 screen becomes 1280 by 720.
            patternDialog.Left = bounds.X * scaleFactor;
            patternDialog.Top = bounds.Y * scaleFactor;
            patternDialog.Width = bounds.Width * scaleFactor;
            patternDialog.Height = bounds.Height * scaleFactor;

            patternDialogs.Add(patternDialog);
        }

        foreach (var patternDialog in patternDialogs)
        {
            patternDialog.Show();
        }

    }

    /// <summary>
    /// Reads AppliedDPI for the current user and uses 96 when the value is missing. The result is
    /// 96 divided by that DPI, so 120 gives 0.8 and 96 gives 1.0.
    /// </summary>
    public static double GetScaleFactor()
    {
        var dpiValue = double.Parse(Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\Desktop\\WindowMetrics", "AppliedDPI", "96")?.ToString() ?? "96");
        var displayScaling = dpiValue / 96;

        return 100.0 / (100.0 * displayScaling);
    }
}
