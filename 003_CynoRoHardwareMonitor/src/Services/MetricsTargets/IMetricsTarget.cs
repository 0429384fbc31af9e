using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services.MetricsTargets;

/// <summary>
/// A secondary destination for collected snapshots. Targets marked Always are written even when
/// no monitoring run is active.
/// </summary>
public interface IMetricsTarget
{
    bool Always { get; }

    string Type { get; }

    Task WriteMetricsAsync(CollectedSnapshot snapshot, string? monitoringRunId);
}
