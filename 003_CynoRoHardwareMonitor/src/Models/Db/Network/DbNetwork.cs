/*
 * Database record of one network interface, with its ID and name.
 */
namespace CynoRo.HardwareMonitor.Models.Db.Network;

public class DbNetwork
{
    public required int Id { get; set; }

    public required string NetworkId { get; set; }

    public required string NetworkName { get; set; }
}
