/*
 * Database record of a RAM device, with its name and total memory in bytes.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Ram;

public class DbRam
{
    public required int Id { get; set; }

    public required string RamId { get; set; }

    public required string RamName { get; set; }

    /// <summary>
    /// Hardware total in bytes.
    /// </summary>
    public required double MemoryTotalB { get; set; }
}
