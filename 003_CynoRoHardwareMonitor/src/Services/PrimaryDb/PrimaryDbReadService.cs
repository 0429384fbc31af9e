/*
 * Serves read-only views of the hardware catalog and its stored metrics, turning database rows
 * into generated protobuf response messages. Catalog lookups pass straight to the hardware
 * repository. Metric reads run as Dapper SQL on the shared database context's connection, after
 * EnsureReady has been called. Per-device methods return either the newest sample or a time range;
 * list methods walk the catalog and call the per-device method for each device in turn; the
 * all-metrics methods chain those lists for CPU, RAM, GPU, disk and network. Historical reads
 * first count matching rows, so that PickBucket can choose between raw rows and averaged time
 * buckets.
 */
using Dapper;
using Google.Protobuf.WellKnownTypes;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Db.Cpu;
using CynoRo.HardwareMonitor.Models.Db.Disk;
using CynoRo.HardwareMonitor.Models.Db.Gpu;
using CynoRo.HardwareMonitor.Models.Db.Network;
using CynoRo.HardwareMonitor.Models.Db.Ram;
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;

// ReSharper disable RedundantDefaultMemberInitializer

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

/// <summary>
/// Holds no state of its own beyond the two injected collaborators. Every call awaits its database
/// work one step after another, so the cost of a list or all-metrics call grows with the number of
/// catalogued devices.
/// </summary>
public class PrimaryDbReadService
{
    /// <summary>
    /// Supplies the Connection used for all metric SQL in this class, and the EnsureReady call that
    /// each per-device metric method makes before touching it.
    /// </summary>
    private readonly PrimaryDbContext _dbContext;
    /// <summary>
    /// The source of device identity rows for the catalog lookups, the list calls and the by-id
    /// calls; metric queries never read the catalog tables directly.
    /// </summary>
    private readonly PrimaryHardwareRepository _catalogRepository;

    public PrimaryDbReadService(PrimaryDbContext dbContext, PrimaryHardwareRepository catalogRepository)
    {
        _dbContext = dbContext;
        _catalogRepository = catalogRepository;
    }

    /// <summary>
    /// The ten catalog methods from here down forward their repository task without awaiting it.
    /// Exceptions and null results therefore reach the caller unchanged, and EnsureReady is not
    /// called on this path.
    /// </summary>
    public Task<IEnumerable<Cpu>> GetCpuListAsync()
    {
        return _catalogRepository.GetCpuListAsync();
    }

    public Task<Cpu> GetCpuByIdAsync(string cpuId)
    {
        return _catalogRepository.GetCpuByIdAsync(cpuId);
    }

    public Task<IEnumerable<Ram>> GetRamListAsync()
    {
        return _catalogRepository.GetRamListAsync();
    }

    public Task<Ram?> GetRamByIdAsync(string ramId)
    {
        return _catalogRepository.GetRamByIdAsync(ramId);
    }

    public Task<IEnumerable<Gpu>> GetGpuListAsync()
    {
        return _catalogRepository.GetGpuListAsync();
    }

    public Task<Gpu?> GetGpuByIdAsync(string gpuId)
    {
        return _catalogRepository.GetGpuByIdAsync(gpuId);
    }

    public Task<IEnumerable<Disk>> GetDiskListAsync()
    {
        return _catalogRepository.GetDiskListAsync();
    }

    public Task<Disk?> GetDiskByIdAsync(string diskId)
    {
        return _catalogRepository.GetDiskByIdAsync(diskId);
    }

    public Task<IEnumerable<Network>> GetNetworkListAsync()
    {
        return _catalogRepository.GetNetworkListAsync();
    }

    public Task<Network?> GetNetworkByIdAsync(string networkId)
    {
        return _catalogRepository.GetNetworkByIdAsync(networkId);
    }

    /// <summary>
    /// Awaits the five catalog lists one after another rather than concurrently, appending each
    /// into the repeated fields of a fresh HardwareList. An empty catalog category leaves its
    /// repeated field empty rather than null.
    /// </summary>
    public async Task<HardwareList> GetHardwareListAsync()
    {
        var result = new HardwareList();
        result.Cpus.AddRange(await GetCpuListAsync());
        result.Rams.AddRange(await GetRamListAsync());
        result.Gpus.AddRange(await GetGpuListAsync());
        result.Disks.AddRange(await GetDiskListAsync());
        result.Networks.AddRange(await GetNetworkListAsync());
        return result;
    }

