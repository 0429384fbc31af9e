namespace CynoRo.HardwareMonitor.Models.Db.Network;

/// <summary>
/// One throughput sample for the interface named by NetworkId, both rates in bytes per second at
/// Timestamp.
/// </summary>
public class DbNetworkMetrics
{
    public required int Id { get; set; }

    public required string NetworkId { get; set; }

    /// <summary>
    /// Bytes per second
    /// </summary>
    public required double UploadBps { get; set; }

    /// <summary>
    /// Bytes per second
    /// </summary>
    public required double DownloadBps { get; set; }

    public required DateTime Timestamp { get; set; }
}
