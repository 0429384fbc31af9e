/*
 * Converts one CollectedSnapshot into a single AllMetricsResponse gRPC message, pairing each
 * device's identity with its latest readings. All five sections are created up front, so a
 * snapshot with no devices of a kind still yields an empty list rather than a missing section.
 * Every ObservedAt is relabelled as UTC with SpecifyKind, which leaves the clock value unchanged,
 * because Timestamp.FromDateTime rejects DateTime values whose kind is not Utc.
 */
using Google.Protobuf.WellKnownTypes;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services;

public class SnapshotToProtobufMapper
{
    public AllMetricsResponse Map(CollectedSnapshot snapshot)
    {
        var response = new AllMetricsResponse
        {
            Cpu = new CpuMetricsListResponse(),
            Gpu = new GpuMetricsListResponse(),
            Ram = new RamMetricsListResponse(),
            Disk = new DiskMetricsListResponse(),
            Network = new NetworkMetricsListResponse()
        };

        // The CPU uses a loop because per-thread loads must be copied into the message's map after
        // the object is built.
        foreach (var cpu in snapshot.Cpus)
        {
            var cpuWithMetrics = new CpuWithMetrics
            {
                Cpu = new Cpu { CpuId = cpu.HardwareId, CpuName = cpu.Name, ThreadCount = cpu.ThreadCount },
                Metrics = new CpuMetrics
                {
                    CpuId = cpu.HardwareId,
                    TemperatureInC = cpu.TemperatureInC,
                    LoadPercentage = cpu.LoadPercentage,
                    Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(cpu.ObservedAt, DateTimeKind.Utc))
                }
            };

            foreach (var threadLoad in cpu.ThreadLoadPercentages)
            {
                // The indexer assignment overwrites an existing key instead of throwing as Add
                // would on a duplicate.
                cpuWithMetrics.Metrics.ThreadLoadPercentages[threadLoad.Key] = threadLoad.Value;
            }

            response.Cpu.CpuMetrics.Add(cpuWithMetrics);
        }

        // The null-forgiving operator is sound here because the Ram section was assigned in the
        // initializer above; the same holds for the GPU, disk and network sections.
        response.Ram!.RamMetrics.AddRange(
            snapshot.Rams.Select(ram => new RamWithMetrics
            {
                Ram = new Ram { RamId = ram.HardwareId, RamName = ram.Name, MemoryTotalB = ram.MemoryTotalB },
                Metrics = new RamMetrics
                {
                    RamId = ram.HardwareId,
                    LoadPercentage = ram.LoadPercentage,
                    UsedB = ram.UsedB,
                    FreeB = ram.FreeB,
                    Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(ram.ObservedAt, DateTimeKind.Utc))
                }
            })
        );

        // The GPU id is written into both the device and its metrics, as for every device kind, so
        // each metrics record still names its hardware on its own.
        response.Gpu!.GpuMetrics.AddRange(
            snapshot.Gpus.Select(gpu => new GpuWithMetrics
            {
                Gpu = new Gpu
                {
                    GpuId = gpu.HardwareId, GpuName = gpu.Name, GpuBrand = gpu.Brand,
                    MemoryTotalB = gpu.MemoryTotalB
                },
                Metrics = new GpuMetrics
                {
                    GpuId = gpu.HardwareId,
                    TemperatureInC = gpu.TemperatureInC,
                    LoadPercentage = gpu.LoadPercentage,
                    UsedB = gpu.UsedB,
                    FreeB = gpu.FreeB,
                    DataRxB = gpu.DataRxB,
                    DataTxB = gpu.DataTxB,
                    Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(gpu.ObservedAt, DateTimeKind.Utc))
                }
            })
        );

        // A disk's identity carries its serial number along with the id and name, while its
        // metrics give read and write rates and temperature.
        response.Disk!.DiskMetrics.AddRange(
            snapshot.Disks.Select(disk => new DiskWithMetrics
            {
                Disk = new Disk { DiskId = disk.HardwareId, DiskName = disk.Name, SerialNumber = disk.SerialNumber },
                Metrics = new DiskMetrics
                {
                    DiskId = disk.HardwareId,
                    ReadBps = disk.ReadBps,
                    WriteBps = disk.WriteBps,
                    TemperatureInC = disk.TemperatureInC,
                    Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(disk.ObservedAt, DateTimeKind.Utc))
                }
            })
        );

        // A network's identity has only an id and a name, and its metrics give upload and download
        // rates.
        response.Network!.NetworkMetrics.AddRange(
            snapshot.Networks.Select(network => new NetworkWithMetrics
            {
                Network = new Network { NetworkId = network.HardwareId, NetworkName = network.Name },
                Metrics = new NetworkMetrics
                {
                    NetworkId = network.HardwareId,
                    UploadBps = network.UploadBps,
                    DownloadBps = network.DownloadBps,
                    Timestamp = Timestamp.FromDateTime(DateTime.SpecifyKind(network.ObservedAt, DateTimeKind.Utc))
                }
            })
        );

        return response;
    }
}
