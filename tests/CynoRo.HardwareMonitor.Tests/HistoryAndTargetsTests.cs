/*
 * Checks stored history, its bucketing, retention cleanup and extra write targets against the
 * shared service and the SQLite file it writes to. Several tests insert rows straight into that
 * file, stamped yesterday or about an hour back so they stay apart from live readings, and then
 * read them back over gRPC or wait for the service to act on them. Changed settings are restored
 * in finally blocks. The targets test also runs a separate stub server process and reads the
 * points it recorded over HTTP.
 */
using System.Diagnostics;
using CynoRo.HardwareMonitor.Grpc.Gen;
using Google.Protobuf.WellKnownTypes;

namespace CynoRo.HardwareMonitor.Tests;

[Collection("HardwareMonitor")]
public class HistoryAndTargetsTests(MonitorFixture f)
{
    /// <summary>
    /// Timestamp.FromDateTime accepts only UTC values, which is why every time here comes from
    /// UtcNow.
    /// </summary>
    private static Timestamp Stamp(DateTime time) => Timestamp.FromDateTime(time);

    // H6: over a range of a few seconds every kind answers its stored readings raw, in time order,
    // inside the range, and the by-id answer equals the list entry.
    [Fact]
    public async Task History_AnswersRawReadingsOverARange()
    {
        var from = DateTime.UtcNow;
        // A 3 s window at the 500 ms interval holds about six collections.
        await Task.Delay(3000);
        var to = DateTime.UtcNow;
        var all = await f.Monitor.GetHistoricalMetricsAsync(new HistoricalMetricsRequest { FromTimestamp = Stamp(from), ToTimestamp = Stamp(to) });

        var cpu = all.Cpu.CpuMetrics[0];
        // The answer echoes the requested bounds.
        Assert.Equal((Stamp(from), Stamp(to)), (cpu.From, cpu.To));
        // 3000 / 500 = 6 readings, with a range of 4 to 7 to allow for timing.
        Assert.InRange(cpu.Metrics.Count, 4, 7);
        var stamps = all.Cpu.CpuMetrics.SelectMany(c => c.Metrics.Select(m => m.Timestamp))
            .Concat(all.Ram.RamMetrics.SelectMany(r => r.Metrics.Select(m => m.Timestamp)))
            .Concat(all.Disk.DiskMetrics.SelectMany(d => d.Metrics.Select(m => m.Timestamp)))
            .Concat(all.Network.NetworkMetrics.SelectMany(n => n.Metrics.Select(m => m.Timestamp))).Select(t => t.ToDateTime()).ToList();
        // The first RAM, disk and network entries need at least four readings each as well.
        Assert.True(new[] { all.Ram.RamMetrics[0].Metrics.Count, all.Disk.DiskMetrics[0].Metrics.Count, all.Network.NetworkMetrics[0].Metrics.Count }.All(n => n >= 4));
        Assert.All(stamps, t => Assert.InRange(t, from, to));
        // Sorting the stamps and comparing with the original order checks that the answer is
        // already ascending.
        Assert.Equal(cpu.Metrics.Select(m => m.Timestamp).Order(), cpu.Metrics.Select(m => m.Timestamp));
        // The by-id answer has to equal the whole list entry, including its from and to.
        Assert.Equal(cpu, await f.Monitor.GetHistoricalCpuMetricsByCpuIdAsync(new HistoricalMetricsByHardwareRequest
        {
            HardwareId = cpu.Cpu.CpuId, FromTimestamp = Stamp(from), ToTimestamp = Stamp(to),
        }));
    }