    /// <summary>
    /// Builds the newest CPU sample together with its per-thread loads. An unknown id and a CPU
    /// with no samples both yield an empty response whose Cpu is unset, even though the return type
    /// allows null. GetCpuMetricsAsync relies on that unset Cpu to skip the device.
    /// </summary>
    public async Task<CpuMetricsResponse?> GetCpuMetricsByCpuIdAsync(string cpuId)
    {
        // Called before the id lookup and before any query on Connection, so that both SQL
        // statements below run only after the context has had its chance to prepare.
        _dbContext.EnsureReady();
        var cpu = await GetCpuByIdAsync(cpuId);
        // Returns an empty message instead of null so that callers can test the Cpu property
        // without first checking the response itself.
        if (cpu == null)
            return new CpuMetricsResponse();

        // ORDER BY timestamp DESC with LIMIT 1 picks the single newest row. The quoted aliases
        // match the DbCpuMetrics property names so that Dapper can map the columns by name.
        const string fetchLatestMetricsSql =
            """
            SELECT cm.id as "Id", cm.cpu_id as "CpuId", cm.temperature_in_c as "TemperatureInC", cm.load_percentage as "LoadPercentage", cm.timestamp as "Timestamp"
            FROM cpu_metrics cm
            WHERE cm.cpu_id = @CpuId
            ORDER BY cm.timestamp DESC
            LIMIT 1
            """;

        // Reads every thread-load row linked to one metrics row through its id. The thread loads
        // are therefore tied to a specific sample rather than to the CPU as a whole.
        const string fetchLatestMetricsThreadLoadSql =
            """
            SELECT ctl.id as "Id", ctl.cpu_metrics_id as "CpuMetricsId", ctl.thread_id as "ThreadId", ctl.load_percentage as "LoadPercentage"
            FROM cpu_threads_load ctl
            WHERE ctl.cpu_metrics_id = @CpuMetricsId
            ORDER BY ctl.cpu_metrics_id ASC, ctl.thread_id ASC
            """;

        // QuerySingleOrDefaultAsync returns null when no row matches and throws on more than one.
        // The LIMIT 1 above keeps the result to at most one row.
        var latestMetrics = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbCpuMetrics?>(
            fetchLatestMetricsSql,
            new { CpuId = cpuId }
        );
        // A CPU that exists in the catalog but has never been sampled ends here, producing the
        // same empty response as an unknown id.
        if (latestMetrics == null)
            return new CpuMetricsResponse();

        // Uses the Id of the newest sample found above, so this second query has to run after the
        // first and cannot be issued in parallel with it.
        var latestThreadLoads = await _dbContext.Connection.QueryAsync<DbCpuThreadLoad>(
            fetchLatestMetricsThreadLoadSql,
            new { CpuMetricsId = latestMetrics.Id }
        );

        // SpecifyKind relabels the stored DateTime as UTC without shifting its clock value. This
        // matters because Timestamp.FromDateTime throws for any Kind other than Utc. The same
        // pattern appears in every conversion below, so stored timestamps are assumed to already
        // be UTC.
        var result = new CpuMetricsResponse
        {
            Cpu = new CpuWithMetrics
            {
                Cpu = cpu,
                Metrics = new CpuMetrics
                {
                    CpuId = latestMetrics.CpuId,
                    TemperatureInC = latestMetrics.TemperatureInC,
                    LoadPercentage = latestMetrics.LoadPercentage,
                    Timestamp = Timestamp.FromDateTime(
                        DateTime.SpecifyKind(latestMetrics.Timestamp, DateTimeKind.Utc)
                    )
                }
            }
        };
        // ToDictionary keys the loads by ThreadId, so thread ids have to be unique per metrics
        // row: two rows with the same id make ToDictionary throw. If no thread rows exist, the map
        // stays empty.
        result.Cpu.Metrics.ThreadLoadPercentages.Add(
            latestThreadLoads.ToDictionary(t => t.ThreadId, t => t.LoadPercentage)
        );
        return result;
    }

    /// <summary>
    /// Calls the per-CPU method once per catalogued CPU and keeps only the inner CpuWithMetrics.
    /// For example, three CPUs of which one has no samples produce two entries. Each CPU costs one
    /// id lookup plus two queries, all awaited in sequence.
    /// </summary>
    public async Task<CpuMetricsListResponse> GetCpuMetricsAsync()
    {
        var result = new CpuMetricsListResponse();
        foreach (var cpu in await GetCpuListAsync())
        {
            var cpuWithMetrics = await GetCpuMetricsByCpuIdAsync(cpu.CpuId);
            // The null-conditional covers both a null response and an empty one. Skipping both
            // means that unknown and unsampled devices never reach the list.
            if (cpuWithMetrics?.Cpu != null)
                result.CpuMetrics.Add(cpuWithMetrics.Cpu);
        }

        return result;
    }

    /// <summary>
    /// Same shape as the CPU version but without the thread-load step: look up the RAM, take its
    /// newest ram_metrics row, and return an empty response when either is missing.
    /// </summary>
    public async Task<RamMetricsResponse?> GetRamMetricsByRamIdAsync(string ramId)
    {
        _dbContext.EnsureReady();
        var ram = await GetRamByIdAsync(ramId);
        if (ram == null)
            return new RamMetricsResponse();

        const string fetchLatestMetricsSql =
            """
            SELECT rm.id as "Id", rm.ram_id as "RamId", rm.load_percentage as "LoadPercentage", rm.used_b as "UsedB", rm.free_b as "FreeB", rm.timestamp as "Timestamp"
            FROM ram_metrics rm
            WHERE rm.ram_id = @RamId
            ORDER BY rm.timestamp DESC
            LIMIT 1
            """;

        // With no second query to follow, the newest row is the only database read after the id
        // lookup.
        var latestMetrics = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbRamMetrics?>(
            fetchLatestMetricsSql,
            new { RamId = ramId }
        );
        // An empty RamMetricsResponse leaves Ram unset, which GetRamMetricsAsync treats as "skip
        // this device".
        if (latestMetrics == null)
            return new RamMetricsResponse();

        // The byte counts and the load are copied as stored, without conversion. Only the
        // timestamp is relabelled as UTC so that FromDateTime accepts it.
        return new RamMetricsResponse
        {
            Ram = new RamWithMetrics
            {
                Ram = ram,
                Metrics = new RamMetrics
                {
                    RamId = latestMetrics.RamId,
                    LoadPercentage = latestMetrics.LoadPercentage,
                    UsedB = latestMetrics.UsedB,
                    FreeB = latestMetrics.FreeB,
                    Timestamp = Timestamp.FromDateTime(
                        DateTime.SpecifyKind(latestMetrics.Timestamp, DateTimeKind.Utc)
                    )
                }
            }
        };
    }

    /// <summary>
    /// Loops the RAM catalog and keeps each device that has both a catalog row and at least one
    /// sample, awaiting one device at a time.
    /// </summary>
    public async Task<RamMetricsListResponse> GetRamMetricsAsync()
    {
        var result = new RamMetricsListResponse();
        foreach (var ram in await GetRamListAsync())
        {
            var ramWithMetrics = await GetRamMetricsByRamIdAsync(ram.RamId);
            // Adds only the inner RamWithMetrics rather than the whole response, which matches the
            // repeated field type of RamMetricsListResponse.
            if (ramWithMetrics?.Ram != null)
                result.RamMetrics.Add(ramWithMetrics.Ram);
        }

        return result;
    }

