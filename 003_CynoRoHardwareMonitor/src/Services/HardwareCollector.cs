/*
 * Opens a LibreHardwareMonitor Computer for CPU, memory, GPU, storage and network hardware and
 * runs one visitor pass over it. It then builds a map from storage hardware identifiers to disk
 * serial numbers by pairing them with WMI Win32_DiskDrive rows of the same model name.
 * CollectSnapshot holds a lock on the Computer while it refreshes each top-level hardware item. It
 * reads each item's sensors by type and name and turns them into one record per device in a new
 * CollectedSnapshot. Values that no sensor supplied stay at the -1 marker, except disk read and
 * write rates, which stay at 0. The serial map is filled only during construction, and Dispose
 * closes the Computer.
 */
using LibreHardwareMonitor.Hardware;
using ManagementEx = System.Management;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services;

/// <summary>
/// LibreHardwareMonitor을 사용하여 하드웨어 데이터를 수집
/// </summary>
public class HardwareCollector : IDisposable
{
    /// <summary>
    /// Library root shared by the constructor, BuildSerialMapping, CollectSnapshot (which locks on
    /// this instance) and Dispose.
    /// </summary>
    private readonly Computer _computer;
    /// <summary>
    /// Written only by BuildSerialMapping. Storage ids that were never paired are absent, and
    /// CollectSnapshot reads them back as an empty serial.
    /// </summary>
    private readonly Dictionary<string, string> _serialByHardwareId = new();

    public HardwareCollector()
    {
        // Motherboard, controller, battery and PSU groups are off, so only the five enabled groups
        // can appear, and each has its own branch in CollectSnapshot.
        _computer = new Computer
        {
            IsCpuEnabled = true,
            IsMemoryEnabled = true,
            IsGpuEnabled = true,
            IsStorageEnabled = true,
            IsNetworkEnabled = true,
            IsMotherboardEnabled = false,
            IsControllerEnabled = false,
            IsBatteryEnabled = false,
            IsPsuEnabled = false
        };

        // Open has to run before anything reads _computer.Hardware. The Accept pass walks the
        // opened hardware with UpdateVisitor before the serial mapping runs.
        _computer.Open();
        _computer.Accept(new UpdateVisitor());

        // Must follow Open, because the mapping reads the enumerated storage list.
        BuildSerialMapping();
    }

