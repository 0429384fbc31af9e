/*
 * Database record of one CPU, with its name and thread count.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Cpu;

public class DbCpu
{
    public required int Id { get; set; }

    public required string CpuId { get; set; }

    public required string CpuName { get; set; }

    public required int ThreadCount { get; set; }
}