    // Bucket choice of PrimaryDbReadService: up to 500 readings in the range come back raw; above that
    // they are averaged in 10 s, 30 s, ... 2 min buckets by count, each stamped with its slot start.
    [Theory]
    [InlineData(500, 0, 1)]
    [InlineData(501, 10, 3)]
    [InlineData(1501, 30, 5)]
    [InlineData(5001, 120, 7)]
    public async Task History_BucketSizeFollowsTheRowCount(int rows, int bucketSeconds, int hour)
    {
        var cpuId = (await f.Monitor.GetCpuListAsync(Hm.None)).Cpus[0].CpuId;
        // Yesterday at the given hour, one row per second, so each case stays inside its own hour
        // and clear of today's live readings. Even 5001 rows from 07:00 end at 08:23:20.
        var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(hour);
        // Row i has load i and the stamp start plus i seconds.
        Hm.SqlRows(f.DatabasePath, "INSERT INTO cpu_metrics (cpu_id, temperature_in_c, load_percentage, timestamp) VALUES (@p0, 0, @p1, @p2)",
            Enumerable.Range(0, rows).Select(i => new object?[] { cpuId, (double)i, start.AddSeconds(i) }));

        // The range spans exactly the inserted rows, first to last.
        var history = await f.Monitor.GetHistoricalCpuMetricsByCpuIdAsync(new HistoricalMetricsByHardwareRequest
        {
            HardwareId = cpuId, FromTimestamp = Stamp(start), ToTimestamp = Stamp(start.AddSeconds(rows - 1)),
        });

        // Raw answers are treated as 1 s buckets so the same checks apply.
        var size = Math.Max(bucketSeconds, 1);
        // The count is rows divided by the bucket size, rounded up: 501 rows in 10 s buckets give
        // 51, 1501 in 30 s give 51, 5001 in 120 s give 42, and 500 raw give 500.
        Assert.Equal((rows + size - 1) / size, history.Metrics.Count);
        // start is on a whole hour, so each stamp must be a whole number of buckets after it.
        Assert.All(history.Metrics, m => Assert.Equal(0, (m.Timestamp.ToDateTime() - start).TotalSeconds % size));
        Assert.Equal(Stamp(start), history.Metrics[0].Timestamp);
        // The first bucket averages loads 0 to size−1, giving (size−1)/2: 4.5 for 10 s, 59.5 for
        // 120 s, 0 raw. It is checked to 6 decimal places.
        Assert.Equal((size - 1) / 2.0, history.Metrics[0].LoadPercentage, 6);
    }

    // H10 and its boundary: once the retention setting changes, the cleanup worker deletes readings
    // older than it (with their thread loads) and keeps those just inside it.
    [Fact]
    public async Task Retention_CleanupDeletesReadingsOlderThanTheSetting()
    {
        const uint retention = 3600;
        var db = f.DatabasePath;
        var list = await f.Monitor.GetHardwareListAsync(Hm.None);
        // The expired rows are 5 s past the limit. The kept rows are 30 s inside it, so cleanup
        // has about 30 s to run before they expire too.
        var expired = DateTime.UtcNow.AddSeconds(-retention - 5);
        var kept = DateTime.UtcNow.AddSeconds(-retention + 30);
        // RETURNING id gives the new reading's row id, so a thread-load row can point at it.
        const string insertCpu = "INSERT INTO cpu_metrics (cpu_id, temperature_in_c, load_percentage, timestamp) VALUES (@p0, 0, 0, @p1) RETURNING id";
        var expiredCpuRow = Hm.Sql(db, insertCpu, list.Cpus[0].CpuId, expired);
        // A child row of the expired reading, which has to disappear with it.
        Hm.Sql(db, "INSERT INTO cpu_threads_load (cpu_metrics_id, thread_id, load_percentage) VALUES (@p0, 't', 0)", expiredCpuRow);
        Hm.Sql(db, insertCpu, list.Cpus[0].CpuId, kept);
        Hm.SqlRows(db, "INSERT INTO network_metrics (network_id, upload_bps, download_bps, timestamp) VALUES (@p0, 0, 0, @p1)",
            [[list.Networks[0].NetworkId, expired], [list.Networks[0].NetworkId, kept]]);
        // Counts a table's rows with exactly the given stamp. The exact match picks out only the
        // rows inserted here.
        long Left(string table, DateTime time) => Hm.Count(db, $"SELECT COUNT(*) FROM {table} WHERE timestamp = @p0", time);

        var saved = await f.Settings.GetSettingsAsync(Hm.None);
        try
        {
            await f.UpdateAsync(new Settings { PrimaryDbRetentionSeconds = retention }, "primary_db_retention_seconds");
            Assert.True(await Hm.WaitUntil(() => Left("cpu_metrics", expired) == 0 && Left("network_metrics", expired) == 0));
            Assert.Equal(0, Hm.Count(db, "SELECT COUNT(*) FROM cpu_threads_load WHERE cpu_metrics_id = @p0", expiredCpuRow));
            // Exactly one kept row each survives.
            Assert.Equal((1L, 1L), (Left("cpu_metrics", kept), Left("network_metrics", kept)));
        }
        finally
        {
            await f.RestoreAsync(saved);
        }
    }

