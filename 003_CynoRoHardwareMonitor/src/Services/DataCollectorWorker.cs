/*
 * Runs the periodic collection cycle in the background. While monitoring is disabled it blocks on
 * a cancellable wait. While enabled, it repeatedly sleeps for the configured interval, then
 * collects a snapshot, filters it, publishes it, writes the catalog and metrics through a fresh
 * scope, and dispatches the result. A SettingsChanged handler, which can run on another thread,
 * shares the cached settings and both token sources with the loop. It cancels the current loop so
 * that a new interval or enabled state takes effect, and it cancels the wait once monitoring
 * becomes enabled.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Snapshots;
using CynoRo.HardwareMonitor.Services.PrimaryDb;

namespace CynoRo.HardwareMonitor.Services;

public class DataCollectorWorker : BackgroundService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly HardwareCollector _hardwareCollector;
    private readonly MetricsPolicyService _metricsPolicyService;
    private readonly SnapshotBroadcaster _snapshotBroadcaster;
    private readonly SecondaryTargetDispatcher _dispatcher;
    private readonly SettingsService _settingsService;
    private readonly MonitoringService _monitoringService;
    private readonly ILogger<DataCollectorWorker> _logger;

    /// <summary>
    /// Exists only while RunMonitoringLoopAsync runs and is null between loops. It is linked to the
    /// stopping token, so either shutdown or a settings change cancels the loop.
    /// </summary>
    private CancellationTokenSource? _monitoringLoopTokenSource;
    /// <summary>
    /// Cancelled by OnSettingsChanged when monitoring switches on, and replaced by
    /// WaitForMonitoringEnabledAsync after each such cancellation.
    /// </summary>
    private CancellationTokenSource _monitoringEnabledTokenSource;

    // Cache settings to detect changes
    private bool? _cachedMonitoringEnabled;
    /// <summary>
    /// The last values the worker acted on. OnSettingsChanged compares the incoming settings
    /// against them to tell a real change from a repeated one.
    /// </summary>
    private uint? _cachedMonitoringIntervalMs;

    public DataCollectorWorker(
        IServiceProvider serviceProvider,
        HardwareCollector hardwareCollector,
        MetricsPolicyService metricsPolicyService,
        SnapshotBroadcaster snapshotBroadcaster,
        SecondaryTargetDispatcher secondaryTargetDispatcher,
        SettingsService settingsService,
        MonitoringService monitoringService,
        ILogger<DataCollectorWorker> logger)
    {
        _serviceProvider = serviceProvider;
        _hardwareCollector = hardwareCollector;
        _metricsPolicyService = metricsPolicyService;
        _snapshotBroadcaster = snapshotBroadcaster;
        _dispatcher = secondaryTargetDispatcher;
        _settingsService = settingsService;
        _monitoringService = monitoringService;
        _logger = logger;
        _monitoringEnabledTokenSource = new CancellationTokenSource();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Initialize cached values
        _cachedMonitoringEnabled = _settingsService.MonitoringEnabled;
        _cachedMonitoringIntervalMs = _settingsService.MonitoringIntervalMs;

        // Subscribe to settings changes
        _settingsService.SettingsChanged += OnSettingsChanged;

        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    var monitoringEnabled = _settingsService.MonitoringEnabled;
                    _cachedMonitoringEnabled = monitoringEnabled;

                    if (!monitoringEnabled)
                    {
                        _logger.LogInformation("Monitoring is disabled. Waiting for it to be enabled...");
                        await WaitForMonitoringEnabledAsync(stoppingToken);
                        continue;
                    }

                    // Returns or throws when the loop ends. An interval change surfaces here as an
                    // OperationCanceledException while stoppingToken is still live, which the
                    // second catch handles.
                    await RunMonitoringLoopAsync(stoppingToken);
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    _logger.LogInformation("Data collection service is stopping.");
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Monitoring loop was cancelled due to settings change, continue to outer loop
                    _logger.LogInformation("Monitoring loop was cancelled, waiting for next cycle...");
                    continue;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in data collection");
                    // This delay sits inside a catch block, so a shutdown during the pause throws
                    // out of ExecuteAsync without passing through the stop handler above.
                    await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken); // Wait before retrying
                }
            }
        }
        finally
        {
            _settingsService.SettingsChanged -= OnSettingsChanged;
            _monitoringLoopTokenSource?.Dispose();
            _monitoringEnabledTokenSource.Dispose();
        }
    }

    private void OnSettingsChanged(object? sender, Grpc.Gen.Settings e)
    {
        // Detect which settings actually changed
        var monitoringEnabledChanged = _cachedMonitoringEnabled != e.MonitoringEnabled;
        // For example, cached 1000 ms and incoming 5000 ms with monitoring enabled restarts the
        // loop. The same interval change while monitoring stays disabled only updates the cache.
        var intervalChanged = _cachedMonitoringIntervalMs != e.MonitoringIntervalMs;

        // Update cache
        _cachedMonitoringEnabled = e.MonitoringEnabled;
        _cachedMonitoringIntervalMs = e.MonitoringIntervalMs;

        // Restart the monitoring loop to pick up new settings
        if (monitoringEnabledChanged || (intervalChanged && e.MonitoringEnabled))
        {
            _logger.LogInformation("Settings changed, restarting monitoring loop...");
            try
            {
                _monitoringLoopTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // A new loop has just replaced and disposed this source; it reads the new settings.
            }
        }

        // If monitoring was enabled, cancel the wait token to exit WaitForMonitoringEnabledAsync
        if (monitoringEnabledChanged && e.MonitoringEnabled && !_monitoringEnabledTokenSource.IsCancellationRequested)
            _monitoringEnabledTokenSource.Cancel();
    }

    /// <summary>
    /// Re-checking the setting on every pass catches an enable that happened before the linked
    /// token was created.
    /// </summary>
    private async Task WaitForMonitoringEnabledAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // Check if monitoring is already enabled before waiting
            if (_settingsService.MonitoringEnabled)
                return;

            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, _monitoringEnabledTokenSource.Token);
            try
            {
                // Wait indefinitely until either monitoring is enabled (via event) or service is stopping
                await Task.Delay(Timeout.InfiniteTimeSpan, linkedTokenSource.Token);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Rethrown so that ExecuteAsync's stop filter logs and returns.
                throw;
            }
            catch (OperationCanceledException) when (_monitoringEnabledTokenSource.IsCancellationRequested)
            {
                // Monitoring was enabled, dispose and recreate the token source for future waits
                _monitoringEnabledTokenSource.Dispose();
                // Replacing the source is what lets a later wait block again. A source that is
                // already cancelled would make each Delay throw at once, and the loop would spin.
                _monitoringEnabledTokenSource = new CancellationTokenSource();
            }
        }
    }

    private async Task RunMonitoringLoopAsync(CancellationToken stoppingToken)
    {
        // Create a linked token source that can be cancelled when settings change
        _monitoringLoopTokenSource?.Dispose();
        // Disposes the previous source first. The event handler then only ever reaches the source
        // of the loop that is currently running.
        _monitoringLoopTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        var monitoringLoopToken = _monitoringLoopTokenSource.Token;

        // The interval is read once per loop, so a new value takes effect only after
        // OnSettingsChanged cancels this loop and ExecuteAsync starts another one.
        var monitoringEnabled = _settingsService.MonitoringEnabled;
        var monitoringIntervalMs = _settingsService.MonitoringIntervalMs;

        _cachedMonitoringEnabled = monitoringEnabled;
        _cachedMonitoringIntervalMs = monitoringIntervalMs;

        try
        {
            while (!monitoringLoopToken.IsCancellationRequested)
            {
                try
                {
                    // The delay comes before collection, so the first snapshot arrives one full
                    // interval after the loop starts or restarts.
                    await Task.Delay(TimeSpan.FromMilliseconds(monitoringIntervalMs), monitoringLoopToken);
                    await CollectAndWriteDataAsync();
                }
                catch (OperationCanceledException) when (monitoringLoopToken.IsCancellationRequested)
                {
                    // Covers both shutdown and a settings restart; ExecuteAsync tells the two
                    // apart by checking stoppingToken.
                    throw; // Re-throw to exit the loop
                }
                catch (OverflowException)
                {
                    _logger.LogError("Monitoring interval exceeds maximum value. Please check your settings.");
                    // Returning ends this loop normally, and ExecuteAsync then rereads the enabled
                    // setting on its next pass.
                    return; // Exit gracefully on overflow
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in monitoring loop");
                    // Uses the loop token, so a settings change or shutdown cuts the 30-second
                    // pause short.
                    await Task.Delay(TimeSpan.FromSeconds(30), monitoringLoopToken);
                }
            }
        }
        finally
        {
            _monitoringLoopTokenSource?.Dispose();
            // Nulling the field makes the handler's Cancel a no-op until the next loop creates a
            // new source.
            _monitoringLoopTokenSource = null;
        }
    }

    private async Task CollectAndWriteDataAsync()
    {
        // Collect current hardware state in memory.
        var snapshot = _hardwareCollector.CollectSnapshot();
        // The unfiltered snapshot is registered before filtering, so hardware that the policy
        // excludes is still recorded as discovered.
        _metricsPolicyService.RegisterDiscoveredHardware(snapshot);

        // Apply metric policy (whitelist, logical drives).
        var allowedSnapshot = _metricsPolicyService.FilterAllowedMetrics(snapshot);

        // Published before any database work, so live subscribers still get the snapshot when a
        // later write throws.
        _snapshotBroadcaster.Publish(allowedSnapshot);

        // The worker is long-lived, so scoped repositories and their SQLite connection come from a
        // per-cycle scope and are disposed when the cycle ends.
        using var scope = _serviceProvider.CreateScope();

        var catalogService = scope.ServiceProvider.GetRequiredService<HardwareCatalogService>();
        var metricsRepo = scope.ServiceProvider.GetRequiredService<PrimaryMetricsRepository>();
        var monitoringRun = await _monitoringService.GetCurrentMonitoringRunAsync();
        var monitoringRunId = monitoringRun?.RunId;
        // When no run is current, metrics are written with a null run id and the dispatcher is
        // told that no run is active.
        var monitoringRunActive = monitoringRun is not null;

        _logger.LogInformation("Writing hardware catalog to primary database");
        // The catalog uses the full snapshot while metrics use the filtered one, so excluded
        // hardware keeps catalog rows without metric rows.
        await catalogService.UpsertCatalogAsync(snapshot); // Always store the full catalog

        _logger.LogInformation("Writing metrics to primary database");
        await metricsRepo.WriteMetricsAsync(allowedSnapshot, monitoringRunId);

        // Runs only after both writes succeed. Any exception in this method reaches the monitoring
        // loop's generic handler and causes a 30-second pause.
        await _dispatcher.DispatchAsync(allowedSnapshot, monitoringRunId, monitoringRunActive);
    }
}
