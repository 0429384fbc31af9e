/*
 * Immutable record of one CPU reading taken at ObservedAt, with overall and per-thread load
 * values.
 */
namespace CynoRo.HardwareMonitor.Models.Snapshots
{
    public sealed record CpuSnapshot(
        string HardwareId,
        string Name,
        int ThreadCount,
        DateTime ObservedAt,
        double TemperatureInC,
        double LoadPercentage,
        IReadOnlyDictionary<string, double> ThreadLoadPercentages);
}
