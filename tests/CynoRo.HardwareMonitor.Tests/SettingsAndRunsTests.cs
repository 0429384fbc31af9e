/*
 * Integration tests that drive a running hardware-monitor service through a shared fixture over
 * gRPC. They change settings and monitoring runs, then check the answers, the settings file on
 * disk and the rows the service writes to its SQLite database. Hm supplies the common pieces:
 * masked settings updates, restoring saved settings, SQL with positional @p parameters, polling
 * with a deadline and timed stream reads. Every test that changes settings or runs puts them back
 * in a finally block, because the service and its stored state are shared with the rest of the
 * collection and outlive restarts.
 */
using CynoRo.HardwareMonitor.Grpc.Gen;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Data.Sqlite;

namespace CynoRo.HardwareMonitor.Tests;

/// <summary>Calls and database look-ups shared by the settings, runs, history and target tests.</summary>
internal static class Hm
{
    /// <summary>
    /// One Empty instance, reused as the argument of every call that takes no parameters.
    /// </summary>
    public static readonly Empty None = new();

    /// <summary>
    /// The tests read this file back with the protobuf JSON parser and compare it with what
    /// GetSettings answers, to prove each update reached the disk.
    /// </summary>
    public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "AV Daldetor", "Hub", "CynoRo.HardwareMonitor", "settings.json");

    /// <summary>
    /// The mask paths are the snake_case field names. Calling with no paths sends an empty mask,
    /// which Settings_MaskRules expects to be refused with InvalidArgument. ResponseAsync is
    /// returned so that a refusal surfaces as an RpcException when the task is awaited.
    /// </summary>
    public static Task<Settings> UpdateAsync(this MonitorFixture f, Settings settings, params string[] paths) =>
        f.Settings.UpdateSettingsAsync(new UpdateSettingsRequest { Settings = settings, UpdateMask = new FieldMask { Paths = { paths } } }).ResponseAsync;

    /// <summary>Puts back every field of the settings read before a test changed them.</summary>
    public static Task<Settings> RestoreAsync(this MonitorFixture f, Settings saved) =>
        f.UpdateAsync(saved, "monitoring_enabled", "monitoring_interval_ms", "targets", "allowed_hardware_ids", "primary_db_retention_seconds");

    /// <summary>Runs a statement once per argument row in one transaction on a SQLite file; answers the last first column.</summary>
    public static object? SqlRows(string file, string sql, IEnumerable<object?[]> rows)
    {
        // With pooling off, disposing the connection closes the database file instead of parking
        // it in a pool, so the file is not left held open after the call.
        using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
        connection.Open();
        // All rows run inside one transaction. If any statement throws, Commit is never reached
        // and disposing the transaction rolls every row back.
        using var transaction = connection.BeginTransaction();
        object? last = null;
        foreach (var args in rows)
        {
            // A new command is created for each row, so parameters bound for one row never carry
            // over into the next.
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue($"@p{i}", args[i] ?? DBNull.Value);
            // ExecuteScalar gives the first column of the first result row, or null when there is
            // none. Only the last row's value survives the loop, and an empty rows sequence
            // returns null.
            last = command.ExecuteScalar();
        }
        transaction.Commit();
        return last;
    }

    /// <summary>
    /// [args] wraps the arguments as a single row. Calling it with no arguments therefore still
    /// runs the statement once, with no parameters.
    /// </summary>
    public static object? Sql(string file, string sql, params object?[] args) => SqlRows(file, sql, [args]);

    /// <summary>
    /// Convert.ToInt64 turns the SQLite integer into a long, and it turns a null result into 0.
    /// </summary>
    public static long Count(string file, string sql, params object?[] args) => Convert.ToInt64(Sql(file, sql, args));

    /// <summary>
    /// Order of steps: the condition is tested, then the deadline, then 200 ms pass before the next
    /// test. The condition therefore always runs at least once, and a condition that turns true on
    /// the poll just after the deadline still counts. The 15 s default allows about 75 polls.
    /// </summary>
    public static async Task<bool> WaitUntil(Func<bool> condition, double seconds = 15)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(200))
            if (DateTime.UtcNow > end)
                return false;
        return true;
    }

    /// <summary>The stream's next message, or null when none comes in time (the call is then cancelled).</summary>
    public static async Task<T?> NextAsync<T>(IAsyncStreamReader<T> stream, double seconds) where T : class
    {
        // The token cancels the pending MoveNext once the time is up. gRPC then reports the
        // cancellation as an RpcException with status Cancelled, which is turned into null below.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        try
        {
            // MoveNext also answers false when the server ends the stream, and that case is
            // reported as null too.
            return await stream.MoveNext(cts.Token) ? stream.Current : null;
        }
        catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled)
        {
            return null;
        }
    }
}

