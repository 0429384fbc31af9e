/*
 * Database record of one GPU, holding its name, its brand and its total memory in bytes.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Gpu;

public class DbGpu
{
    public required int Id { get; set; }

    public required string GpuId { get; set; }

    public required string GpuName { get; set; }

    public required string GpuBrand { get; set; }

    /// <summary>
    /// Hardware total in bytes.
    /// </summary>
    public required double MemoryTotalB { get; set; }
}
