/*
 * Database record of one disk; SerialNumber defaults to an empty string, not null.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Disk;

public class DbDisk
{
    public required int Id { get; set; }

    public required string DiskId { get; set; }

    public required string DiskName { get; set; }

    public string SerialNumber { get; set; } = "";
}
