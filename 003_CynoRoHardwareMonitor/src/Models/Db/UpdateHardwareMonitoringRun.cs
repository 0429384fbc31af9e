/*
 * Fields for updating one run by RunId; ClearEndTime tells a clear apart from a null EndTime.
 */
namespace CynoRo.HardwareMonitor.Models.Db;

public class UpdateHardwareMonitoringRun
{
    public required string RunId { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public bool ClearEndTime { get; set; }
}
