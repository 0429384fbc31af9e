/*
 * Holds one required setting, the port, which object initializers must set.
 */
using CynoRo.HardwareMonitor.Grpc.Gen;

namespace CynoRo.HardwareMonitor.Models;

public class AppSettings
{
    public required int Port { get; set; }
}
