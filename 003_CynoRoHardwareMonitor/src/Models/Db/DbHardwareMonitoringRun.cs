/*
 * Database row for a monitoring run, with a conversion to the gRPC message. Both times are stamped
 * as UTC before they are turned into Timestamps. A null EndTime, which marks a run without an end
 * time, leaves the message's EndTime unset.
 */
using CynoRo.HardwareMonitor.Grpc.Gen;
using Google.Protobuf.WellKnownTypes;

namespace CynoRo.HardwareMonitor.Models.Db;

public class DbHardwareMonitoringRun
{
    public required int Id { get; set; }

    public required string RunId { get; set; }

    public required DateTime StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public HardwareMonitoringRun ToHardwareMonitoringRun()
    {
        return new HardwareMonitoringRun
        {
            RunId = this.RunId,
            StartTime = Timestamp.FromDateTime(DateTime.SpecifyKind(StartTime, DateTimeKind.Utc)),
            EndTime = EndTime is DateTime endTime ? Timestamp.FromDateTime(DateTime.SpecifyKind(endTime, DateTimeKind.Utc)) : null
        };
    }
}