    /// <summary>
    /// Returns the newest GPU sample, with the same empty-response rule for an unknown id or no
    /// samples as the CPU and RAM versions.
    /// </summary>
    public async Task<GpuMetricsResponse?> GetGpuMetricsByGpuIdAsync(string gpuId)
    {
        _dbContext.EnsureReady();
        var gpu = await GetGpuByIdAsync(gpuId);
        if (gpu == null)
            return new GpuMetricsResponse();

        const string fetchLatestMetricsSql =
            """
            SELECT gm.id as "Id", gm.gpu_id as "GpuId", gm.temperature_in_c as "TemperatureInC", gm.load_percentage as "LoadPercentage", gm.used_b as "UsedB", gm.free_b as "FreeB", gm.data_rx_b as "DataRxB", gm.data_tx_b as "DataTxB", gm.timestamp as "Timestamp"
            FROM gpu_metrics gm
            WHERE gm.gpu_id = @GpuId
            ORDER BY gm.timestamp DESC
            LIMIT 1
            """;

        // Selects all eight GPU columns from the single newest row. The aliases have to match
        // DbGpuMetrics for Dapper's by-name mapping.
        var latestMetrics = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbGpuMetrics?>(
            fetchLatestMetricsSql,
            new { GpuId = gpuId }
        );
        if (latestMetrics == null)
            return new GpuMetricsResponse();

        // Copies the temperature, load, memory and transfer counters field by field. A new column
        // therefore needs changes to the SQL, to DbGpuMetrics and to this initializer.
        return new GpuMetricsResponse
        {
            Gpu = new GpuWithMetrics
            {
                Gpu = gpu,
                Metrics = new GpuMetrics
                {
                    GpuId = latestMetrics.GpuId,
                    TemperatureInC = latestMetrics.TemperatureInC,
                    LoadPercentage = latestMetrics.LoadPercentage,
                    UsedB = latestMetrics.UsedB,
                    FreeB = latestMetrics.FreeB,
                    DataRxB = latestMetrics.DataRxB,
                    DataTxB = latestMetrics.DataTxB,
                    Timestamp = Timestamp.FromDateTime(
                        DateTime.SpecifyKind(latestMetrics.Timestamp, DateTimeKind.Utc)
                    )
                }
            }
        };
    }

    /// <summary>
    /// Builds the GPU list sequentially from the catalog, dropping GPUs whose response came back
    /// with Gpu unset.
    /// </summary>
    public async Task<GpuMetricsListResponse> GetGpuMetricsAsync()
    {
        var result = new GpuMetricsListResponse();
        foreach (var gpu in await GetGpuListAsync())
        {
            var gpuWithMetrics = await GetGpuMetricsByGpuIdAsync(gpu.GpuId);
            if (gpuWithMetrics?.Gpu != null)
                result.GpuMetrics.Add(gpuWithMetrics.Gpu);
        }

        return result;
    }

    /// <summary>
    /// Fetches the newest disk_metrics row for one disk, returning an empty DiskMetricsResponse
    /// when the disk or its samples are missing.
    /// </summary>
    public async Task<DiskMetricsResponse?> GetDiskMetricsByDiskIdAsync(string diskId)
    {
        _dbContext.EnsureReady();
        var disk = await GetDiskByIdAsync(diskId);
        if (disk == null)
            return new DiskMetricsResponse();

        const string fetchLatestMetricsSql =
            """
            SELECT dm.id as "Id", dm.disk_id as "DiskId", dm.read_bps as "ReadBps", dm.write_bps as "WriteBps", dm.temperature_in_c as "TemperatureInC", dm.timestamp as "Timestamp"
            FROM disk_metrics dm
            WHERE dm.disk_id = @DiskId
            ORDER BY dm.timestamp DESC
            LIMIT 1
            """;

        // The LIMIT 1 with a descending timestamp makes QuerySingleOrDefaultAsync return the
        // latest sample or null.
        var latestMetrics = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbDiskMetrics?>(
            fetchLatestMetricsSql,
            new { DiskId = diskId }
        );
        if (latestMetrics == null)
            return new DiskMetricsResponse();

        // The read and write rates and the temperature pass through unchanged; only the timestamp
        // is marked as UTC before conversion.
        return new DiskMetricsResponse
        {
            Disk = new DiskWithMetrics
            {
                Disk = disk,
                Metrics = new DiskMetrics
                {
                    DiskId = latestMetrics.DiskId,
                    ReadBps = latestMetrics.ReadBps,
                    WriteBps = latestMetrics.WriteBps,
                    TemperatureInC = latestMetrics.TemperatureInC,
                    Timestamp = Timestamp.FromDateTime(
                        DateTime.SpecifyKind(latestMetrics.Timestamp, DateTimeKind.Utc)
                    )
                }
            }
        };
    }

    /// <summary>
    /// One per-disk call per catalog entry, awaited in order; disks without samples are left out of
    /// the result.
    /// </summary>
    public async Task<DiskMetricsListResponse> GetDiskMetricsAsync()
    {
        var result = new DiskMetricsListResponse();
        foreach (var disk in await GetDiskListAsync())
        {
            var diskWithMetrics = await GetDiskMetricsByDiskIdAsync(disk.DiskId);
            if (diskWithMetrics?.Disk != null)
                result.DiskMetrics.Add(diskWithMetrics.Disk);
        }

        return result;
    }

    /// <summary>
    /// Fetches the newest upload and download rates for one network entry, following the same
    /// not-found and no-sample rules as the other device types.
    /// </summary>
    public async Task<NetworkMetricsResponse?> GetNetworkMetricsByNetworkIdAsync(string networkId)
    {
        _dbContext.EnsureReady();
        var network = await GetNetworkByIdAsync(networkId);
        if (network == null)
            return new NetworkMetricsResponse();

        const string fetchLatestMetricsSql =
            """
            SELECT nm.id as "Id", nm.network_id as "NetworkId", nm.upload_bps as "UploadBps", nm.download_bps as "DownloadBps", nm.timestamp as "Timestamp"
            FROM network_metrics nm
            WHERE nm.network_id = @NetworkId
            ORDER BY nm.timestamp DESC
            LIMIT 1
            """;

        // Upload and download rates come from the same newest row, so both always describe the
        // same sample.
        var latestMetrics = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbNetworkMetrics?>(
            fetchLatestMetricsSql,
            new { NetworkId = networkId }
        );
        if (latestMetrics == null)
            return new NetworkMetricsResponse();

        // NetworkId comes from the metrics row rather than from the catalog entry. Both match here
        // because the query filters on the same id.
        return new NetworkMetricsResponse
        {
            Network = new NetworkWithMetrics
            {
                Network = network,
                Metrics = new NetworkMetrics
                {
                    NetworkId = latestMetrics.NetworkId,
                    UploadBps = latestMetrics.UploadBps,
                    DownloadBps = latestMetrics.DownloadBps,
                    Timestamp = Timestamp.FromDateTime(
                        DateTime.SpecifyKind(latestMetrics.Timestamp, DateTimeKind.Utc)
                    )
                }
            }
        };
    }

