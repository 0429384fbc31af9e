/*
 * Load of one CPU thread, linked to its parent CPU metrics row by CpuMetricsId.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Cpu;

public class DbCpuThreadLoad
{
    public required int Id { get; set; }

    public required int CpuMetricsId { get; set; }

    public required string ThreadId { get; set; }

    /// <summary>
    /// percent (0-100)
    /// </summary>
    public required double LoadPercentage { get; set; }
}
