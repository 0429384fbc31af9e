/*
 * Stores each collected snapshot in a local SQLite database, using the schema from
 * SqliteSchemaDefinition. Both constructors finish by ensuring that schema exists, which also
 * leaves the connection open. One constructor takes an existing connection; the other builds one
 * from a file path after creating its folder. Each write runs in one transaction: for every device
 * it upserts the registry row, refreshing the name and last-seen time but keeping first-seen, then
 * inserts a metrics row stamped with the run id. CPU writes also read back the new metrics row id
 * and link the per-thread loads to it.
 */
using System.Data;
using Dapper;
using Microsoft.Data.Sqlite;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services.MetricsTargets;

public class SqliteTarget : IMetricsTarget
{
    /// <summary>
    /// Set once from the constructor argument; nothing in this class reads it.
    /// </summary>
    public bool Always { get; init; }
    public string FilePath { get; set; }
    /// <summary>
    /// When built from a connection, this is rebuilt from the connection's DataSource, so FilePath
    /// and the settings match the database actually used.
    /// </summary>
    protected readonly SqliteSettings _settings;
    /// <summary>
    /// One connection for the object's lifetime, shared by schema setup and every write; this class
    /// never closes or disposes it.
    /// </summary>
    protected readonly SqliteConnection _connection;

    public string Type => "SQLite";

    /// <summary>
    /// The connection may arrive open or closed; schema setup opens it if needed, and its data
    /// source becomes FilePath.
    /// </summary>
    public SqliteTarget(SqliteConnection connection, bool always)
    {
        Always = always;
        FilePath = connection.DataSource;
        _settings = new SqliteSettings() { FilePath = connection.DataSource };
        _connection = connection;
        SeedDb();
    }

    /// <summary>
    /// Creates the parent directory when it is missing so the file can be created. A bare file name
    /// has an empty directory: SQLite resolves it against the working directory, so nothing is created.
    /// </summary>
    public SqliteTarget(SqliteSettings settings, bool always)
    {
        Always = always;
        _settings = settings;
        // A blank or whitespace-only path is rejected before any directory or connection is
        // created.
        if (string.IsNullOrWhiteSpace(_settings.FilePath))
            throw new ArgumentException("SQLite file path is required");
        FilePath = _settings.FilePath;
        var directory = Path.GetDirectoryName(_settings.FilePath);

        // For "logs/hw/metrics.db" the directory is "logs/hw", and CreateDirectory also creates
        // any missing parent folders.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);
        // The connection is only constructed here; SeedDb opens it through the schema step.
        _connection = new SqliteConnection("Data Source=" + _settings.FilePath);
        SeedDb();
    }

    /// <summary>
    /// Virtual and called from both constructors, so an override runs before the body of any
    /// subclass constructor and cannot rely on fields that constructor sets.
    /// </summary>
    protected virtual void SeedDb()
    {
        SqliteSchemaDefinition.EnsureMetricsSchema(_connection);
    }

