namespace CynoRo.HardwareMonitor.Models.Db.Gpu;

/// <summary>
/// One graphics sample at Timestamp; UsedB and FreeB are VRAM bytes, and DataRxB and DataTxB are
/// bus rates per second despite the B suffix.
/// </summary>
public class DbGpuMetrics
{
    public required int Id { get; set; }

    public required string GpuId { get; set; }

    public required double TemperatureInC { get; set; }

    /// <summary>
    /// percent (0-100)
    /// </summary>
    public required double LoadPercentage { get; set; }


    /// <summary>
    /// Used VRAM in bytes.
    /// </summary>
    public required double UsedB { get; set; }

    /// <summary>
    /// Free VRAM in bytes.
    /// </summary>
    public required double FreeB { get; set; }

    /// <summary>
    /// Data received on the GPU PCIe bus in bytes per second.
    /// </summary>
    public required double DataRxB { get; set; }

    /// <summary>
    /// Data transmitted on the GPU PCIe bus in bytes per second.
    /// </summary>
    public required double DataTxB { get; set; }

    public required DateTime Timestamp { get; set; }
}