    /// <summary>
    /// Iterates the network catalog sequentially and keeps only entries that returned a populated
    /// Network.
    /// </summary>
    public async Task<NetworkMetricsListResponse> GetNetworkMetricsAsync()
    {
        var result = new NetworkMetricsListResponse();
        foreach (var network in await GetNetworkListAsync())
        {
            var networkWithMetrics = await GetNetworkMetricsByNetworkIdAsync(network.NetworkId);
            if (networkWithMetrics?.Network != null)
                result.NetworkMetrics.Add(networkWithMetrics.Network);
        }

        return result;
    }

    /// <summary>
    /// Object-initializer expressions run in the order written, so the five category lists are
    /// built one after another. Any exception from one category ends the whole call, and no partial
    /// response is returned.
    /// </summary>
    public async Task<AllMetricsResponse> GetAllMetricsAsync()
    {
        return new AllMetricsResponse
        {
            Cpu = await GetCpuMetricsAsync(),
            Ram = await GetRamMetricsAsync(),
            Gpu = await GetGpuMetricsAsync(),
            Disk = await GetDiskMetricsAsync(),
            Network = await GetNetworkMetricsAsync()
        };
    }

    /// <summary>
    /// Picks a SQLite <c>strftime</c> bucket expression sized to the number of matching rows.
    ///
    ///   ≤ 500     raw (no bucketing)
    ///   ≤ 1500    10-second buckets
    ///   ≤ 3000    30-second buckets
    ///   ≤ 5000    60-second buckets
    ///   ≤ 10k     2-min buckets
    ///   ≤ 25k     5-min buckets
    ///   &gt; 25k     10-min buckets
    /// </summary>
    // ReSharper disable once InconsistentNaming
    private static string PickBucket(int count, string alias)
    {
        // Returning the sentinel "raw" tells callers to skip aggregation. Every historical method
        // compares against this exact string, so changing it means changing those comparisons too.
        // A count of 0 also lands here, producing an empty raw result.
        if (count <= 500)
            return "raw";
        // Integer division floors the seconds to a multiple of ten, and printf pads the result to
        // two digits. For example, with count 1200, a row at 12:34:47 gets the label ending in
        // 12:34:40, and a row at 12:34:05 gets 12:34:00.
        if (count <= 1_500) // 10s
            return $"strftime('%Y-%m-%d %H:%M:', {alias}.timestamp) || printf('%02d', (CAST(strftime('%S', {alias}.timestamp) AS INTEGER) / 10) * 10)";
        // Same technique with a 30-second width: seconds 47 divide to 1 and multiply back to 30,
        // so the label ends in :30.
        if (count <= 3_000) // 30s
            return $"strftime('%Y-%m-%d %H:%M:', {alias}.timestamp) || printf('%02d', (CAST(strftime('%S', {alias}.timestamp) AS INTEGER) / 30) * 30)";
        // Truncating the seconds to the literal 00 gives one bucket per minute without any
        // arithmetic.
        if (count <= 5_000) // 60s
            return $"strftime('%Y-%m-%d %H:%M:00', {alias}.timestamp)";
        // The minute is floored to an even number and the seconds are fixed to :00. For example,
        // with count 8000, minute 37 becomes 36, so 12:37:59 is labelled 12:36:00.
        if (count <= 10_000) // 2-min
            return $"strftime('%Y-%m-%d %H:', {alias}.timestamp) || printf('%02d', (CAST(strftime('%M', {alias}.timestamp) AS INTEGER) / 2) * 2) || ':00'";
        // Five-minute buckets: minute 37 divides to 7 and multiplies back to 35, giving 12:35:00.
        // Counts above 25,000 fall through to the ten-minute form below.
        if (count <= 25_000) // 5-min
            return $"strftime('%Y-%m-%d %H:', {alias}.timestamp) || printf('%02d', (CAST(strftime('%M', {alias}.timestamp) AS INTEGER) / 5) * 5) || ':00'";
        // 10-min
        return $"strftime('%Y-%m-%d %H:', {alias}.timestamp) || printf('%02d', (CAST(strftime('%M', {alias}.timestamp) AS INTEGER) / 10) * 10) || ':00'";
    }

