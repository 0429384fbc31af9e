namespace CynoRo.HardwareMonitor.Models.Db.Disk;

/// <summary>
/// One disk sample at Timestamp, with read and write rates in bytes per second and a temperature in
/// Celsius.
/// </summary>
public class DbDiskMetrics
{
    public required int Id { get; set; }

    public required string DiskId { get; set; }

    /// <summary>
    /// Bytes per second
    /// </summary>
    public required double ReadBps { get; set; }

    /// <summary>
    /// Bytes per second
    /// </summary>
    public required double WriteBps { get; set; }

    public required double TemperatureInC { get; set; }

    public required DateTime Timestamp { get; set; }
}
