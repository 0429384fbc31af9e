/*
 * Groups the readings of one collection pass into five lists, one per hardware kind, and can list
 * the device ids across all of them.
 */
namespace CynoRo.HardwareMonitor.Models.Snapshots;

public sealed class CollectedSnapshot
{
    public List<CpuSnapshot> Cpus { get; } = new();
    public List<RamSnapshot> Rams { get; } = new();
    public List<GpuSnapshot> Gpus { get; } = new();
    public List<DiskSnapshot> Disks { get; } = new();
    public List<NetworkSnapshot> Networks { get; } = new();

    public IEnumerable<string> GetHardwareIds()
    {
        // Yields ids lazily in the order CPU, RAM, GPU, disk, network, keeps duplicates, and
        // reflects changes made to the lists before enumeration.
        return Cpus.Select(cpu => cpu.HardwareId)
            .Concat(Rams.Select(ram => ram.HardwareId))
            .Concat(Gpus.Select(gpu => gpu.HardwareId))
            .Concat(Disks.Select(disk => disk.HardwareId))
            .Concat(Networks.Select(network => network.HardwareId));
    }
}
