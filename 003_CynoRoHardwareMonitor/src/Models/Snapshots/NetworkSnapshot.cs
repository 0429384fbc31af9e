namespace CynoRo.HardwareMonitor.Models.Snapshots;
/// <summary>
/// Network interface snapshot with upload and download throughput rates.
/// </summary>
/// <param name="HardwareId">Unique identifier of the network interface.</param>
/// <param name="Name">Display name of the network interface (e.g. "Ethernet", "Wi-Fi").</param>
/// <param name="ObservedAt">Timestamp of the snapshot in UTC.</param>
/// <param name="UploadBps">Current upload rate in bytes per second.</param>
/// <param name="DownloadBps">Current download rate in bytes per second.</param>
public sealed record NetworkSnapshot(
    string HardwareId,
    string Name,
    DateTime ObservedAt,
    double UploadBps,
    double DownloadBps);
