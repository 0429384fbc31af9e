/*
 * End-to-end checks against the one service process the fixture starts, all over gRPC:
 * single-instance start, the catalogue and by-id lookups, latest readings, live streams, a GPU
 * described by a sensor file, and the allow list. Every test shares that process and its database,
 * so a test that changes settings, the environment or the process itself puts them back in a
 * finally block for the tests that follow. ReadAsync gathers a bounded number of stream messages
 * under a deadline. MemTotalBytes gives an independent memory figure from the kernel to compare
 * with the reported RAM size.
 */
using System.Text;
using CynoRo.HardwareMonitor.Grpc.Gen;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace CynoRo.HardwareMonitor.Tests;

[Collection("HardwareMonitor")]
public class HardwareMonitorTests(MonitorFixture f)
{
    /// <summary>
    /// Shared empty request for every parameterless call.
    /// </summary>
    private static readonly Empty None = new();

    /// <summary>
    /// Takes the second whitespace-separated field of the MemTotal line, which the kernel gives in
    /// kibibytes, and scales it to bytes: "MemTotal: 16318412 kB" gives 16318412 × 1024 = 16 710
    /// 053 888. It throws if no such line exists.
    /// </summary>
    private static double MemTotalBytes() => 1024.0 * long.Parse(File.ReadLines("/proc/meminfo")
        .First(l => l.StartsWith("MemTotal:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);

    /// <summary>
    /// Returns up to count messages and stops early if the server ends the stream or the deadline
    /// passes. A deadline cancellation surfaces as an RpcException with status Cancelled, which is
    /// swallowed so the caller gets whatever arrived and checks the count itself.
    /// </summary>
    private static async Task<List<T>> ReadAsync<T>(IAsyncStreamReader<T> stream, int count, TimeSpan within)
    {
        using var cts = new CancellationTokenSource(within);
        var items = new List<T>();
        try
        {
            // The count test comes first so no further MoveNext is awaited once enough items are
            // in, which would otherwise wait for another interval.
            while (items.Count < count && await stream.MoveNext(cts.Token))
                items.Add(stream.Current);
        }
        catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled) { }
        return items;
    }

    // H1: the service started by the fixture created its database folder and serves; a second copy
    // exits with its message before it opens a database.
    [Fact]
    public async Task Start_SecondCopyExitsWithItsMessage()
    {
        // The fixture's service has to have created its database file, which shows that the first
        // copy got past startup.
        Assert.True(File.Exists(f.DatabasePath));
        var output = new StringBuilder();
        // The second copy gets its own port and a database under a folder that does not exist yet,
        // so if that folder is still absent at the end, the copy left before opening any database.
        var secondDb = Path.Combine(f.TempDir, "second", "x.db");
        using var second = MonitorFixture.Start(MonitorFixture.FreePort(), secondDb, output);
        // Gives the copy 30 s to leave on its own and kills it otherwise, so the test fails on the
        // message check instead of hanging.
        if (!second.WaitForExit(30_000))
            second.Kill(entireProcessTree: true);
        await second.WaitForExitAsync();
        Assert.Contains("Another instance of CynoRo Hardware Monitor is already running", output.ToString());
        Assert.False(Directory.Exists(Path.GetDirectoryName(secondDb)));
    }

    // H3: the catalogue lists this machine's CPU, memory, disks and network adapters (no GPU here).
    [Fact]
    public async Task Catalogue_ListsThisMachine()
    {
        var cpus = (await f.Monitor.GetCpuListAsync(None)).Cpus;
        var rams = (await f.Monitor.GetRamListAsync(None)).Rams;
        var disks = (await f.Monitor.GetDiskListAsync(None)).Disks;
        var networks = (await f.Monitor.GetNetworkListAsync(None)).Networks;
        Assert.NotEmpty(cpus);
        // Each CPU entry has to report the whole machine's logical processor count as its thread
        // count.
        Assert.All(cpus, cpu => Assert.Equal(Environment.ProcessorCount, cpu.ThreadCount));
        var ram = Assert.Single(rams);
        // Allows 3 % either side of the kernel figure. For 16 GiB that is roughly 15.5 to 16.5
        // GiB.
        Assert.InRange(ram.MemoryTotalB, 0.97 * MemTotalBytes(), 1.03 * MemTotalBytes());
        Assert.NotEmpty(disks);
        Assert.NotEmpty(networks);
        Assert.Empty((await f.Monitor.GetGpuListAsync(None)).Gpus);

        // Repeated fields compare element by element, so the combined list must hold the same
        // entries in the same order as each separate list.
        var all = await f.Monitor.GetHardwareListAsync(None);
        Assert.Equal(cpus, all.Cpus);
        Assert.Equal(rams, all.Rams);
        Assert.Equal(disks, all.Disks);
        Assert.Equal(networks, all.Networks);
    }

    // H3: by id, a listed id answers its item; an id the allow list does not know, and a blank id
    // (allowed, but in no table), answer an empty response rather than an error.
    [Theory]
    [InlineData("cpu")]
    [InlineData("ram")]
    [InlineData("disk")]
    [InlineData("network")]
    public async Task GetById_ListedIdAnswersItsItem_UnknownOrBlankIdAnswersEmpty(string kind)
    {
        // Per kind, builds the listed items, a way to read an item's id, and the matching by-id
        // call. All three are typed over IMessage so one loop covers all four kinds, and network
        // is the fallback arm.
        var list = await f.Monitor.GetHardwareListAsync(None);
        (IEnumerable<IMessage> items, Func<IMessage, string> id, Func<string, Task<IMessage?>> byId) = kind switch
        {
            "cpu" => (list.Cpus, m => ((Cpu)m).CpuId, async i => (await f.Monitor.GetCpuByIdAsync(new() { HardwareId = i })).Cpu),
            "ram" => (list.Rams, m => ((Ram)m).RamId, async i => (await f.Monitor.GetRamByIdAsync(new() { HardwareId = i })).Ram),
            "disk" => (list.Disks, m => ((Disk)m).DiskId, async i => (await f.Monitor.GetDiskByIdAsync(new() { HardwareId = i })).Disk),
            _ => ((IEnumerable<IMessage>, Func<IMessage, string>, Func<string, Task<IMessage?>>))
                (list.Networks, m => ((Network)m).NetworkId, async i => (await f.Monitor.GetNetworkByIdAsync(new() { HardwareId = i })).Network),
        };
        // Protobuf messages compare by value, so the by-id answer must match the listed entry
        // field for field.
        foreach (var item in items)
            Assert.Equal(item, await byId(id(item)));
        // An id shaped like the kind's ids but in no list has to come back as an unset item, not
        // an RPC error.
        Assert.Null(await byId("/" + kind + "/not-here"));
        Assert.Null(await byId(""));
    }

    // H4: logical drives come from WMI, which this machine lacks: an empty list, no drive by id.
    [Fact]
    public async Task LogicalDrives_AnswerEmptyWithoutWmi()
    {
        Assert.Empty((await f.Monitor.GetLogicalDriveListAsync(None)).Drives);
        Assert.Null((await f.Monitor.GetLogicalDriveByIdAsync(new() { HardwareId = "C:" })).Drive);
    }

    // H5: the latest readings are current, hold each figure under its own name, and follow load.
    [Fact]
    public async Task LatestReadings_AreCurrentAndFollowLoad()
    {
        var all = await f.Monitor.GetAllMetricsAsync(None);
        // Exactly one CPU entry is expected here, not merely a non-empty list.
        var cpu = Assert.Single(all.Cpu.CpuMetrics);
        // The reading must be no older than 10 s. The 1 s allowance ahead covers stamps taken by
        // the service a moment after this test read the clock.
        Assert.InRange(cpu.Metrics.Timestamp.ToDateTime(), DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow.AddSeconds(1));
        Assert.InRange(cpu.Metrics.LoadPercentage, 0, 100);
        Assert.Equal(Environment.ProcessorCount, cpu.Metrics.ThreadLoadPercentages.Count);
        var ram = Assert.Single(all.Ram.RamMetrics);
        // Used plus free must be within 1 % of the total. For 16 GiB the gap may be at most about
        // 0.16 GiB.
        Assert.Equal(ram.Ram.MemoryTotalB, ram.Metrics.UsedB + ram.Metrics.FreeB, 0.01 * ram.Ram.MemoryTotalB);
        // The load has to agree with used/total within 2 points: 8 GiB used of 16 GiB gives 50, so
        // anything from 48 to 52 passes.
        Assert.Equal(100 * ram.Metrics.UsedB / ram.Ram.MemoryTotalB, ram.Metrics.LoadPercentage, 2.0);
        Assert.NotEmpty(all.Disk.DiskMetrics);
        Assert.All(all.Disk.DiskMetrics, d => Assert.True(d.Metrics.ReadBps >= 0 && d.Metrics.WriteBps >= 0));
        // Assert.All passes on an empty list, so this holds even if no network readings exist.
        Assert.All(all.Network.NetworkMetrics, n => Assert.True(n.Metrics.UploadBps >= 0 && n.Metrics.DownloadBps >= 0));
        var byId = await f.Monitor.GetCpuMetricsByCpuIdAsync(new() { HardwareId = cpu.Cpu.CpuId });
        Assert.Equal(cpu.Cpu, byId.Cpu.Cpu);

        // Busy every core and wait for the readings to show it.
        using var stop = new CancellationTokenSource();
        // One spinning thread per logical processor, each spinning until stop is cancelled. They
        // are background threads so they cannot keep the test host alive.
        var spinners = Enumerable.Range(0, Environment.ProcessorCount)
            .Select(_ => new Thread(() => { while (!stop.IsCancellationRequested) { } }) { IsBackground = true }).ToList();
        spinners.ForEach(t => t.Start());
        double highest = 0;
        try
        {
            // Polls once per collection interval for up to 15 s and ends as soon as a reading
            // reaches 70. Keeping the maximum means one low sample does not undo an earlier high
            // one.
            for (var end = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < end && highest < 70; await Task.Delay(MonitorFixture.IntervalMs))
                highest = Math.Max(highest, (await f.Monitor.GetCpuMetricsAsync(None)).CpuMetrics[0].Metrics.LoadPercentage);
        }
        finally
        {
            // Cancelling before joining lets every spinner leave its loop. Doing it in finally
            // stops them even if a call above throws.
            stop.Cancel();
            spinners.ForEach(t => t.Join());
        }
        // 70 rather than 100 leaves room for the service's own work and for sampling between busy
        // moments.
        Assert.True(highest >= 70, $"CPU load stayed at {highest}% with every core busy");
    }

    // H7: the live streams send one message per collection interval.
    [Fact]
    public async Task Streams_SendOneMessagePerInterval()
    {
        var cpuId = (await f.Monitor.GetCpuListAsync(None)).Cpus[0].CpuId;
        // Both streams are opened before either is read, so they run side by side over the same
        // intervals.
        using var allCall = f.Monitor.StreamAllMetrics(None);
        using var cpuCall = f.Monitor.StreamCpuMetricsByCpuId(new HardwareRequest { HardwareId = cpuId });
        // 20 s is far more than three 500 ms intervals need.
        var all = await ReadAsync(allCall.ResponseStream, 3, TimeSpan.FromSeconds(20));
        var cpu = await ReadAsync(cpuCall.ResponseStream, 3, TimeSpan.FromSeconds(20));

        Assert.Equal(3, all.Count);
        Assert.All(all, m => Assert.NotEmpty(m.Cpu.CpuMetrics));
        Assert.All(all, m => Assert.Single(m.Ram.RamMetrics));
        Assert.Equal(3, cpu.Count);
        Assert.All(cpu, m => Assert.Equal(cpuId, m.CpuId));
        // For each stream, every gap between consecutive timestamps must lie between 0.8 and 1
        // interval plus 3 s. With 500 ms that is 400 to 3500 ms, which rules out two messages for
        // one collection but allows a slow collection.
        foreach (var stamps in new[] { all.Select(m => m.Cpu.CpuMetrics[0].Metrics.Timestamp), cpu.Select(m => m.Timestamp) })
        {
            var times = stamps.Select(t => t.ToDateTime()).ToList();
            for (var i = 1; i < times.Count; i++)
                Assert.InRange((times[i] - times[i - 1]).TotalMilliseconds, 0.8 * MonitorFixture.IntervalMs, MonitorFixture.IntervalMs + 3000);
        }
    }

    // H2, H3, H5, H7 with a GPU, which this machine lacks: the sensor stand-in describes the GPUs of
    // the file CYNORO_SENSORS_GPUS names. The GPU is listed with its brand and its memory in bytes,
    // and its latest reading and stream follow a value changed in the file. The GPU run has its own
    // database, so the other tests' catalogue stays without a GPU.
    [Fact]
    public async Task Gpu_FromTheSensorFileIsListedAndItsReadingsFollowTheFile()
    {
        // Saved so the finally block can restore the settings the restarted service will load.
        var saved = await f.Settings.GetSettingsAsync(None);
        var file = Path.Combine(f.TempDir, "gpus.json");
        // Writes the whole document to a side file and then renames it over the real one, so the
        // service never sees a half-written file. Sizes are given in MiB.
        void WriteGpus(int load)
        {
            File.WriteAllText(file + ".new", $$"""
                [ { "kind": "AMD", "name": "Radeon Pro W7800", "coreTemperature": 61, "coreLoad": {{load}}, "memoryUsedMb": 1024,
                    "memoryFreeMb": 31744, "memoryTotalMb": 32768, "pcieRxBytesPerSecond": 2000, "pcieTxBytesPerSecond": 1000 } ]
                """);
            File.Move(file + ".new", file, overwrite: true);
        }
        // The file has to exist before the service that reads it starts.
        WriteGpus(20);
        // A process started after this inherits the variable, so only the restarted service sees
        // it.
        Environment.SetEnvironmentVariable("CYNORO_SENSORS_GPUS", file);
        try
        {
            // A restart is needed because only a newly started process gets the variable. It also
            // brings a new port and new clients.
            await f.RestartAsync(Path.Combine(f.TempDir, "gpu", "hm.db"));

            var gpu = Assert.Single((await f.Monitor.GetGpuListAsync(None)).Gpus);
            // The memory total comes back in bytes: 32768 MiB × 1024 × 1024 = 34 359 738 368.
            Assert.Equal(("/gpu-amd/0", "Radeon Pro W7800", "AMD", 32768.0 * 1024 * 1024), (gpu.GpuId, gpu.GpuName, gpu.GpuBrand, gpu.MemoryTotalB));
            var byId = new HardwareRequest { HardwareId = gpu.GpuId };
            Assert.Equal(gpu, (await f.Monitor.GetGpuByIdAsync(byId)).Gpu);
            var latest = (await f.Monitor.GetGpuMetricsByGpuIdAsync(byId)).Gpu.Metrics;
            // Each reading matches the file: temperature 61, load 20, used 1024 MiB = 1 073 741
            // 824 bytes, free 31744 MiB in bytes, and the transfer rates 2000 and 1000 unscaled.
            Assert.Equal((61, 20, 1024.0 * 1024 * 1024, 31744.0 * 1024 * 1024, 2000, 1000),
                (latest.TemperatureInC, latest.LoadPercentage, latest.UsedB, latest.FreeB, latest.DataRxB, latest.DataTxB));

            // The stream is opened before the file changes, so its later messages must pick up the
            // new load.
            using var stream = f.Monitor.StreamGpuMetricsByGpuId(byId);
            WriteGpus(70);
            // Three messages give the service time to read the changed file; only the last one
            // must show 70.
            var streamed = await ReadAsync(stream.ResponseStream, 3, TimeSpan.FromSeconds(20));
            Assert.Equal(70, streamed[^1].LoadPercentage);
            Assert.True(await Hm.WaitUntil(() => f.Monitor.GetGpuMetricsByGpuId(byId).Gpu.Metrics.LoadPercentage == 70));
        }
        finally
        {
            // The variable is cleared first so the service started next lists no GPU again. It
            // runs on the shared database, and the saved settings are restored after that restart.
            Environment.SetEnvironmentVariable("CYNORO_SENSORS_GPUS", null);
            await f.RestartAsync();
            await f.RestoreAsync(saved);
        }
    }

    // Allow list: a device set to false is left out of lists, by-id answers, latest readings and
    // streams, but stays in GetHardwareList; the collector does not re-allow it.
    [Fact]
    public async Task AllowList_DisallowedDeviceIsHiddenExceptFromHardwareList()
    {
        var cpuId = (await f.Monitor.GetCpuListAsync(None)).Cpus[0].CpuId;
        // Disallows the machine's first CPU; the finally block allows it again even if an
        // assertion fails.
        await SetAllowed(cpuId, false);
        try
        {
            Assert.DoesNotContain(cpuId, (await f.Monitor.GetCpuListAsync(None)).Cpus.Select(c => c.CpuId));
            Assert.Null((await f.Monitor.GetCpuByIdAsync(new() { HardwareId = cpuId })).Cpu);
            // With the only CPU hidden, the latest CPU readings are empty.
            Assert.Empty((await f.Monitor.GetCpuMetricsAsync(None)).CpuMetrics);
            Assert.Null((await f.Monitor.GetCpuMetricsByCpuIdAsync(new() { HardwareId = cpuId })).Cpu);
            // The combined hardware list still names the hidden CPU.
            Assert.Contains(cpuId, (await f.Monitor.GetHardwareListAsync(None)).Cpus.Select(c => c.CpuId));

            using var allCall = f.Monitor.StreamAllMetrics(None);
            using var cpuCall = f.Monitor.StreamCpuMetricsByCpuId(new HardwareRequest { HardwareId = cpuId });
            // The all-metrics stream keeps sending: two messages arrive, with no CPU readings but
            // with the RAM reading.
            var all = await ReadAsync(allCall.ResponseStream, 2, TimeSpan.FromSeconds(20));
            Assert.Equal(2, all.Count);
            Assert.All(all, m => Assert.Empty(m.Cpu.CpuMetrics));
            Assert.All(all, m => Assert.Single(m.Ram.RamMetrics));
            // For four intervals, 2000 ms, the by-id stream of the hidden CPU sends nothing.
            // ReadAsync returns an empty list when its deadline passes.
            Assert.Empty(await ReadAsync(cpuCall.ResponseStream, 1, TimeSpan.FromMilliseconds(4 * MonitorFixture.IntervalMs)));
            // After several collections the entry is still false, so finding the CPU again does
            // not allow it back.
            Assert.False((await f.Settings.GetSettingsAsync(None)).AllowedHardwareIds[cpuId]);
        }
        finally
        {
            await SetAllowed(cpuId, true);
        }
    }

    /// <summary>
    /// Sends a one-entry map with a field mask naming only allowed_hardware_ids, and returns the
    /// settings the service answers with.
    /// </summary>
    private Task<Settings> SetAllowed(string id, bool allowed) => f.Settings.UpdateSettingsAsync(new UpdateSettingsRequest
    {
        Settings = new Settings { AllowedHardwareIds = { { id, allowed } } },
        UpdateMask = new FieldMask { Paths = { "allowed_hardware_ids" } },
    }).ResponseAsync;
}