    public virtual async Task WriteMetricsAsync(CollectedSnapshot snapshot, string monitoringRunId)
    {
        // Normally still open from schema setup; this reopens it only if something closed it in
        // between.
        if (_connection.State != ConnectionState.Open)
            await _connection.OpenAsync();

        // Wraps the whole snapshot in one transaction, so either every row from this pass is
        // stored or, if a statement throws, disposal without Commit rolls all of them back.
        using var transaction = await _connection.BeginTransactionAsync();

        // ---------- CPU ----------
        foreach (var cpu in snapshot.Cpus)
        {
            // A new id inserts with first_seen_at and last_seen_at both set to ObservedAt. An id
            // already present hits ON CONFLICT and only name, thread count and last_seen_at
            // change. A CPU seen at t1 and then at t2 therefore ends with first t1 and last t2.
            await _connection.ExecuteAsync(
                """
                INSERT INTO cpus (cpu_id, cpu_name, thread_count, first_seen_at, last_seen_at)
                VALUES (@CpuId, @CpuName, @ThreadCount, @ObservedAt, @ObservedAt)
                ON CONFLICT(cpu_id) DO UPDATE SET
                  cpu_name = excluded.cpu_name,
                  thread_count = excluded.thread_count,
                  last_seen_at = excluded.last_seen_at;
                """,
                new
                {
                    CpuId = cpu.HardwareId,
                    CpuName = cpu.Name,
                    cpu.ThreadCount,
                    cpu.ObservedAt
                },
                transaction
            );

            // RETURNING gives the new autoincrement id in the same statement, so thread rows can
            // refer to it without a second query. The registry upsert above runs first, so the
            // cpu_id this row references already exists.
            var cpuMetricsId = await _connection.QuerySingleAsync<int>(
                """
                INSERT INTO cpu_metrics (cpu_id, temperature_in_c, load_percentage, timestamp, monitoring_run_id)
                VALUES (@CpuId, @TemperatureInC, @LoadPercentage, @Timestamp, @MonitoringRunId)
                RETURNING id;
                """,
                new
                {
                    CpuId = cpu.HardwareId,
                    cpu.TemperatureInC,
                    cpu.LoadPercentage,
                    Timestamp = cpu.ObservedAt,
                    MonitoringRunId = monitoringRunId
                },
                transaction
            );

            // A CPU with no thread entries gets its registry and metrics rows but no thread rows.
            foreach (var thread in cpu.ThreadLoadPercentages)
            {
                await _connection.ExecuteAsync(
                    """
                    INSERT INTO cpu_threads_load (cpu_metrics_id, thread_id, load_percentage, monitoring_run_id)
                    VALUES (@CpuMetricsId, @ThreadId, @LoadPercentage, @MonitoringRunId);
                    """,
                    new
                    {
                        CpuMetricsId = cpuMetricsId,
                        ThreadId = thread.Key,
                        LoadPercentage = thread.Value,
                        MonitoringRunId = monitoringRunId
                    },
                    transaction
                );
            }
        }

        // ---------- RAM ----------
        foreach (var ram in snapshot.Rams)
        {
            // Total memory lives on the registry row and is overwritten on every pass, while load,
            // used and free bytes go into the time series below.
            await _connection.ExecuteAsync(
                """
                INSERT INTO ram (ram_id, ram_name, memory_total_b, first_seen_at, last_seen_at)
                VALUES (@RamId, @RamName, @MemoryTotalB, @ObservedAt, @ObservedAt)
                ON CONFLICT(ram_id) DO UPDATE SET
                  ram_name = excluded.ram_name,
                  memory_total_b = excluded.memory_total_b,
                  last_seen_at = excluded.last_seen_at;
                """,
                new
                {
                    RamId = ram.HardwareId,
                    RamName = ram.Name,
                    ram.MemoryTotalB,
                    ram.ObservedAt
                },
                transaction
            );

            // Keyed by the same HardwareId as the upsert above, so each reading joins to its
            // module's registry row.
            await _connection.ExecuteAsync(
                """
                INSERT INTO ram_metrics (ram_id, load_percentage, used_b, free_b, timestamp, monitoring_run_id)
                VALUES (@RamId, @LoadPercentage, @UsedB, @FreeB, @Timestamp, @MonitoringRunId);
                """,
                new
                {
                    RamId = ram.HardwareId,
                    ram.LoadPercentage,
                    ram.UsedB,
                    ram.FreeB,
                    Timestamp = ram.ObservedAt,
                    MonitoringRunId = monitoringRunId
                },
                transaction
            );
        }

        // ---------- GPU ----------
        foreach (var gpu in snapshot.Gpus)
        {
            // Brand and total memory are registry data, refreshed on every conflict like the name.
            await _connection.ExecuteAsync(
                """
                INSERT INTO gpus (gpu_id, gpu_name, gpu_brand, memory_total_b, first_seen_at, last_seen_at)
                VALUES (@GpuId, @GpuName, @GpuBrand, @MemoryTotalB, @ObservedAt, @ObservedAt)
                ON CONFLICT(gpu_id) DO UPDATE SET
                  gpu_name = excluded.gpu_name,
                  gpu_brand = excluded.gpu_brand,
                  memory_total_b = excluded.memory_total_b,
                  last_seen_at = excluded.last_seen_at;
                """,
                new
                {
                    GpuId = gpu.HardwareId,
                    GpuName = gpu.Name,
                    GpuBrand = gpu.Brand,
                    gpu.MemoryTotalB,
                    gpu.ObservedAt
                },
                transaction
            );

            // Stores only per-reading values: load, temperature, used and free bytes, and transfer
            // counters; total memory stays on the gpus row.
            await _connection.ExecuteAsync(
                """
                INSERT INTO gpu_metrics (gpu_id, temperature_in_c, load_percentage, used_b, free_b, data_rx_b, data_tx_b, timestamp, monitoring_run_id)
                VALUES (@GpuId, @TemperatureInC, @LoadPercentage, @UsedB, @FreeB, @DataRxB, @DataTxB, @Timestamp, @MonitoringRunId);
                """,
                new
                {
                    GpuId = gpu.HardwareId,
                    gpu.TemperatureInC,
                    gpu.LoadPercentage,
                    gpu.UsedB,
                    gpu.FreeB,
                    gpu.DataRxB,
                    gpu.DataTxB,
                    Timestamp = gpu.ObservedAt,
                    MonitoringRunId = monitoringRunId
                },
                transaction
            );
        }

        // ---------- DISK ----------
        foreach (var disk in snapshot.Disks)
        {
            // serial_number is not supplied, so new disk rows get the column's empty default and
            // conflicts leave any stored value unchanged.
            await _connection.ExecuteAsync(
                """
                INSERT INTO disks (disk_id, disk_name, first_seen_at, last_seen_at)
                VALUES (@DiskId, @DiskName, @ObservedAt, @ObservedAt)
                ON CONFLICT(disk_id) DO UPDATE SET
                  disk_name = excluded.disk_name,
                  last_seen_at = excluded.last_seen_at;
                """,
                new
                {
                    DiskId = disk.HardwareId,
                    DiskName = disk.Name,
                    disk.ObservedAt
                },
                transaction
            );

            // Temperature and per-second throughput are taken as they are from the snapshot; no
            // rates are derived here.
            await _connection.ExecuteAsync(
                """
                INSERT INTO disk_metrics (disk_id, read_bps, write_bps, temperature_in_c, timestamp, monitoring_run_id)
                VALUES (@DiskId, @ReadBps, @WriteBps, @TemperatureInC, @Timestamp, @MonitoringRunId);
                """,
                new
                {
                    DiskId = disk.HardwareId,
                    disk.ReadBps,
                    disk.WriteBps,
                    disk.TemperatureInC,
                    Timestamp = disk.ObservedAt,
                    MonitoringRunId = monitoringRunId
                },
                transaction
            );
        }

        // ---------- NETWORK ----------
        foreach (var network in snapshot.Networks)
        {
            // Network devices keep only name and seen times in the registry; all traffic values go
            // to network_metrics.
            await _connection.ExecuteAsync(
                """
                INSERT INTO networks (network_id, network_name, first_seen_at, last_seen_at)
                VALUES (@NetworkId, @NetworkName, @ObservedAt, @ObservedAt)
                ON CONFLICT(network_id) DO UPDATE SET
                  network_name = excluded.network_name,
                  last_seen_at = excluded.last_seen_at;
                """,
                new
                {
                    NetworkId = network.HardwareId,
                    NetworkName = network.Name,
                    network.ObservedAt
                },
                transaction
            );

            // Upload and download rates come from the snapshot as bytes per second.
            await _connection.ExecuteAsync(
                """
                INSERT INTO network_metrics (network_id, upload_bps, download_bps, timestamp, monitoring_run_id)
                VALUES (@NetworkId, @UploadBps, @DownloadBps, @Timestamp, @MonitoringRunId);
                """,
                new
                {
                    NetworkId = network.HardwareId,
                    network.UploadBps,
                    network.DownloadBps,
                    Timestamp = network.ObservedAt,
                    MonitoringRunId = monitoringRunId
                },
                transaction
            );
        }

        // Other connections see none of these rows until this commit; an empty snapshot commits an
        // empty transaction.
        transaction.Commit();
    }
}