    // H11 and target selection: the SQLite target (always) gets readings with or without a run, in
    // the primary database's schema; the InfluxDB target (not always) gets points only during a run,
    // tagged with its id. The SQLite target is given a bare file name, which lands in the service's
    // working directory (its bin folder).
    [Fact]
    public async Task Targets_AlwaysTargetWritesWithoutRunOtherOnlyDuringRun()
    {
        // testDir is the test's bin/<configuration>/<framework> folder. Five levels up from it is
        // the repository root, and BinDir builds the same bin path for another project.
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        string BinDir(string project) => Path.GetFullPath(Path.Combine(testDir.FullName, "../../../../..", project, "bin", testDir.Parent!.Name, testDir.Name));
        var dir = Directory.CreateTempSubdirectory("hm-targets-").FullName;
        // A unique name per run, so files from earlier runs are never counted.
        var name = $"hm-target-{Guid.NewGuid():N}.db";
        // The service's working directory is its bin folder, so that is where the bare file name
        // ends up.
        var file = Path.Combine(BinDir("003_CynoRoHardwareMonitor"), name);
        var port = MonitorFixture.FreePort();
        var stubDll = Path.Combine(BinDir("stubs/InfluxDb"), "InfluxDb.dll");
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(stubDll)!, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(stubDll);
        info.ArgumentList.Add($"--urls=http://127.0.0.1:{port}");
        // The stub is told where to keep its points. It is placed in a temporary folder that is
        // deleted at the end.
        info.ArgumentList.Add($"--Influx:PointsFile={Path.Combine(dir, "points.lp")}");
        using var stub = Process.Start(info)!;
        // Both redirected pipes are read so the stub cannot block on full output buffers.
        stub.BeginOutputReadLine();
        stub.BeginErrorReadLine();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        string points = "";
        // Fetches /points into points and reports whether the stub answered. A failed request
        // comes out of .Result as an AggregateException. It serves both as a readiness probe and
        // as the reader.
        bool Points() { try { points = http.GetStringAsync("/points").Result; return true; } catch (AggregateException) { return false; } }

        var saved = await f.Settings.GetSettingsAsync(Hm.None);
        var runId = Guid.NewGuid().ToString("N");
        try
        {
            // Waits until the stub answers at all.
            Assert.True(await Hm.WaitUntil(Points, 30));
            // Replaces the targets with an always-on SQLite file and a second target without
            // Always, pointed at the stub.
            await f.UpdateAsync(new Settings
            {
                Targets =
                {
                    new Target { Always = true, Sqlite = new() { FilePath = name } },
                    new Target { InfluxDb = new() { Url = $"http://127.0.0.1:{port}", Token = "cynoro-dev-token", Bucket = "hardware", Organization = "cynoro" } },
                },
            }, "targets");
            // Rows with no run id are readings written outside a run.
            const string untagged = "SELECT COUNT(*) FROM cpu_metrics WHERE monitoring_run_id IS NULL";
            Assert.True(await Hm.WaitUntil(() => File.Exists(file) && Hm.Count(file, untagged) >= 2));
            // Before any run the stub has recorded nothing.
            Assert.True(Points() && points == "");

            await f.Runs.AddMonitoringRunAsync(new HardwareMonitoringRun { RunId = runId, StartTime = Stamp(DateTime.UtcNow) });
            // Once the run starts, both targets receive readings: the stub gets RAM lines and the
            // file gets a RAM row tagged with the run id.
            Assert.True(await Hm.WaitUntil(() => Points() && points.Contains("ram_metrics,")
                && Hm.Count(file, "SELECT COUNT(*) FROM ram_metrics WHERE monitoring_run_id = @p0", runId) >= 1));
            // Every recorded line carries the run's tag.
            Assert.All(points.Split('\n', StringSplitOptions.RemoveEmptyEntries), line => Assert.Contains($"monitoring_id={runId}", line));
            Assert.Contains("cpu_metrics,", points);

            await f.Runs.StopCurrentMonitoringRunAsync(Hm.None);
            // One interval gives the last write of the run time to land.
            await Task.Delay(MonitorFixture.IntervalMs);
            Assert.True(Points());
            var written = points;
            var before = Hm.Count(file, untagged);
            await Task.Delay(3 * MonitorFixture.IntervalMs);
            // Three intervals later the stub's points are unchanged, but the file keeps gaining
            // untagged rows.
            Assert.True(Points() && points == written);
            Assert.True(Hm.Count(file, untagged) > before);

            // Builds a table.column:type list of every table except monitoring_runs and
            // sqlite_sequence, so the two schemas can be compared as a single string.
            const string schema = "SELECT group_concat(m.name || '.' || p.name || ':' || p.type, ',') FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT IN ('monitoring_runs', 'sqlite_sequence')";
            Assert.Equal(Hm.Sql(f.DatabasePath, schema), Hm.Sql(file, schema));
        }
        finally
        {
            await f.RestoreAsync(saved);
            // Stopping the run in finally covers a failure that happened mid-run.
            await f.Runs.StopCurrentMonitoringRunAsync(Hm.None);
            stub.Kill(entireProcessTree: true);
            await stub.WaitForExitAsync();
            Directory.Delete(dir, recursive: true);
            // Also removes the write-ahead log and shared-memory files next to the database.
            // File.Delete does nothing when a file is absent.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
                File.Delete(file + suffix);
        }
    }
}
