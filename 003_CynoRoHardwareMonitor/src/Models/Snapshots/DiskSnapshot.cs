/*
 * Immutable record of one disk reading at ObservedAt: read and write rates plus temperature.
 */
namespace CynoRo.HardwareMonitor.Models.Snapshots
{
    public sealed record DiskSnapshot(
        string HardwareId,
        string Name,
        string SerialNumber,
        DateTime ObservedAt,
        double ReadBps,
        double WriteBps,
        double TemperatureInC);
}
