using CynoRo.HardwareMonitor.Models.Snapshots;
using CynoRo.HardwareMonitor.Services.MetricsTargets;

namespace CynoRo.HardwareMonitor.Services
{
    /// <summary>
    /// Sends each snapshot to the configured metric targets, choosing which ones by whether a
    /// monitoring run is active.
    /// </summary>
    public class SecondaryTargetDispatcher
    {
        private SettingsService settingsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecondaryTargetDispatcher"/> class.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        public SecondaryTargetDispatcher(SettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Dispatches the provided snapshot to the appropriate secondary target.
        /// </summary>
        /// <param name="snapshot">The collected snapshot to process.</param>
        /// <returns>A task that represents the asynchronous dispatch operation.</returns>
        public async Task DispatchAsync(CollectedSnapshot snapshot, string monitoringRunId, bool monitoringRunActive)
        {
            // send via secondary targets:
            var targetsToWrite = monitoringRunActive ? settingsService.MetricsTargets : settingsService.MetricsTargets.Where(target => target.Always);

            foreach (var target in targetsToWrite)
            {
                // Targets are written one after another; an exception from one target stops the
                // remaining targets from receiving this snapshot.
                await target.WriteMetricsAsync(snapshot, monitoringRunId);
            }
        }
    }
}