    /// <summary>
    /// Returns one CPU's samples between the optional bounds, either raw or averaged per time
    /// bucket according to how many rows match. Unlike the latest-sample method, a known CPU with
    /// no rows in range still gets a response with Cpu set and an empty Metrics list.
    /// </summary>
    public async Task<HistoricalCpuMetricsResponse?> GetHistoricalCpuMetricsByCpuIdAsync(
        string cpuId,
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        // Called ahead of the count query, so that both the count and the fetch run on a prepared
        // connection.
        _dbContext.EnsureReady();
        var cpu = await GetCpuByIdAsync(cpuId);
        // An unknown id yields an empty response with Cpu unset, which the list method uses to
        // skip the entry.
        if (cpu == null)
            return new HistoricalCpuMetricsResponse();

        // The bound clauses are spliced in only when a value is supplied, so a null bound drops
        // that side of the filter instead of comparing with NULL. Both bounds are inclusive. The
        // fetch queries below repeat these same conditions, so the count matches the rows they
        // scan.
        var countSql =
            $$"""
              SELECT COUNT(*) as count
              FROM cpu_metrics cm
              WHERE cm.cpu_id = @CpuId
                {{
                    // ReSharper disable once MergeConditionalExpression
                    (fromTimestamp.HasValue ? "AND cm.timestamp >= @FromTimestamp" : "")
                }}
                {{
                    (toTimestamp.HasValue ? "AND cm.timestamp <= @ToTimestamp" : "")
                }}
              """;
        // Dapper binds only the parameters named in the SQL, so passing FromTimestamp and
        // ToTimestamp when their clauses are absent is harmless.
        var count = await _dbContext.Connection.ExecuteScalarAsync<int>(
            countSql,
            new { CpuId = cpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
        );

        // The alias passed here has to match the FROM alias, because PickBucket writes it straight
        // into the strftime calls that end up in both SELECT and GROUP BY.
        var grouping = PickBucket(count, "cm");

        DbCpuMetrics[] historicalMetrics;
        if (grouping == "raw")
        {
            // The raw path returns each matching row in ascending time order, at most 500 rows
            // according to the PickBucket threshold.
            var fetchHistoricalMetricsSql =
                $$"""
                  SELECT cm.id as "Id", cm.cpu_id as "CpuId", cm.temperature_in_c as "TemperatureInC", cm.load_percentage as "LoadPercentage", cm.timestamp as "Timestamp"
                  FROM cpu_metrics cm
                  WHERE cm.cpu_id = @CpuId
                    {{
                        // ReSharper disable once MergeConditionalExpression
                        (fromTimestamp.HasValue ? "AND cm.timestamp >= @FromTimestamp" : "")
                    }}
                    {{
                        (toTimestamp.HasValue ? "AND cm.timestamp <= @ToTimestamp" : "")
                    }}
                  ORDER BY cm.timestamp ASC
                  """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbCpuMetrics>(
                    fetchHistoricalMetricsSql,
                    new { CpuId = cpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }
        else
        {
            // Each bucket label is both the grouping key and the output Timestamp. Id becomes the
            // smallest row id in the bucket, and temperature and load become averages. Grouping on
            // cpu_id as well keeps a single CPU per row. The ORDER BY on the label string keeps
            // the buckets chronological, because the labels share a fixed-width format.
            var fetchHistoricalMetricsSqlAggregated =
                $"""
                 SELECT MIN(cm.id) AS Id, cm.cpu_id AS CpuId, AVG(cm.temperature_in_c) AS TemperatureInC, AVG(cm.load_percentage) AS LoadPercentage, {grouping} AS Timestamp
                 FROM cpu_metrics cm
                 WHERE cm.cpu_id = @CpuId
                   {(fromTimestamp.HasValue ? "AND cm.timestamp >= @FromTimestamp" : "")}
                   {(toTimestamp.HasValue ? "AND cm.timestamp <= @ToTimestamp" : "")}
                 GROUP BY cm.cpu_id, {grouping}
                 ORDER BY Timestamp ASC
                 """;
            // The averaged values and the text label are mapped back into DbCpuMetrics, so the raw
            // and aggregated paths share the conversion code below.
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbCpuMetrics>(
                    fetchHistoricalMetricsSqlAggregated,
                    new { CpuId = cpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }

        // From and To are echoed back only when they were given, and are relabelled as UTC without
        // conversion. The caller is expected to pass UTC values, because the same unshifted values
        // were compared against the stored timestamps.
        var result = new HistoricalCpuMetricsResponse { Cpu = cpu };
        if (fromTimestamp.HasValue)
            result.From = Timestamp.FromDateTime(DateTime.SpecifyKind(fromTimestamp.Value, DateTimeKind.Utc));
        if (toTimestamp.HasValue)
            result.To = Timestamp.FromDateTime(DateTime.SpecifyKind(toTimestamp.Value, DateTimeKind.Utc));

        // Builds one CpuMetrics per raw row or per bucket. The thread loads are left empty here,
        // because the historical queries never read cpu_threads_load.
        result.Metrics.AddRange(historicalMetrics.Select(m => new CpuMetrics
        {
            CpuId = m.CpuId,
            TemperatureInC = m.TemperatureInC,
            LoadPercentage = m.LoadPercentage,
            Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(m.Timestamp, DateTimeKind.Utc))
        }));
        return result;
    }

    /// <summary>
    /// Adds the whole historical response for each CPU, range echo included. A CPU with no rows in
    /// range is still listed, with empty Metrics; only ids the catalog could not resolve are
    /// dropped.
    /// </summary>
    public async Task<HistoricalCpuMetricsListResponse> GetHistoricalCpuMetricsAsync(
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        var result = new HistoricalCpuMetricsListResponse();
        foreach (var cpu in await GetCpuListAsync())
        {
            var cpuWithHistoricalMetrics = await GetHistoricalCpuMetricsByCpuIdAsync(
                cpu.CpuId,
                fromTimestamp,
                toTimestamp
            );
            if (cpuWithHistoricalMetrics?.Cpu != null)
                result.CpuMetrics.Add(cpuWithHistoricalMetrics);
        }

        return result;
    }

    /// <summary>
    /// Applies the same count, bucket and fetch pipeline to ram_metrics: an empty response for an
    /// unknown RAM, otherwise raw or averaged rows within the optional inclusive bounds.
    /// </summary>
    public async Task<HistoricalRamMetricsResponse?> GetHistoricalRamMetricsByRamIdAsync(
        string ramId,
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        _dbContext.EnsureReady();
        var ram = await GetRamByIdAsync(ramId);
        if (ram == null)
            return new HistoricalRamMetricsResponse();

        // The count has to use the same filters as the fetch so that the bucket size reflects the
        // rows actually returned.
        var countSql =
            $$"""
              SELECT COUNT(*) as count
              FROM ram_metrics rm
              WHERE rm.ram_id = @RamId
                {{
                    // ReSharper disable once MergeConditionalExpression
                    (fromTimestamp.HasValue ? "AND rm.timestamp >= @FromTimestamp" : "")
                }}
                {{
                    (toTimestamp.HasValue ? "AND rm.timestamp <= @ToTimestamp" : "")
                }}
              """;
        var count = await _dbContext.Connection.ExecuteScalarAsync<int>(
            countSql,
            new { RamId = ramId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
        );

        // Uses the rm alias so that the strftime expressions reference the ram_metrics columns in
        // the queries below.
        var grouping = PickBucket(count, "rm");

        DbRamMetrics[] historicalMetrics;
        if (grouping == "raw")
        {
            var fetchHistoricalMetricsSql =
                $$"""
                  SELECT rm.id as "Id", rm.ram_id as "RamId", rm.load_percentage as "LoadPercentage", rm.used_b as "UsedB", rm.free_b as "FreeB", rm.timestamp as "Timestamp"
                  FROM ram_metrics rm
                  WHERE rm.ram_id = @RamId
                    {{
                        // ReSharper disable once MergeConditionalExpression
                        (fromTimestamp.HasValue ? "AND rm.timestamp >= @FromTimestamp" : "")
                    }}
                    {{
                        (toTimestamp.HasValue ? "AND rm.timestamp <= @ToTimestamp" : "")
                    }}
                  ORDER BY rm.timestamp ASC
                  """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbRamMetrics>(
                    fetchHistoricalMetricsSql,
                    new { RamId = ramId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }
        else
        {
            // UsedB and FreeB are averaged per bucket, so aggregated points report mean memory use
            // within each interval, not an instantaneous reading.
            var fetchHistoricalMetricsSqlAggregated =
                $"""
                 SELECT MIN(rm.id) AS Id, rm.ram_id AS RamId, AVG(rm.load_percentage) AS LoadPercentage, AVG(rm.used_b) as "UsedB", AVG(rm.free_b) as "FreeB", {grouping} AS Timestamp
                 FROM ram_metrics rm
                 WHERE rm.ram_id = @RamId
                   {(fromTimestamp.HasValue ? "AND rm.timestamp >= @FromTimestamp" : "")}
                   {(toTimestamp.HasValue ? "AND rm.timestamp <= @ToTimestamp" : "")}
                 GROUP BY rm.ram_id, {grouping}
                 ORDER BY Timestamp ASC
                 """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbRamMetrics>(
                    fetchHistoricalMetricsSqlAggregated,
                    new { RamId = ramId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }

        // The range echo follows the same rule as for CPUs: each bound is set only when supplied,
        // and is marked as UTC without shifting.
        var result = new HistoricalRamMetricsResponse { Ram = ram };
        if (fromTimestamp.HasValue)
            result.From = Timestamp.FromDateTime(DateTime.SpecifyKind(fromTimestamp.Value, DateTimeKind.Utc));
        if (toTimestamp.HasValue)
            result.To = Timestamp.FromDateTime(DateTime.SpecifyKind(toTimestamp.Value, DateTimeKind.Utc));

        // Each row or bucket becomes a RamMetrics message, keeping the ascending time order from
        // the SQL.
        result.Metrics.AddRange(historicalMetrics.Select(m => new RamMetrics
        {
            RamId = m.RamId,
            LoadPercentage = m.LoadPercentage,
            UsedB = m.UsedB,
            FreeB = m.FreeB,
            Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(m.Timestamp, DateTimeKind.Utc))
        }));
        return result;
    }

    /// <summary>
    /// Runs the per-RAM historical call sequentially for each catalogued RAM module, keeping every
    /// response whose Ram is set.
    /// </summary>
    public async Task<HistoricalRamMetricsListResponse> GetHistoricalRamMetricsAsync(
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        var result = new HistoricalRamMetricsListResponse();
        foreach (var ram in await GetRamListAsync())
        {
            var ramWithHistoricalMetrics = await GetHistoricalRamMetricsByRamIdAsync(
                ram.RamId,
                fromTimestamp,
                toTimestamp
            );
            if (ramWithHistoricalMetrics?.Ram != null)
                result.RamMetrics.Add(ramWithHistoricalMetrics);
        }

        return result;
    }

    /// <summary>
    /// Historical GPU query following the same pipeline: an empty response for an unknown id, then
    /// count, bucket choice and a raw or averaged fetch.
    /// </summary>
    public async Task<HistoricalGpuMetricsResponse?> GetHistoricalGpuMetricsByGpuIdAsync(
        string gpuId,
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        _dbContext.EnsureReady();
        var gpu = await GetGpuByIdAsync(gpuId);
        if (gpu == null)
            return new HistoricalGpuMetricsResponse();

        var countSql =
            $$"""
              SELECT COUNT(*) as count
              FROM gpu_metrics gm
              WHERE gm.gpu_id = @GpuId
                {{
                    // ReSharper disable once MergeConditionalExpression
                    (fromTimestamp.HasValue ? "AND gm.timestamp >= @FromTimestamp" : "")
                }}
                {{
                    (toTimestamp.HasValue ? "AND gm.timestamp <= @ToTimestamp" : "")
                }}
              """;
        var count = await _dbContext.Connection.ExecuteScalarAsync<int>(
            countSql,
            new { GpuId = gpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
        );

        // The gm alias ties the bucket expression to gpu_metrics.timestamp.
        var grouping = PickBucket(count, "gm");

        DbGpuMetrics[] historicalMetrics;
        if (grouping == "raw")
        {
            var fetchHistoricalMetricsSql =
                $$"""
                  SELECT gm.id as "Id", gm.gpu_id as "GpuId", gm.temperature_in_c as "TemperatureInC", gm.load_percentage as "LoadPercentage", gm.used_b as "UsedB", gm.free_b as "FreeB", gm.data_rx_b as "DataRxB", gm.data_tx_b as "DataTxB", gm.timestamp as "Timestamp"
                  FROM gpu_metrics gm
                  WHERE gm.gpu_id = @GpuId
                    {{
                        // ReSharper disable once MergeConditionalExpression
                        (fromTimestamp.HasValue ? "AND gm.timestamp >= @FromTimestamp" : "")
                    }}
                    {{
                        (toTimestamp.HasValue ? "AND gm.timestamp <= @ToTimestamp" : "")
                    }}
                  ORDER BY gm.timestamp ASC
                  """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbGpuMetrics>(
                    fetchHistoricalMetricsSql,
                    new { GpuId = gpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }
        else
        {
            // All six numeric GPU columns are averaged per bucket, including the transfer counters
            // DataRxB and DataTxB; MIN(gm.id) stands in as the bucket's Id.
            var fetchHistoricalMetricsSqlAggregated =
                $"""
                 SELECT MIN(gm.id) AS Id, gm.gpu_id AS GpuId, AVG(gm.temperature_in_c) AS TemperatureInC, AVG(gm.load_percentage) AS LoadPercentage, AVG(gm.used_b) as "UsedB", AVG(gm.free_b) as "FreeB", AVG(gm.data_rx_b) as "DataRxB", AVG(gm.data_tx_b) as "DataTxB", {grouping} AS Timestamp
                 FROM gpu_metrics gm
                 WHERE gm.gpu_id = @GpuId
                   {(fromTimestamp.HasValue ? "AND gm.timestamp >= @FromTimestamp" : "")}
                   {(toTimestamp.HasValue ? "AND gm.timestamp <= @ToTimestamp" : "")}
                 GROUP BY gm.gpu_id, {grouping}
                 ORDER BY Timestamp ASC
                 """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbGpuMetrics>(
                    fetchHistoricalMetricsSqlAggregated,
                    new { GpuId = gpuId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }

        var result = new HistoricalGpuMetricsResponse { Gpu = gpu };
        if (fromTimestamp.HasValue)
            result.From = Timestamp.FromDateTime(DateTime.SpecifyKind(fromTimestamp.Value, DateTimeKind.Utc));
        if (toTimestamp.HasValue)
            result.To = Timestamp.FromDateTime(DateTime.SpecifyKind(toTimestamp.Value, DateTimeKind.Utc));

        // Copies every GPU field from the raw or averaged row, with the same UTC relabelling as
        // the other device types.
        result.Metrics.AddRange(historicalMetrics.Select(m => new GpuMetrics
        {
            GpuId = m.GpuId,
            TemperatureInC = m.TemperatureInC,
            LoadPercentage = m.LoadPercentage,
            UsedB = m.UsedB,
            FreeB = m.FreeB,
            DataRxB = m.DataRxB,
            DataTxB = m.DataTxB,
            Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(m.Timestamp, DateTimeKind.Utc))
        }));
        return result;
    }

    /// <summary>
    /// Builds the historical GPU list device by device, dropping only GPUs whose lookup by id came
    /// back empty.
    /// </summary>
    public async Task<HistoricalGpuMetricsListResponse> GetHistoricalGpuMetricsAsync(
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        var result = new HistoricalGpuMetricsListResponse();
        foreach (var gpu in await GetGpuListAsync())
        {
            var gpuWithHistoricalMetrics = await GetHistoricalGpuMetricsByGpuIdAsync(
                gpu.GpuId,
                fromTimestamp,
                toTimestamp
            );
            if (gpuWithHistoricalMetrics?.Gpu != null)
                result.GpuMetrics.Add(gpuWithHistoricalMetrics);
        }

        return result;
    }

    /// <summary>
    /// Historical disk query: resolve the disk, count rows in the optional range, then fetch raw
    /// rows or per-bucket averages.
    /// </summary>
    public async Task<HistoricalDiskMetricsResponse?> GetHistoricalDiskMetricsByDiskIdAsync(
        string diskId,
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        _dbContext.EnsureReady();
        var disk = await GetDiskByIdAsync(diskId);
        if (disk == null)
            return new HistoricalDiskMetricsResponse();

        var countSql =
            $$"""
              SELECT COUNT(*) as count
              FROM disk_metrics dm
              WHERE dm.disk_id = @DiskId
                {{
                    // ReSharper disable once MergeConditionalExpression
                    (fromTimestamp.HasValue ? "AND dm.timestamp >= @FromTimestamp" : "")
                }}
                {{
                    (toTimestamp.HasValue ? "AND dm.timestamp <= @ToTimestamp" : "")
                }}
              """;
        var count = await _dbContext.Connection.ExecuteScalarAsync<int>(
            countSql,
            new { DiskId = diskId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
        );

        // Bucket size depends only on this disk's row count in the range, so two disks can come
        // back at different resolutions.
        var grouping = PickBucket(count, "dm");

        DbDiskMetrics[] historicalMetrics;
        if (grouping == "raw")
        {
            var fetchHistoricalMetricsSql =
                $$"""
                  SELECT dm.id as "Id", dm.disk_id as "DiskId", dm.read_bps as "ReadBps", dm.write_bps as "WriteBps", dm.temperature_in_c as "TemperatureInC", dm.timestamp as "Timestamp"
                  FROM disk_metrics dm
                  WHERE dm.disk_id = @DiskId
                    {{
                        // ReSharper disable once MergeConditionalExpression
                        (fromTimestamp.HasValue ? "AND dm.timestamp >= @FromTimestamp" : "")
                    }}
                    {{
                        (toTimestamp.HasValue ? "AND dm.timestamp <= @ToTimestamp" : "")
                    }}
                  ORDER BY dm.timestamp ASC
                  """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbDiskMetrics>(
                    fetchHistoricalMetricsSql,
                    new { DiskId = diskId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }
        else
        {
            // Read and write rates and the temperature are averaged per bucket; grouping on
            // disk_id as well keeps one disk per output row.
            var fetchHistoricalMetricsSqlAggregated =
                $"""
                 SELECT MIN(dm.id) AS Id, dm.disk_id AS DiskId, AVG(dm.read_bps) AS ReadBps, AVG(dm.write_bps) AS WriteBps, AVG(dm.temperature_in_c) AS TemperatureInC, {grouping} AS Timestamp
                 FROM disk_metrics dm
                 WHERE dm.disk_id = @DiskId
                   {(fromTimestamp.HasValue ? "AND dm.timestamp >= @FromTimestamp" : "")}
                   {(toTimestamp.HasValue ? "AND dm.timestamp <= @ToTimestamp" : "")}
                 GROUP BY dm.disk_id, {grouping}
                 ORDER BY Timestamp ASC
                 """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbDiskMetrics>(
                    fetchHistoricalMetricsSqlAggregated,
                    new { DiskId = diskId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }

        var result = new HistoricalDiskMetricsResponse { Disk = disk };
        if (fromTimestamp.HasValue)
            result.From = Timestamp.FromDateTime(DateTime.SpecifyKind(fromTimestamp.Value, DateTimeKind.Utc));
        if (toTimestamp.HasValue)
            result.To = Timestamp.FromDateTime(DateTime.SpecifyKind(toTimestamp.Value, DateTimeKind.Utc));

        // Maps each row to DiskMetrics in the ascending order produced by the SQL ORDER BY.
        result.Metrics.AddRange(historicalMetrics.Select(m => new DiskMetrics
        {
            DiskId = m.DiskId,
            ReadBps = m.ReadBps,
            WriteBps = m.WriteBps,
            TemperatureInC = m.TemperatureInC,
            Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(m.Timestamp, DateTimeKind.Utc))
        }));
        return result;
    }

    /// <summary>
    /// One sequential per-disk call for each catalog entry; responses with Disk set are added
    /// whole, empty range included.
    /// </summary>
    public async Task<HistoricalDiskMetricsListResponse> GetHistoricalDiskMetricsAsync(
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        var result = new HistoricalDiskMetricsListResponse();
        foreach (var disk in await GetDiskListAsync())
        {
            var diskWithMetrics = await GetHistoricalDiskMetricsByDiskIdAsync(
                disk.DiskId,
                fromTimestamp,
                toTimestamp
            );
            if (diskWithMetrics?.Disk != null)
                result.DiskMetrics.Add(diskWithMetrics);
        }

        return result;
    }

    /// <summary>
    /// Historical network query with the same structure: an empty response for an unknown id,
    /// otherwise count, bucket choice and fetch within inclusive optional bounds.
    /// </summary>
    public async Task<HistoricalNetworkMetricsResponse?> GetHistoricalNetworkMetricsByNetworkIdAsync(
        string networkId,
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        _dbContext.EnsureReady();
        var network = await GetNetworkByIdAsync(networkId);
        if (network == null)
            return new HistoricalNetworkMetricsResponse();

        var countSql =
            $$"""
              SELECT COUNT(*) as count
              FROM network_metrics nm
              WHERE nm.network_id = @NetworkId
                {{
                    // ReSharper disable once MergeConditionalExpression
                    (fromTimestamp.HasValue ? "AND nm.timestamp >= @FromTimestamp" : "")
                }}
                {{
                    (toTimestamp.HasValue ? "AND nm.timestamp <= @ToTimestamp" : "")
                }}
              """;
        var count = await _dbContext.Connection.ExecuteScalarAsync<int>(
            countSql,
            new { NetworkId = networkId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
        );

        // Chooses raw or bucketed output from this network entry's own row count.
        var grouping = PickBucket(count, "nm");

        DbNetworkMetrics[] historicalMetrics;
        if (grouping == "raw")
        {
            var fetchHistoricalMetricsSql =
                $$"""
                  SELECT nm.id as "Id", nm.network_id as "NetworkId", nm.upload_bps as "UploadBps", nm.download_bps as "DownloadBps", nm.timestamp as "Timestamp"
                  FROM network_metrics nm
                  WHERE nm.network_id = @NetworkId
                    {{
                        // ReSharper disable once MergeConditionalExpression
                        (fromTimestamp.HasValue ? "AND nm.timestamp >= @FromTimestamp" : "")
                    }}
                    {{
                        (toTimestamp.HasValue ? "AND nm.timestamp <= @ToTimestamp" : "")
                    }}
                  ORDER BY nm.timestamp ASC
                  """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbNetworkMetrics>(
                    fetchHistoricalMetricsSql,
                    new { NetworkId = networkId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }
        else
        {
            // Upload and download rates are averaged per bucket under the label produced by
            // PickBucket.
            var fetchHistoricalMetricsSqlAggregated =
                $"""
                 SELECT MIN(nm.id) AS Id, nm.network_id AS NetworkId, AVG(nm.upload_bps) AS UploadBps, AVG(nm.download_bps) AS DownloadBps, {grouping} AS Timestamp
                 FROM network_metrics nm
                 WHERE nm.network_id = @NetworkId
                   {(fromTimestamp.HasValue ? "AND nm.timestamp >= @FromTimestamp" : "")}
                   {(toTimestamp.HasValue ? "AND nm.timestamp <= @ToTimestamp" : "")}
                 GROUP BY nm.network_id, {grouping}
                 ORDER BY Timestamp ASC
                 """;
            historicalMetrics = (
                await _dbContext.Connection.QueryAsync<DbNetworkMetrics>(
                    fetchHistoricalMetricsSqlAggregated,
                    new { NetworkId = networkId, FromTimestamp = fromTimestamp, ToTimestamp = toTimestamp }
                )
            ).ToArray();
        }

        // Sets Network even when no rows matched, so the list method keeps this entry with an
        // empty Metrics list.
        var result = new HistoricalNetworkMetricsResponse { Network = network };
        if (fromTimestamp.HasValue)
            result.From = Timestamp.FromDateTime(DateTime.SpecifyKind(fromTimestamp.Value, DateTimeKind.Utc));
        if (toTimestamp.HasValue)
            result.To = Timestamp.FromDateTime(DateTime.SpecifyKind(toTimestamp.Value, DateTimeKind.Utc));

        result.Metrics.AddRange(historicalMetrics.Select(m => new NetworkMetrics
        {
            NetworkId = m.NetworkId,
            UploadBps = m.UploadBps,
            DownloadBps = m.DownloadBps,
            Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(m.Timestamp, DateTimeKind.Utc))
        }));
        return result;
    }

    /// <summary>
    /// Sequential per-network historical calls; only entries the catalog lookup could not resolve
    /// are left out.
    /// </summary>
    public async Task<HistoricalNetworkMetricsListResponse> GetHistoricalNetworkMetricsAsync(
        DateTime? fromTimestamp,
        DateTime? toTimestamp
    )
    {
        var result = new HistoricalNetworkMetricsListResponse();
        foreach (var network in await GetNetworkListAsync())
        {
            var networkWithHistoricalMetrics = await GetHistoricalNetworkMetricsByNetworkIdAsync(
                network.NetworkId,
                fromTimestamp,
                toTimestamp
            );
            if (networkWithHistoricalMetrics?.Network != null)
                result.NetworkMetrics.Add(networkWithHistoricalMetrics);
        }

        return result;
    }

    // ReSharper disable once InconsistentNaming
    public async Task<HistoricalMetrics> GetHistoricalMetricsAsync(DateTime? fromTimestamp, DateTime? toTimestamp)
    {
        // Passes the same optional bounds to all five categories in the order written. Each
        // category picks its own bucket sizes per device, so resolutions can differ across the
        // combined response.
        return new HistoricalMetrics
        {
            Cpu = await GetHistoricalCpuMetricsAsync(fromTimestamp, toTimestamp),
            Ram = await GetHistoricalRamMetricsAsync(fromTimestamp, toTimestamp),
            Gpu = await GetHistoricalGpuMetricsAsync(fromTimestamp, toTimestamp),
            Disk = await GetHistoricalDiskMetricsAsync(fromTimestamp, toTimestamp),
            Network = await GetHistoricalNetworkMetricsAsync(fromTimestamp, toTimestamp)
        };
    }
}
