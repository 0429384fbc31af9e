/*
 * Deletes metric rows older than a configured retention window from five tables, in bounded
 * batches. The public entry waits on a semaphore shared by every instance, so only one cleanup
 * runs at a time in the process. The internal pass computes the cutoff and then clears the CPU,
 * RAM, GPU, disk and network tables one after another. Each table gets at most 10 batches of 5000
 * rows, oldest ids first, and the combined result tells the caller whether rows may still be
 * waiting for another run.
 */
using Dapper;
using NodaTime.Extensions;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class PrimaryDbCleanupService
{
    /// <summary>
    /// This is static with a count of 1, so it acts as a lock across all instances and not just
    /// within one.
    /// </summary>
    private static readonly SemaphoreSlim RetentionCleanupSemaphore = new(1, 1);
    /// <summary>
    /// With 10 batches of 5000, one call removes at most 50,000 rows per table, which keeps each
    /// call's run time bounded.
    /// </summary>
    private const int RetentionDeleteBatchSize = 5000;
    private const int MaxRetentionBatchesPerRun = 10;

    private readonly PrimaryDbContext _dbContext;
    private readonly SettingsService _settingsService;
    private readonly ILogger<PrimaryDbCleanupService> _logger;

    public PrimaryDbCleanupService(PrimaryDbContext dbContext, SettingsService settingsService,
        ILogger<PrimaryDbCleanupService> logger)
    {
        _dbContext = dbContext;
        _settingsService = settingsService;
        _logger = logger;
    }

    /// <summary>
    /// nowUtc lets a caller fix the reference time and defaults to DateTime.UtcNow; the result is
    /// true when a table hit its batch cap with a full last batch.
    /// </summary>
    public async Task<bool> CleanupExpiredMetricsAsync(DateTime? nowUtc = null,
        CancellationToken cancellationToken = default)
    {
        _dbContext.EnsureReady();
        // The wait comes before the try block, so a cancelled wait throws without calling Release
        // on a semaphore it never took.
        await RetentionCleanupSemaphore.WaitAsync(cancellationToken);
        try
        {
            return await CleanupExpiredMetricsInternalAsync(nowUtc ?? DateTime.UtcNow, cancellationToken);
        }
        finally
        {
            RetentionCleanupSemaphore.Release();
        }
    }

    private async Task<bool> CleanupExpiredMetricsInternalAsync(DateTime nowUtc, CancellationToken cancellationToken)
    {
        var retentionSeconds = _settingsService.PrimaryDbRetentionSeconds;
        // A retention of 0 turns cleanup off; it logs a warning and reports no backlog.
        if (retentionSeconds == 0)
        {
            _logger.LogWarning("Primary DB cleanup skipped because retention is configured as {RetentionSeconds} seconds", retentionSeconds);
            return false;
        }

        // For example, now 12:00:00 with retention 3600 gives a cutoff of 11:00:00, and only rows
        // with a timestamp strictly before it are deleted.
        var cutoff = nowUtc - TimeSpan.FromSeconds(retentionSeconds);

        _logger.LogInformation("Cleaning up primary DB metrics older than {Cutoff}", cutoff.ToLocalDateTime());

        // The tables run in sequence, each with its own cap, and their backlog flags are ORed
        // together.
        var deletedCpuMetrics = await DeleteExpiredCpuMetricsAsync(cutoff, cancellationToken);
        var deletedRamMetrics = await DeleteExpiredMetricsBatchAsync("ram_metrics", cutoff, cancellationToken);
        var deletedGpuMetrics = await DeleteExpiredMetricsBatchAsync("gpu_metrics", cutoff, cancellationToken);
        var deletedDiskMetrics = await DeleteExpiredMetricsBatchAsync("disk_metrics", cutoff, cancellationToken);
        var deletedNetworkMetrics = await DeleteExpiredMetricsBatchAsync("network_metrics", cutoff, cancellationToken);
        var hasMoreBacklog = deletedCpuMetrics.HasMoreBacklog
                             || deletedRamMetrics.HasMoreBacklog
                             || deletedGpuMetrics.HasMoreBacklog
                             || deletedDiskMetrics.HasMoreBacklog
                             || deletedNetworkMetrics.HasMoreBacklog;

        _logger.LogInformation("Primary DB cleanup finished. Deleted CPU={DeletedCpu}, RAM={DeletedRam}, GPU={DeletedGpu}, Disk={DeletedDisk}, Network={DeletedNetwork} rows. HasMoreBacklog={HasMoreBacklog}",
            deletedCpuMetrics.DeletedRows,
            deletedRamMetrics.DeletedRows,
            deletedGpuMetrics.DeletedRows,
            deletedDiskMetrics.DeletedRows,
            deletedNetworkMetrics.DeletedRows,
            hasMoreBacklog);

        return hasMoreBacklog;
    }

    /// <summary>
    /// Each batch removes cpu_threads_load rows before their cpu_metrics rows. Both subqueries pick
    /// the same first 5000 expired ids in id order, so the child rows belong exactly to the parents
    /// deleted next. In the reverse order, the child query would select the following batch of ids
    /// and leave the earlier children behind. The returned count covers only cpu_metrics rows.
    /// </summary>
    private async Task<RetentionDeleteResult> DeleteExpiredCpuMetricsAsync(DateTime cutoff, CancellationToken cancellationToken)
    {
        var totalDeletedCpuMetrics = 0;
        var hasMoreBacklog = false;

        for (var batch = 0; batch < MaxRetentionBatchesPerRun; batch++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            const string deleteThreadLoadSql = """
                                              DELETE FROM cpu_threads_load
                                              WHERE cpu_metrics_id IN (
                                                SELECT id
                                                FROM cpu_metrics
                                                WHERE timestamp < @Cutoff
                                                ORDER BY id
                                                LIMIT @BatchSize
                                              );
                                              """;

            var deletedThreadRows = await _dbContext.Connection.ExecuteAsync(new CommandDefinition(
                deleteThreadLoadSql,
                new { Cutoff = cutoff, BatchSize = RetentionDeleteBatchSize },
                cancellationToken: cancellationToken));

            const string deleteCpuMetricsSql = """
                                              DELETE FROM cpu_metrics
                                              WHERE id IN (
                                                SELECT id
                                                FROM cpu_metrics
                                                WHERE timestamp < @Cutoff
                                                ORDER BY id
                                                LIMIT @BatchSize
                                              );
                                              """;

            var deletedCpuRows = await _dbContext.Connection.ExecuteAsync(new CommandDefinition(
                deleteCpuMetricsSql,
                new { Cutoff = cutoff, BatchSize = RetentionDeleteBatchSize },
                cancellationToken: cancellationToken));

            totalDeletedCpuMetrics += deletedCpuRows;

            // A batch that deletes nothing means no expired rows are left, so the loop ends early
            // with no backlog.
            if (deletedCpuRows == 0)
            {
                break;
            }

            // Backlog is flagged only when the tenth batch is full; for example, exactly 50,000
            // expired rows give true, and the next call's first batch then deletes 0.
            if (deletedCpuRows == RetentionDeleteBatchSize && batch == MaxRetentionBatchesPerRun - 1)
            {
                hasMoreBacklog = true;
            }

            _logger.LogInformation("Primary DB cleanup CPU batch {Batch} deleted {DeletedCpuRows} cpu_metrics rows and {DeletedThreadRows} cpu_threads_load rows",
                batch + 1,
                deletedCpuRows,
                deletedThreadRows);
        }

        return new RetentionDeleteResult(totalDeletedCpuMetrics, hasMoreBacklog);
    }

    /// <summary>
    /// Works like the CPU loop for tables without child rows; the table name is written into the
    /// SQL text, while the cutoff and batch size stay bound parameters, and the callers here pass
    /// fixed literal names.
    /// </summary>
    private async Task<RetentionDeleteResult> DeleteExpiredMetricsBatchAsync(string tableName, DateTime cutoff,
        CancellationToken cancellationToken)
    {
        var totalDeletedRows = 0;
        var hasMoreBacklog = false;

        for (var batch = 0; batch < MaxRetentionBatchesPerRun; batch++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var deleteSql = $"""
                             DELETE FROM {tableName}
                             WHERE id IN (
                               SELECT id
                               FROM {tableName}
                               WHERE timestamp < @Cutoff
                               ORDER BY id
                               LIMIT @BatchSize
                             );
                             """;

            var deletedRows = await _dbContext.Connection.ExecuteAsync(new CommandDefinition(
                deleteSql,
                new { Cutoff = cutoff, BatchSize = RetentionDeleteBatchSize },
                cancellationToken: cancellationToken));

            totalDeletedRows += deletedRows;

            if (deletedRows == 0)
            {
                break;
            }

            if (deletedRows == RetentionDeleteBatchSize && batch == MaxRetentionBatchesPerRun - 1)
            {
                hasMoreBacklog = true;
            }

            _logger.LogInformation("Primary DB cleanup table {TableName} batch {Batch} deleted {DeletedRows} rows",
                tableName,
                batch + 1,
                deletedRows);
        }

        return new RetentionDeleteResult(totalDeletedRows, hasMoreBacklog);
    }

    /// <summary>
    /// This is the per-table outcome: the rows deleted and whether the batch cap was reached with
    /// more rows likely left.
    /// </summary>
    private sealed record RetentionDeleteResult(int DeletedRows, bool HasMoreBacklog);
}
