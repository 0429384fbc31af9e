/*
 * Runs retention cleanup of the primary database as a hosted background loop, pacing each pass by
 * whether the scoped cleanup service reports remaining backlog. ExecuteAsync subscribes to
 * settings changes and calls RunCleanupLoopAsync repeatedly; each call creates a linked token
 * source in a shared field and caches the retention in force. OnSettingsChanged cancels that
 * source when the retention differs from the cached value, so the inner loop ends and the outer
 * loop starts a fresh one that reads the new value. Host shutdown ends both loops, and other
 * failures are logged and retried after a delay.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class PrimaryDbCleanupWorker : BackgroundService
{
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<PrimaryDbCleanupWorker> logger;
    private readonly SettingsService settingsService;
    /// <summary>
    /// Recreated by each RunCleanupLoopAsync call and set to null when that call ends;
    /// OnSettingsChanged cancels it from outside the loop.
    /// </summary>
    private CancellationTokenSource? _cleanupWorkerTokenSource;

    private static readonly TimeSpan IdleCleanupDelay = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Chosen when a pass reports more backlog, so expired rows drain in quick successive passes.
    /// </summary>
    private static readonly TimeSpan CatchUpCleanupDelay = TimeSpan.FromSeconds(2);

    private static readonly TimeSpan ErrorCleanupDelay = TimeSpan.FromSeconds(30);

    private static readonly TimeSpan DisabledCleanupDelay = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Retention read when the current inner loop started, compared against incoming settings.
    /// </summary>
    private uint? _cachedRetentionSeconds;

    public PrimaryDbCleanupWorker(IServiceProvider serviceProvider, ILogger<PrimaryDbCleanupWorker> logger, SettingsService settingsService)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.settingsService = settingsService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        settingsService.SettingsChanged += OnSettingsChanged;

        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await RunCleanupLoopAsync(stoppingToken);
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    // Only cancellation from the stopping token ends the worker.
                    logger.LogInformation("Primary DB cleanup service is stopping.");
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Other cancellations come from a settings change; the next
                    // RunCleanupLoopAsync call picks up the new retention.
                    logger.LogInformation("Cleanup Loop was cancelled, starting next cycle...");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error during primary DB retention cleanup");
                    // Shutdown during this delay throws out of ExecuteAsync instead of being
                    // caught here.
                    await Task.Delay(ErrorCleanupDelay, stoppingToken);
                }
            }
        }
        finally
        {
            settingsService.SettingsChanged -= OnSettingsChanged;
            _cleanupWorkerTokenSource?.Dispose();
        }
    }

    private void OnSettingsChanged(object? sender, Grpc.Gen.Settings e)
    {
        // Only a retention change restarts the loop: cached 3600 with new 3600 does nothing, while
        // new 7200 cancels.
        if (_cachedRetentionSeconds != e.PrimaryDbRetentionSeconds)
        {
            logger.LogInformation("Settings changed, restarting Cleanup Worker");
            try
            {
                // The source is null between inner loops, and then nothing is cancelled.
                _cleanupWorkerTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The loop has just ended and disposed its source; the next loop reads the new
                // retention.
            }
        }
    }

    private async Task RunCleanupLoopAsync(CancellationToken stoppingToken)
    {
        _cleanupWorkerTokenSource?.Dispose();

        // Linking lets either host shutdown or a settings change cancel every wait and cleanup
        // call below.
        _cleanupWorkerTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        _cachedRetentionSeconds = settingsService.PrimaryDbRetentionSeconds;

        try
        {
            while (!_cleanupWorkerTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // A retention of zero disables cleanup, and the loop checks again each minute.
                    if (settingsService.PrimaryDbRetentionSeconds <= 0)
                    {
                        logger.LogWarning("Primary DB retention cleanup is disabled because retention is configured as {RetentionSeconds} seconds", settingsService.PrimaryDbRetentionSeconds);
                        await Task.Delay(DisabledCleanupDelay, _cleanupWorkerTokenSource.Token);
                        continue;
                    }

                    // A new scope per pass gives each pass its own cleanup service, disposed at
                    // the end of the iteration.
                    using var scope = serviceProvider.CreateScope();
                    var cleanupService = scope.ServiceProvider.GetRequiredService<PrimaryDbCleanupService>();
                    var hasMoreBacklog = await cleanupService.CleanupExpiredMetricsAsync(cancellationToken: _cleanupWorkerTokenSource.Token);
                    var delay = hasMoreBacklog
                        ? CatchUpCleanupDelay
                        : IdleCleanupDelay;

                    await Task.Delay(delay, _cleanupWorkerTokenSource.Token);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    logger.LogError(ex, "Error during primary DB retention cleanup");

                    try
                    {
                        // A settings-change cancellation of this wait is swallowed, and the while
                        // condition then ends the loop; shutdown cancellations propagate.
                        await Task.Delay(ErrorCleanupDelay, _cleanupWorkerTokenSource.Token);
                    }
                    catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
                    {
                        // just restart the loop
                    }
                }
            }
        }
        finally
        {
            _cleanupWorkerTokenSource.Dispose();
            // A null field makes a later OnSettingsChanged skip the cancel.
            _cleanupWorkerTokenSource = null;
        }
    }
}