/// <summary>
/// Every class in this collection shares one MonitorFixture, and xUnit runs the collection's tests
/// one after another, so they never change the shared service at the same time.
/// </summary>
[Collection("HardwareMonitor")]
public class SettingsAndRunsTests(MonitorFixture f)
{
    private long CountTagged(string table, string runId) =>
        Hm.Count(f.DatabasePath, $"SELECT COUNT(*) FROM {table} WHERE monitoring_run_id = @p0", runId);

    // H2: each interval the collector stores a reading per device, and puts every device it finds back
    // on the allow list (allowed) while an entry for a device it does not find stays as it was.
    [Fact]
    public async Task Collector_StoresAReadingEachIntervalAndAllowsFoundHardware()
    {
        // The settings are read first so that the finally block can put every field back.
        var saved = await f.Settings.GetSettingsAsync(Hm.None);
        var list = await f.Monitor.GetHardwareListAsync(Hm.None);
        // Gathers the ids of every CPU, RAM module, disk and network adapter the service reports,
        // in one list.
        var ids = list.Cpus.Select(c => c.CpuId).Concat(list.Rams.Select(r => r.RamId))
            .Concat(list.Disks.Select(d => d.DiskId)).Concat(list.Networks.Select(n => n.NetworkId)).ToList();
        try
        {
            // Only allowed_hardware_ids is masked, and it holds just an id that no device has, set
            // to false. The wait below then needs the collector to mark every found id true while
            // this entry keeps its false value.
            await f.UpdateAsync(new Settings { AllowedHardwareIds = { { "/test/gone", false } } }, "allowed_hardware_ids");
            // now starts as saved only so that it is assigned before the lambda. Each poll
            // overwrites it with fresh settings.
            Settings now = saved;
            Assert.True(await Hm.WaitUntil(() =>
            {
                // The blocking GetSettings call is used because WaitUntil takes a synchronous
                // condition.
                now = f.Settings.GetSettings(Hm.None);
                return ids.All(id => now.AllowedHardwareIds.TryGetValue(id, out var allowed) && allowed);
            }));
            // The indexer throws if the collector dropped the entry, so this line fails both when
            // the entry is removed and when it is flipped to true.
            Assert.False(now.AllowedHardwareIds["/test/gone"]);

            const string cpuRows = "SELECT COUNT(*) FROM cpu_metrics WHERE cpu_id = @p0";
            // Indexing Cpus[0] needs at least one CPU in the hardware list.
            var before = Hm.Count(f.DatabasePath, cpuRows, list.Cpus[0].CpuId);
            // Six intervals should add about six rows for this CPU. The 3–7 range below leaves
            // room for timer jitter at both ends of the window.
            await Task.Delay(6 * MonitorFixture.IntervalMs);
            Assert.InRange(Hm.Count(f.DatabasePath, cpuRows, list.Cpus[0].CpuId) - before, 3, 7);
        }
        finally
        {
            // Restores every field, including the allow list changed above.
            await f.RestoreAsync(saved);
        }
    }

