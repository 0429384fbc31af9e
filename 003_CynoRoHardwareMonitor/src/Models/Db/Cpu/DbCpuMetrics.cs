/*
 * One timestamped CPU reading of temperature in Celsius and load, tied to a CPU by its CpuId
 * string.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Cpu;

public class DbCpuMetrics
{
    public required int Id { get; set; }

    public required string CpuId { get; set; }

    public required double TemperatureInC { get; set; }

    /// <summary>
    /// percent (0-100)
    /// </summary>
    public required double LoadPercentage { get; set; }

    public required DateTime Timestamp { get; set; }
}