    /// <summary>
    /// Win32_DiskDrive에서 Model→SerialNumber 매핑을 구축하고,
    /// LibreHardwareMonitor Storage 하드웨어의 HardwareId와 매칭합니다.
    /// </summary>
    private void BuildSerialMapping()
    {
        // Any exception, including a WMI query failure, is swallowed before the final loop writes
        // anything, so serials end up empty instead of construction failing.
        try
        {
            // LHM에서 Storage 하드웨어 수집
            var lhmStorages = _computer.Hardware
                .Where(h => h.HardwareType == HardwareType.Storage)
                .Select(h => (Id: h.Identifier.ToString(), Name: h.Name.Trim()))
                .ToList();

            // WMI에서 Win32_DiskDrive 수집
            var wmiDrives = new List<(string Model, string Serial)>();
            // Only Model and SerialNumber are requested, and the searcher is disposed after
            // enumeration.
            using (var searcher = new ManagementEx.ManagementObjectSearcher(
                "SELECT Model, SerialNumber FROM Win32_DiskDrive"))
            {
                foreach (var obj in searcher.Get())
                {
                    // Missing or non-string values become empty strings. Trimming lets models
                    // compare with the trimmed LHM names.
                    var model = ((obj["Model"] as string) ?? "").Trim();
                    var serial = ((obj["SerialNumber"] as string) ?? "").Trim();
                    wmiDrives.Add((Model: model, Serial: serial));
                }
            }

            // LHM Name → [(HardwareId, Name, Index), ...] 매핑
            var modelToLhmDrives = lhmStorages
                .Select((d, i) => (d.Id, d.Name, i))
                .GroupBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderBy(d => d.i).ToList(),
                    StringComparer.OrdinalIgnoreCase
                );

            // WMI Model → [(Model, Serial, Index), ...] 매핑
            var modelToWmiDrives = wmiDrives
                .Select((d, i) => (d.Model, d.Serial, i))
                .GroupBy(d => d.Model, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderBy(d => d.i).ToList(),
                    StringComparer.OrdinalIgnoreCase
                );

            // 결과 매핑
            foreach (var (model, lhmDrives) in modelToLhmDrives)
            {
                // Model 문자열이 일치하면 순서대로 매칭
                if (modelToWmiDrives.TryGetValue(model, out var wmiDrivesWithModel))
                {
                    // Both sides were grouped case-insensitively by name. Each item kept its
                    // enumeration index, so OrderBy restores source order within a group. Drives
                    // are then paired by position. For example, with two storage items named X and
                    // three WMI rows with model X, first pairs with first and second with second,
                    // and the third WMI row is left unused. Names present on only one side produce
                    // no entry.
                    int matchCount = Math.Min(lhmDrives.Count, wmiDrivesWithModel.Count);
                    for (int i = 0; i < matchCount; i++)
                    {
                        // Indexer assignment, so a repeated id simply overwrites the earlier
                        // serial.
                        _serialByHardwareId[lhmDrives[i].Id] = wmiDrivesWithModel[i].Serial;
                    }
                }
            }
        }
        catch
        {
            // WMI 조회 실패 시 무시
        }
    }

    /// <summary>
    /// 전체 하드웨어 스냅샷 수집
    /// </summary>
    public CollectedSnapshot CollectSnapshot()
    {
        // A fresh snapshot per call; its lists fill in hardware enumeration order.
        var snapshot = new CollectedSnapshot();

        // Serializes concurrent CollectSnapshot calls so that no two threads update and read the
        // same sensors at once.
        lock (_computer)
        {
            // 모든 하드웨어 재업데이트
            foreach (var hardware in _computer.Hardware)
            {
                // This string becomes HardwareId in every record and is also the key into
                // _serialByHardwareId.
                var hwId = hardware.Identifier.ToString();

                // Only top-level items of the five handled types produce records. SubHardware is
                // not visited, and any other type is skipped silently.
                if (hardware.HardwareType == HardwareType.Cpu)
                {
                    // Each branch calls Update just before reading its sensors, and the timestamp
                    // is taken after the refresh.
                    hardware.Update();
                    var now = DateTime.UtcNow;

                    // -1 means "not found". cpuLoad stays -1 when there is no "CPU Total" load
                    // sensor.
                    double cpuLoad = -1;
                    double cpuTemp = -1;
                    var threadLoads = new Dictionary<string, double>();
                    double totalCoreTemp = 0;
                    int coreTempCount = 0;

                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Temperature)
                        {
                            if (sensor.Value != null)
                            {
                                // A package-level temperature name takes priority, and if several
                                // match, the last in sensor order wins. "Core #n" sensors are only
                                // summed for the fallback average.
                                if (sensor.Name.Contains("Core Average") ||
                                    sensor.Name.Contains("CPU Cores") ||
                                    sensor.Name.Contains("Core (Tdie") ||
                                    sensor.Name.Contains("Core (Tctl"))
                                {
                                    cpuTemp = sensor.Value.Value;
                                }
                                else if (sensor.Name.StartsWith("Core #"))
                                {
                                    coreTempCount++;
                                    totalCoreTemp += sensor.Value.Value;
                                }
                            }
                        }

                        if (sensor.SensorType == SensorType.Load)
                        {
                            if (sensor.Value != null)
                            {
                                if (sensor.Name == "CPU Total")
                                {
                                    cpuLoad = sensor.Value.Value;
                                }
                                else if (sensor.Name.StartsWith("CPU Core #"))
                                {
                                    // Keyed by the sensor identifier string, so per-core entries
                                    // from distinct sensors never overwrite each other.
                                    threadLoads[sensor.Identifier.ToString()] = sensor.Value.Value;
                                }
                            }
                        }
                    }

                    // Averages per-core temperatures only when no package sensor was found. For
                    // example, Core #1 = 50 and Core #2 = 60 gives 55. With no core sensors at
                    // all, the value stays -1.
                    if (cpuTemp == -1 && coreTempCount > 0)
                    {
                        cpuTemp = totalCoreTemp / coreTempCount;
                    }

                    // ThreadCount is Environment.ProcessorCount, the logical processor count of
                    // this process, not a value read from the hardware item. Every CPU record
                    // therefore gets the same number.
                    snapshot.Cpus.Add(new CpuSnapshot(
                        HardwareId: hwId,
                        Name: hardware.Name,
                        ThreadCount: Environment.ProcessorCount,
                        ObservedAt: now,
                        LoadPercentage: cpuLoad,
                        TemperatureInC: cpuTemp,
                        ThreadLoadPercentages: threadLoads
                    ));
                }
                else if (hardware.HardwareType == HardwareType.Memory)
                {
                    hardware.Update();
                    var now = DateTime.UtcNow;

                    // All four start at -1, so a missing sensor shows up as -1 in the record.
                    double memLoad = -1;
                    double used = -1;
                    double available = -1;
                    double total = -1;

                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Load &&
                            sensor.Name == "Memory")
                        {
                            if (sensor.Value != null)
                            {
                                memLoad = sensor.Value.Value;
                            }
                        }

                        // The Data/SmallData check is not chained with the Load check, so both
                        // blocks run for every sensor.
                        if ((sensor.SensorType == SensorType.SmallData ||
                             sensor.SensorType == SensorType.Data))
                        {
                            if (sensor.Name.StartsWith("Memory Used"))
                            {
                                if (sensor.Value != null)
                                {
                                    // The sensor value is treated as gibibytes and scaled to
                                    // bytes, so 8 becomes 8,589,934,592. If several names start
                                    // with "Memory Used", the last one wins.
                                    used = sensor.Value.Value * 1024L * 1024L * 1024L;
                                }
                            }
                            else if (sensor.Name.StartsWith("Memory Available"))
                            {
                                if (sensor.Value != null)
                                {
                                    available = sensor.Value.Value * 1024L * 1024L * 1024L;
                                }
                            }
                        }
                    }

                    // If either part was not found, total stays at the -1 missing marker.
                    if (used >= 0 && available >= 0)
                    {
                        // Total is derived rather than read: 6 GiB used plus 10 GiB available
                        // gives 16 GiB.
                        total = used + available;
                    }

                    // The record's FreeB field receives the "Memory Available" value.
                    snapshot.Rams.Add(new RamSnapshot(
                        HardwareId: hwId,
                        Name: hardware.Name,
                        MemoryTotalB: total,
                        ObservedAt: now,
                        LoadPercentage: memLoad,
                        UsedB: used,
                        FreeB: available
                    ));
                }
                else if (hardware.HardwareType == HardwareType.GpuNvidia ||
                         hardware.HardwareType == HardwareType.GpuAmd ||
                         hardware.HardwareType == HardwareType.GpuIntel)
                {
                    hardware.Update();
                    var now = DateTime.UtcNow;

                    // The default arm cannot be reached, because the enclosing condition admits
                    // only the three GPU types.
                    var brand = hardware.HardwareType switch
                    {
                        HardwareType.GpuNvidia => "NVIDIA",
                        HardwareType.GpuAmd => "AMD",
                        HardwareType.GpuIntel => "Intel",
                        _ => hardware.HardwareType.ToString()
                    };

                    // All seven start at -1. Only the load value is rounded later, and the others
                    // pass through as read.
                    double temp = -1;
                    double used = -1;
                    double free = -1;
                    double rxSpeed = -1;
                    double txSpeed = -1;
                    double coreLoad = -1;
                    double memoryTotal = -1;

                    foreach (var sensor in hardware.Sensors)
                    {
                        // Contains matches any name with "GPU Core" in it. When several sensors
                        // match, the last one in sensor order wins, for both temperature and load.
                        if (sensor.SensorType == SensorType.Temperature &&
                            sensor.Name.Contains("GPU Core"))
                        {
                            if (sensor.Value != null)
                            {
                                temp = sensor.Value.Value;
                            }
                        }

                        if (sensor.SensorType == SensorType.Load &&
                            sensor.Name.Contains("GPU Core"))
                        {
                            if (sensor.Value != null)
                            {
                                coreLoad = sensor.Value.Value;
                            }
                        }

                        if ((sensor.SensorType == SensorType.SmallData ||
                             sensor.SensorType == SensorType.Data))
                        {
                            if (sensor.Name.Contains("Memory Used"))
                            {
                                if (sensor.Value != null)
                                {
                                    // GPU memory sensor values are treated as mebibytes and scaled
                                    // to bytes, so 4096 becomes 4,294,967,296. Total is read from
                                    // a sensor here, not derived as in the RAM branch.
                                    used = sensor.Value.Value * 1024L * 1024L;
                                }
                            }
                            else if (sensor.Name.Contains("Memory Free"))
                            {
                                if (sensor.Value != null)
                                {
                                    free = sensor.Value.Value * 1024L * 1024L;
                                }
                            }
                            else if (sensor.Name.Contains("Memory Total"))
                            {
                                if (sensor.Value != null)
                                {
                                    memoryTotal = sensor.Value.Value * 1024L * 1024L;
                                }
                            }
                        }

                        // "Rx" is tested before "Tx", so a name containing both counts as Rx. The
                        // throughput values are stored without scaling.
                        if (sensor.SensorType == SensorType.Throughput)
                        {
                            if (sensor.Name.Contains("Rx"))
                            {
                                if (sensor.Value != null)
                                {
                                    rxSpeed = sensor.Value.Value;
                                }
                            }
                            else if (sensor.Name.Contains("Tx"))
                            {
                                if (sensor.Value != null)
                                {
                                    txSpeed = sensor.Value.Value;
                                }
                            }
                        }
                    }

                    // RoundPercentage keeps -1 when no load sensor was found and otherwise yields
                    // a whole number from 0 to 100.
                    snapshot.Gpus.Add(new GpuSnapshot(
                        HardwareId: hwId,
                        Name: hardware.Name,
                        Brand: brand,
                        MemoryTotalB: memoryTotal,
                        ObservedAt: now,
                        TemperatureInC: temp,
                        LoadPercentage: RoundPercentage(coreLoad),
                        UsedB: used,
                        FreeB: free,
                        DataRxB: rxSpeed,
                        DataTxB: txSpeed
                    ));
                }
                else if (hardware.HardwareType == HardwareType.Network)
                {
                    hardware.Update();
                    var now = DateTime.UtcNow;

                    // Both stay -1 when the adapter exposes no matching throughput sensor.
                    double uploadSpeed = -1;
                    double downloadSpeed = -1;

                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Throughput)
                        {
                            if (sensor.Value != null)
                            {
                                // Values are passed through unscaled into the Bps fields, and the
                                // last matching sensor wins.
                                if (sensor.Name.Contains("Upload Speed"))
                                {
                                    uploadSpeed = sensor.Value.Value;
                                }
                                else if (sensor.Name.Contains("Download Speed"))
                                {
                                    downloadSpeed = sensor.Value.Value;
                                }
                            }
                        }
                    }

                    snapshot.Networks.Add(new NetworkSnapshot(
                        HardwareId: hwId,
                        Name: hardware.Name,
                        ObservedAt: now,
                        UploadBps: uploadSpeed,
                        DownloadBps: downloadSpeed
                    ));
                }
                else if (hardware.HardwareType == HardwareType.Storage)
                {
                    hardware.Update();
                    var now = DateTime.UtcNow;

                    // Rates default to 0, not -1, so a disk without throughput sensors reports
                    // zero activity, while temperature still uses the -1 marker.
                    double readRate = 0;
                    double writeRate = 0;
                    double temp = -1;

                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Throughput)
                        {
                            if (sensor.Value != null)
                            {
                                if (sensor.Name.Contains("Read Rate"))
                                {
                                    readRate = sensor.Value.Value;
                                }
                                else if (sensor.Name.Contains("Write Rate"))
                                {
                                    writeRate = sensor.Value.Value;
                                }
                            }
                        }

                        // Only the temperature sensor with Index 0 is used, and any other
                        // temperature sensors on the drive are ignored.
                        if (sensor.SensorType == SensorType.Temperature &&
                            sensor.Index == 0)
                        {
                            if (sensor.Value != null)
                            {
                                temp = sensor.Value.Value;
                            }
                        }
                    }

                    // An empty serial means this id was never paired in BuildSerialMapping.
                    snapshot.Disks.Add(new DiskSnapshot(
                        HardwareId: hwId,
                        Name: hardware.Name,
                        SerialNumber: _serialByHardwareId.GetValueOrDefault(hwId, ""),
                        ObservedAt: now,
                        ReadBps: readRate,
                        WriteBps: writeRate,
                        TemperatureInC: temp
                    ));
                }
            }
        }

        // Returned even when empty, for example when no hardware of the handled types exists.
        return snapshot;
    }

    private static double RoundPercentage(double value)
    {
        // Negative input is the "missing" marker and passes through unchanged. Otherwise
        // Math.Round uses banker's rounding and the result is clamped: 42.5 becomes 42, and 100.4
        // becomes 100.
        if (value < 0) return value;
        return Math.Clamp(Math.Round(value), 0, 100);
    }

    public void Dispose()
    {
        // Closes the Computer; CollectSnapshot should not be called after this.
        _computer.Close();
    }
}