    // H8: a masked update answers the stored settings, is written to the settings file, survives a
    // restart, and the collector follows the interval and the enabled flag.
    [Fact]
    public async Task Settings_MaskedUpdateIsSavedSurvivesRestartAndIsFollowed()
    {
        // The settings are read first so that the finally block can put every field back.
        var saved = await f.Settings.GetSettingsAsync(Hm.None);
        try
        {
            // The allow list keeps all saved entries and adds "/test/gone" set to false. The
            // collection initializer first copies the map, then adds the extra entry.
            var wanted = new Settings
            {
                MonitoringIntervalMs = 1000,
                PrimaryDbRetentionSeconds = 7200,
                Targets = { new Target { InfluxDb = new() { Url = "http://127.0.0.1:9", Token = "t", Bucket = "b", Organization = "o" } } },
                AllowedHardwareIds = { saved.AllowedHardwareIds, { "/test/gone", false } },
            };
            // monitoring_enabled is left out of the mask, so the stored flag must survive even
            // though wanted leaves it at false.
            var answer = await f.UpdateAsync(wanted, "monitoring_interval_ms", "primary_db_retention_seconds", "targets", "allowed_hardware_ids");
            // The expected settings take the unmasked enabled flag from saved, so the whole
            // message can be compared in one step.
            wanted.MonitoringEnabled = saved.MonitoringEnabled;
            Assert.Equal(wanted, answer);
            Assert.Equal(answer, Settings.Parser.ParseJson(await File.ReadAllTextAsync(Hm.SettingsFile)));

            // Reads three streamed messages under a 1000 ms interval. Each message must carry at
            // least one RAM entry, and a missing message (null) fails the test through the null
            // dereference.
            using (var call = f.Monitor.StreamAllMetrics(Hm.None))
            {
                var stamps = new List<DateTime>();
                for (var i = 0; i < 3; i++)
                    stamps.Add((await Hm.NextAsync(call.ResponseStream, 10))!.Ram.RamMetrics[0].Metrics.Timestamp.ToDateTime());
                // Zipping stamps.Skip(1) with stamps pairs each stamp with the one before it, for
                // example (s1, s0) and (s2, s1). Each gap must fall between 900 and 4000 ms.
                Assert.All(stamps.Skip(1).Zip(stamps), p => Assert.InRange((p.First - p.Second).TotalMilliseconds, 900, 4000));
            }

            // After the restart, GetSettings must answer exactly what the update returned, which
            // shows the settings came back from the file.
            await f.RestartAsync();
            Assert.Equal(answer, await f.Settings.GetSettingsAsync(Hm.None));

            // An empty Settings under the monitoring_enabled mask sets the flag to its default,
            // false.
            await f.UpdateAsync(new Settings(), "monitoring_enabled");
            // The pause lets the service act on the disabled flag before a new stream opens. That
            // stream must then stay silent for 3 s.
            await Task.Delay(1000);
            using (var call = f.Monitor.StreamAllMetrics(Hm.None))
                Assert.Null(await Hm.NextAsync(call.ResponseStream, 3));
            // After monitoring is turned back on, a message must arrive within 5 s.
            await f.UpdateAsync(new Settings { MonitoringEnabled = true }, "monitoring_enabled");
            using (var call = f.Monitor.StreamAllMetrics(Hm.None))
                Assert.NotNull(await Hm.NextAsync(call.ResponseStream, 5));
        }
        finally
        {
            // Restores every field, including the flag and the interval changed above.
            await f.RestoreAsync(saved);
        }
    }

    // Mask handling: only masked fields change (the request's others are ignored), an unknown path
    // changes nothing, an empty mask and a zero interval or retention are refused, and paths before
    // the refused one stay applied. The file always holds what GetSettings answers.
    [Theory]
    [InlineData("primary_db_retention_seconds", 3600u, StatusCode.OK, 3600u)]
    [InlineData("nothing_here", 3600u, StatusCode.OK, 172800u)]
    [InlineData("", 3600u, StatusCode.InvalidArgument, 172800u)]
    [InlineData("primary_db_retention_seconds", 0u, StatusCode.InvalidArgument, 172800u)]
    [InlineData("primary_db_retention_seconds,monitoring_interval_ms", 3600u, StatusCode.InvalidArgument, 3600u)]
    [InlineData("monitoring_interval_ms,primary_db_retention_seconds", 3600u, StatusCode.InvalidArgument, 172800u)]
    public async Task Settings_MaskRules(string paths, uint retention, StatusCode status, uint storedRetention)
    {
        // Rows that expect no change list 172800, so they hold only while 172800 s (48 h) is the
        // stored retention at the start. RestoreAsync in each finally keeps it there.
        var saved = await f.Settings.GetSettingsAsync(Hm.None);
        try
        {
            // Enabled false and interval 0 are sent on every row. They must never land unless
            // their own path is masked, and a masked zero interval must be refused.
            var request = new Settings { MonitoringEnabled = false, MonitoringIntervalMs = 0, PrimaryDbRetentionSeconds = retention };
            // Case traces: "" gives no paths after the split, which is an empty mask and
            // InvalidArgument. With "retention, interval", retention 3600 is applied before
            // interval 0 is refused, so 3600 is stored. With "interval, retention", the refusal
            // comes first, so 172800 remains. Record.ExceptionAsync answers null when the call
            // succeeds.
            var error = await Record.ExceptionAsync(() => f.UpdateAsync(request, paths.Split(',', StringSplitOptions.RemoveEmptyEntries)));
            Assert.Equal(status, (error as RpcException)?.StatusCode ?? StatusCode.OK);

            // Only the retention may differ from the saved settings. Any other field that changed
            // would fail the comparison.
            var expected = saved.Clone();
            expected.PrimaryDbRetentionSeconds = storedRetention;
            var stored = await f.Settings.GetSettingsAsync(Hm.None);
            Assert.Equal(expected, stored);
            // The file must match the stored settings even after a refused or partly applied
            // update.
            Assert.Equal(stored, Settings.Parser.ParseJson(await File.ReadAllTextAsync(Hm.SettingsFile)));
        }
        finally
        {
            await f.RestoreAsync(saved);
        }
    }

