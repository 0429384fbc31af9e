/*
 * Immutable record of one memory reading at ObservedAt, with load, used and free amounts.
 */
namespace CynoRo.HardwareMonitor.Models.Snapshots
{
    public sealed record RamSnapshot(
        string HardwareId,
        string Name,
        double MemoryTotalB,
        DateTime ObservedAt,
        double LoadPercentage,
        double UsedB,
        double FreeB);
}
