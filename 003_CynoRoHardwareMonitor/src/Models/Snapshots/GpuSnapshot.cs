/*
 * Immutable record of one GPU reading at ObservedAt, carrying temperature, load, memory use and
 * transfer figures beside identity fields.
 */
namespace CynoRo.HardwareMonitor.Models.Snapshots
{
    public sealed record GpuSnapshot(
        string HardwareId,
        string Name,
        string Brand,
        double MemoryTotalB,
        DateTime ObservedAt,
        double TemperatureInC,
        double LoadPercentage,
        double UsedB,
        double FreeB,
        double DataRxB,
        double DataTxB);
}