    // H9: a run is added, read, edited by mask and stopped; the state stream follows; readings taken
    // during the run carry its id and none after it is stopped. A restart restores the run (H1).
    [Fact]
    public async Task Runs_AddUpdateStopStreamAndTagReadings()
    {
        // The state stream is opened before the run is added. Its first message reports the
        // current state, which is expected to be Inactive, so no run may be current when the test
        // starts.
        using var state = f.Runs.StreamMonitoringRunState(Hm.None);
        Assert.Equal(MonitoringRunState.Inactive, (await Hm.NextAsync(state.ResponseStream, 5))!.State);
        // The "N" format gives 32 hex digits with no dashes.
        var runId = Guid.NewGuid().ToString("N");
        var start = Timestamp.FromDateTime(DateTime.UtcNow);
        try
        {
            // The added run must come back exactly as sent, with no end time filled in.
            var added = (await f.Runs.AddMonitoringRunAsync(new HardwareMonitoringRun { RunId = runId, StartTime = start })).CurrentRun;
            Assert.Equal(new HardwareMonitoringRun { RunId = runId, StartTime = start }, added);
            Assert.Equal(MonitoringRunState.Active, (await Hm.NextAsync(state.ResponseStream, 5))!.State);
            Assert.Equal(added, (await f.Runs.GetCurrentMonitoringRunAsync(Hm.None)).CurrentRun);

            // An end time still ahead keeps the run current, across the restart too.
            var earlier = Timestamp.FromDateTime(start.ToDateTime().AddMinutes(-1));
            // An end time ten minutes ahead keeps the run current while readings are collected and
            // across the restart.
            var ahead = Timestamp.FromDateTime(DateTime.UtcNow.AddMinutes(10));
            // Both start_time and end_time are masked, so both are replaced, and the run id stays
            // as it was.
            var updated = await f.Runs.UpdateCurrentMonitoringRunAsync(new UpdateCurrentRunRequest
            {
                StartTime = earlier,
                EndTime = ahead,
                UpdateMask = new FieldMask { Paths = { "start_time", "end_time" } },
            });
            Assert.Equal(new HardwareMonitoringRun { RunId = runId, StartTime = earlier, EndTime = ahead }, updated);

            // Waits for at least two tagged readings. The thread-load bound assumes one row per
            // logical processor for each reading, so two readings give 2 × ProcessorCount rows.
            Assert.True(await Hm.WaitUntil(() => CountTagged("cpu_metrics", runId) >= 2 && CountTagged("ram_metrics", runId) >= 2
                && CountTagged("cpu_threads_load", runId) >= 2 * Environment.ProcessorCount));

            await f.RestartAsync();
            // The restart drops the earlier stream, so a new one is opened. Its first message must
            // be Active, which shows the run was restored.
            using var restored = f.Runs.StreamMonitoringRunState(Hm.None);
            Assert.Equal(MonitoringRunState.Active, (await Hm.NextAsync(restored.ResponseStream, 5))!.State);
            // end_time is masked but left unset in the request, which clears the end time rather
            // than being ignored.
            var cleared = await f.Runs.UpdateCurrentMonitoringRunAsync(new UpdateCurrentRunRequest { UpdateMask = new FieldMask { Paths = { "end_time" } } });
            Assert.Equal(new HardwareMonitoringRun { RunId = runId, StartTime = earlier }, cleared);
            Assert.Equal(cleared, (await f.Runs.GetCurrentMonitoringRunAsync(Hm.None)).CurrentRun);
            var stopped = (await f.Runs.StopCurrentMonitoringRunAsync(Hm.None)).CurrentRun;
            Assert.Equal(runId, stopped.RunId);
            // The end time set by stopping must fall between the original start time and now.
            Assert.InRange(stopped.EndTime.ToDateTime(), start.ToDateTime(), DateTime.UtcNow);
            Assert.Equal(MonitoringRunState.Inactive, (await Hm.NextAsync(restored.ResponseStream, 5))!.State);
            Assert.Null((await f.Runs.GetCurrentMonitoringRunAsync(Hm.None)).CurrentRun);
            // The stopped run, end time included, must appear among all runs exactly as Stop
            // answered it.
            Assert.Contains(stopped, (await f.Runs.GetAllMonitoringRunsAsync(Hm.None)).Runs);

            // Waits one interval first, so a reading already under way when the run stopped can
            // land before the baseline count is taken.
            await Task.Delay(MonitorFixture.IntervalMs);
            var tagged = CountTagged("cpu_metrics", runId);
            await Task.Delay(3 * MonitorFixture.IntervalMs);
            Assert.Equal(tagged, CountTagged("cpu_metrics", runId));
        }
        finally
        {
            // Stop is also called when no run is current; Runs_RefusalsAndEndingByEndTime expects
            // that to answer no run.
            await f.Runs.StopCurrentMonitoringRunAsync(Hm.None);
        }
    }

