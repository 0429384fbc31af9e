/*
 * Tests the shared Logger and SettingsUtil against a tool folder unique to each test, under the
 * machine-wide application data folder. The logger must write a daily log file that names the
 * calling method. Settings must read and write camelCase JSON. Watch must report a burst of file
 * changes once after its delay, and must keep reporting after a callback fails. Dispose removes
 * and disposes every TextWriterTraceListener, releasing the files they write, and then deletes the
 * folder.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using LibCommon;

namespace LibCommon.Tests;

public sealed class LibCommonTests : IDisposable
{
    // A tool name unique to this run, so no real tool's folder is touched.
    private readonly string _toolName = "LibCommonTests_" + Guid.NewGuid().ToString("N");

    private string ToolFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AV Daldetor", "Hub", _toolName);

    public void Dispose()
    {
        // ToList copies the listeners first, because the loop removes items from the collection it
        // walks.
        foreach (var listener in Trace.Listeners.OfType<TextWriterTraceListener>().ToList())
        {
            Trace.Listeners.Remove(listener);
            listener.Dispose();
        }

        Directory.Delete(ToolFolder, recursive: true);
    }

    /// <summary>
    /// The settings type is public so the JSON serializer can build it. IntervalMs defaults to 100,
    /// and Hidden to false.
    /// </summary>
    public class ToolSettings
    {
        public int IntervalMs { get; set; } = 100;
        public bool Hidden { get; set; }
    }

    /// <summary>
    /// NoInlining keeps this method as a stack frame of its own, which matters if the logger takes
    /// the caller's name from the stack.
    /// </summary>
    [Fact]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoggerWritesTheEntryWithItsCallerToTheDaysFile()
    {
        Logger.InitializeLogger(_toolName);

        Logger.LogWarning("disk almost full");

        // The log file name uses the local date, written in invariant culture as year-month-day.
        var date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var log = File.ReadAllText(Path.Combine(ToolFolder, "logs", $"{_toolName}_{date}.log"));
        Assert.Contains($"[WARNING] {nameof(LibCommonTests)}.{nameof(LoggerWritesTheEntryWithItsCallerToTheDaysFile)}", log);
        Assert.Contains("disk almost full", log);
    }

    [Fact]
    public async Task SettingsAreReadWrittenAndAChangeIsReportedOnceAfterTheDebounce()
    {
        var settingsUtil = new SettingsUtil<ToolSettings>(_toolName);
        var settingsFile = Path.Combine(ToolFolder, "settings.json");
        await File.WriteAllTextAsync(settingsFile, "{\"intervalMs\":250,\"hidden\":true}");

        var read = await settingsUtil.ReadSettingsAsync();
        Assert.Equal((250, true), (read!.IntervalMs, read.Hidden));

        var changes = new List<ToolSettings>();
        // Watch calls back only after changes pause for invocationDelay (300 here).
        settingsUtil.Watch(settings =>
        {
            lock (changes) changes.Add(settings);
            // A failing callback is logged; the changes after it are still reported.
            return settings.IntervalMs == 750 ? Task.FromException(new IOException("callback failed")) : Task.CompletedTask;
        }, invocationDelay: 300);

        // This write and the raw write below fall within one delay. Only one callback follows,
        // carrying the last content, 750, and Hidden falls back to false.
        await settingsUtil.WriteSettingsAsync(new ToolSettings { IntervalMs = 500, Hidden = true });
        Assert.Equal("{\"intervalMs\":500,\"hidden\":true}", await File.ReadAllTextAsync(settingsFile));
        await File.WriteAllTextAsync(settingsFile, "{\"intervalMs\":750}");

        // 1500 ms leaves ample time past the 300 ms delay for the callback to run.
        await Task.Delay(1500);
        lock (changes)
        {
            var change = Assert.Single(changes);
            Assert.Equal(750, change.IntervalMs);
        }

        // The callback for 750 failed, yet this later change must still be reported.
        await File.WriteAllTextAsync(settingsFile, "{\"intervalMs\":900}");
        await Task.Delay(1500);
        lock (changes)
            Assert.Equal([750, 900], changes.Select(change => change.IntervalMs));
    }
}
