using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Db;
using CynoRo.HardwareMonitor.Models.Snapshots;
using CynoRo.HardwareMonitor.Services.PrimaryDb;
using System.Collections.Concurrent;

namespace CynoRo.HardwareMonitor.Services
{
    /// <summary>
    /// Service class for managing monitoring runs
    /// </summary>
    public class MonitoringService
    {
        private ILogger<MonitoringService> logger;
        private IServiceProvider serviceProvider;
        private Broadcaster<MonitoringRunState> stateBroadcaster;
        private bool _isMonitoringRunActive;
        private readonly SemaphoreSlim _startLock = new(1, 1);

        /// <summary>
        /// Constructor for MonitoringService class
        /// </summary>
        /// <param name="logger">Instance of logger</param>
        /// <param name="serviceProvider">Instance of service provider</param>
        /// <param name="broadcaster">Broadcaster for monitoring run state changes</param>
        public MonitoringService(ILogger<MonitoringService> logger, IServiceProvider serviceProvider, Broadcaster<MonitoringRunState> broadcaster)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            this.stateBroadcaster = broadcaster;
        }

        /// <summary>
        /// Gets or sets whether a monitoring run is currently active.
        /// </summary>
        public bool IsMonitoringRunActive
        {
            get => _isMonitoringRunActive;
            private set
            {
                // Publishing happens only on a real transition, so setting the same value twice
                // sends no duplicate state to subscribers; subscribers are notified before the
                // backing field changes.
                if (_isMonitoringRunActive != value)
                {
                    // Broadcast state change to all subscribers
                    stateBroadcaster.Publish(value ? MonitoringRunState.Active : MonitoringRunState.Inactive);
                    _isMonitoringRunActive = value;
                }
            }
        }

        /// <summary>
        /// Gets the current monitoring run ID.
        /// </summary>
        public string? CurrentRunId { get; private set; }

        /// <summary>
        /// Initializes the monitoring run state from the database.
        /// </summary>
        public void Initialize()
        {
            // Failures here are logged and swallowed, leaving the service inactive with no run id
            // rather than failing startup.
            try
            {
                using var scope = serviceProvider.CreateScope();
                var repository = scope.ServiceProvider.GetRequiredService<MonitoringRunRepository>();
                // Blocks on the async repository call because this method is synchronous; it runs
                // its own scope so the repository is released when the method ends.
                var currentRun = repository.GetCurrentMonitoringRunAsync().GetAwaiter().GetResult();
                
                // The run the repository reports as current (no end time, or one still ahead) is
                // restored as active; a finished latest run leaves the service inactive.
                if (currentRun != null)
                {
                    // An active run found
                    IsMonitoringRunActive = true;
                    CurrentRunId = currentRun.RunId;
                    logger.LogInformation("Initialized monitoring run state from database: Active={IsActive}, RunId={RunId}", IsMonitoringRunActive, CurrentRunId);
                }
                else
                {
                    logger.LogInformation("No active monitoring run found in database");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error initializing monitoring run state from database");
            }
        }

        /// <summary>
        /// Starts a new monitoring run.
        /// </summary>
        /// <param name="run">The monitoring run to start.</param>
        /// <returns>The created monitoring run with assigned RunId.</returns>
        public async Task<HardwareMonitoringRun> StartMonitoringRunAsync(HardwareMonitoringRun run)
        {
            await _startLock.WaitAsync();
            try
            {
                // Only one run may be active at a time; the check uses in-memory state, so it relies
                // on Initialize having restored it from the database, and concurrent starts wait
                // their turn.
                if (IsMonitoringRunActive)
                {
                    throw new InvalidOperationException("A monitoring run is already active. Stop it before starting a new one.");
                }

                using var scope = serviceProvider.CreateScope();
                var repository = scope.ServiceProvider.GetRequiredService<MonitoringRunRepository>();
                // The run is persisted first, so if the insert throws, the service stays inactive and
                // no state change is broadcast.
                var createdRun = await repository.AddHardwareMonitoringRunAsync(run);
            
                // Mark monitoring as active and set CurrentRunId
                IsMonitoringRunActive = true;
                CurrentRunId = createdRun.RunId;
            
                logger.LogInformation("Monitoring run started with ID: {RunId}", createdRun.RunId);
                return createdRun.ToHardwareMonitoringRun();
            }
            finally
            {
                _startLock.Release();
            }
        }

        /// <summary>
        /// Stops the currently active monitoring run.
        /// </summary>
        /// <returns>The updated monitoring run, or null if no active run exists.</returns>
        public async Task<HardwareMonitoringRun?> StopMonitoringRunAsync()
        {
            // Returns null instead of throwing, so stopping twice is harmless.
            if (!IsMonitoringRunActive || CurrentRunId == null)
            {
                logger.LogInformation("No active monitoring run to stop");
                return null;
            }

            // The end time is recorded in UTC at the moment of the stop request.
            var updateRequest = new UpdateHardwareMonitoringRun
            {
                RunId = CurrentRunId,
                EndTime = DateTime.UtcNow
            };

            using var scope = serviceProvider.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<MonitoringRunRepository>();
            // If the update throws, the in-memory state stays active with the same run id, so the
            // stop can be retried.
            var updatedRun = await repository.UpdateHardwareMonitoringRunAsync(updateRequest);
            
            logger.LogInformation("Monitoring run stopped: {RunId}", CurrentRunId);
            
            // Mark monitoring as inactive and clear CurrentRunId
            IsMonitoringRunActive = false;
            CurrentRunId = null;
            
            return updatedRun.ToHardwareMonitoringRun();
        }

        /// <summary>
        /// Gets the current monitoring run, if one exists.
        /// </summary>
        /// <returns>The current monitoring run, or null if none exists.</returns>
        public async Task<HardwareMonitoringRun?> GetCurrentMonitoringRunAsync()
        {
            using var scope = serviceProvider.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<MonitoringRunRepository>();
            var run = await repository.GetCurrentMonitoringRunAsync();
            
            // When the database holds no run at all, in-memory state is reset to match; a returned
            // run that has already ended leaves the state unchanged.
            if (run == null)
            {
                // Clear current run ID when no run exists
                CurrentRunId = null;
                IsMonitoringRunActive = false;
            }
            
            return run?.ToHardwareMonitoringRun();
        }

        /// <summary>
        /// Gets all monitoring runs.
        /// </summary>
        /// <returns>Collection of all monitoring runs.</returns>
        public async Task<IEnumerable<HardwareMonitoringRun>> GetAllMonitoringRunsAsync()
        {
            using var scope = serviceProvider.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<MonitoringRunRepository>();
            var runs = await repository.GetAllMonitoringRunsAsync();
            // The projection is deferred and runs when the caller enumerates the result, after the
            // scope has been disposed.
            return runs.Select(m => m.ToHardwareMonitoringRun());
        }
    }
}