    // Run rules: without a current run, stop answers no run and an update is refused; while one is
    // current, adding another is refused, an empty mask is refused and an unknown path changes
    // nothing; an end_time set to now ends the run, after which a new one may be added.
    [Fact]
    public async Task Runs_RefusalsAndEndingByEndTime()
    {
        // The request is built now, and its end time is refreshed before it is used to end the
        // run.
        var update = new UpdateCurrentRunRequest { EndTime = Timestamp.FromDateTime(DateTime.UtcNow), UpdateMask = new() { Paths = { "end_time" } } };
        // Stop without a current run answers no run instead of failing, which also confirms that
        // no run is current yet.
        Assert.Null((await f.Runs.StopCurrentMonitoringRunAsync(Hm.None)).CurrentRun);
        Assert.Equal(StatusCode.FailedPrecondition,
            (await Assert.ThrowsAsync<RpcException>(() => f.Runs.UpdateCurrentMonitoringRunAsync(update).ResponseAsync)).StatusCode);

        var run = new HardwareMonitoringRun { RunId = Guid.NewGuid().ToString("N"), StartTime = Timestamp.FromDateTime(DateTime.UtcNow) };
        var second = new HardwareMonitoringRun { RunId = Guid.NewGuid().ToString("N"), StartTime = run.StartTime };
        try
        {
            await f.Runs.AddMonitoringRunAsync(run);
            // Adding a second run while one is current is refused, and the status detail must name
            // the current run's id.
            var refused = await Assert.ThrowsAsync<RpcException>(() => f.Runs.AddMonitoringRunAsync(second).ResponseAsync);
            Assert.Equal(StatusCode.FailedPrecondition, refused.StatusCode);
            Assert.Contains(run.RunId, refused.Status.Detail);
            // Leaving the mask out is an empty mask, so the update is refused even though a start
            // time is given.
            Assert.Equal(StatusCode.InvalidArgument, (await Assert.ThrowsAsync<RpcException>(() =>
                f.Runs.UpdateCurrentMonitoringRunAsync(new UpdateCurrentRunRequest { StartTime = second.StartTime }).ResponseAsync)).StatusCode);
            // start_time is masked without a value, and the test expects clearing the start time
            // to be refused.
            Assert.Equal(StatusCode.InvalidArgument, (await Assert.ThrowsAsync<RpcException>(() =>
                f.Runs.UpdateCurrentMonitoringRunAsync(new UpdateCurrentRunRequest { UpdateMask = new() { Paths = { "start_time" } } }).ResponseAsync)).StatusCode);
            // "startTime" is not a recognised path, because paths are snake_case. The day-old
            // start time is therefore ignored, and the run comes back unchanged.
            Assert.Equal(run, await f.Runs.UpdateCurrentMonitoringRunAsync(new UpdateCurrentRunRequest
            {
                StartTime = Timestamp.FromDateTime(DateTime.UtcNow.AddDays(-1)),
                UpdateMask = new() { Paths = { "startTime" } },
            }));

            // The end time is refreshed to the current moment, so the update sets an end time that
            // is not in the future.
            update.EndTime = Timestamp.FromDateTime(DateTime.UtcNow);
            // The answer must carry the end time as sent. The run is then no longer current, and a
            // new one can be added.
            Assert.Equal(update.EndTime, (await f.Runs.UpdateCurrentMonitoringRunAsync(update)).EndTime);
            Assert.Null((await f.Runs.GetCurrentMonitoringRunAsync(Hm.None)).CurrentRun);
            Assert.Equal(second, (await f.Runs.AddMonitoringRunAsync(second)).CurrentRun);
        }
        finally
        {
            // Stops the second run added above, or does nothing if an assertion failed before it
            // was added.
            await f.Runs.StopCurrentMonitoringRunAsync(Hm.None);
        }
    }
}
