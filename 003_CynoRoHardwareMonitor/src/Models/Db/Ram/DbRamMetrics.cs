namespace CynoRo.HardwareMonitor.Models.Db.Ram;

/// <summary>
/// One memory sample; UsedB and FreeB are bytes at Timestamp, and LoadPercentage stays in the 0-100
/// range.
/// </summary>
public class DbRamMetrics
{
    public required int Id { get; set; }

    public required string RamId { get; set; }

    /// <summary>
    /// percent (0-100)
    /// </summary>
    public required double LoadPercentage { get; set; }

    /// <summary>
    /// Used data in bytes.
    /// </summary>
    public required double UsedB { get; set; }

    /// <summary>
    /// Free data in bytes.
    /// </summary>
    public required double FreeB { get; set; }

    public required DateTime Timestamp { get; set; }
}
