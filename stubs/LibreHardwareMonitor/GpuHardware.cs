// Stand-in for the LibreHardwareMonitor sensor library (not available here): the GPU nodes. This
// machine has no GPU, so they come from the JSON file that the environment variable
// CYNORO_SENSORS_GPUS names, one node per entry (kind NVIDIA, AMD or Intel, a name and the sensor
// values); Update re-reads the file, so a changed value shows at the next collection.
using System.Text.Json;

namespace LibreHardwareMonitor.Hardware;

internal class GpuHardware : Hardware
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
    private readonly string _file;
    private readonly int _index;
    private readonly Sensor _temperature, _load, _used, _free, _total, _rx, _tx;

    private GpuHardware(string file, int index, GpuEntry entry) : base(entry.Kind.ToUpperInvariant() switch
        {
            "NVIDIA" => HardwareType.GpuNvidia,
            "AMD" => HardwareType.GpuAmd,
            "INTEL" => HardwareType.GpuIntel,
            _ => throw new InvalidDataException($"GPU kind '{entry.Kind}' in {file} is not NVIDIA, AMD or Intel."),
        }, entry.Name, new Identifier("gpu-" + entry.Kind.ToLowerInvariant(), index.ToString()))
    {
        (_file, _index) = (file, index);
        _temperature = AddSensor("GPU Core", 0, SensorType.Temperature);
        _load = AddSensor("GPU Core", 0, SensorType.Load);
        _used = AddSensor("GPU Memory Used", 0, SensorType.SmallData);
        _free = AddSensor("GPU Memory Free", 1, SensorType.SmallData);
        _total = AddSensor("GPU Memory Total", 2, SensorType.SmallData);
        _rx = AddSensor("GPU PCIe Rx", 0, SensorType.Throughput);
        _tx = AddSensor("GPU PCIe Tx", 1, SensorType.Throughput);
    }

    /// <summary>One node per entry of the file CYNORO_SENSORS_GPUS names; none without the variable.</summary>
    public static IEnumerable<IHardware> FindAll() =>
        Environment.GetEnvironmentVariable("CYNORO_SENSORS_GPUS") is { Length: > 0 } file
            ? Read(file).Select((entry, index) => new GpuHardware(file, index, entry)).ToList()
            : [];

    public override void Update()
    {
        var entry = Read(_file).ElementAtOrDefault(_index);
        _temperature.Value = entry?.CoreTemperature;
        _load.Value = entry?.CoreLoad;
        _used.Value = entry?.MemoryUsedMb;
        _free.Value = entry?.MemoryFreeMb;
        _total.Value = entry?.MemoryTotalMb;
        _rx.Value = entry?.PcieRxBytesPerSecond;
        _tx.Value = entry?.PcieTxBytesPerSecond;
    }

    private static GpuEntry[] Read(string file) => JsonSerializer.Deserialize<GpuEntry[]>(File.ReadAllText(file), Options) ?? [];

    /// <summary>An entry of the file: memory in MB, PCIe throughput in bytes per second.</summary>
    private sealed record GpuEntry(string Kind, string Name, float? CoreTemperature, float? CoreLoad,
        float? MemoryUsedMb, float? MemoryFreeMb, float? MemoryTotalMb, float? PcieRxBytesPerSecond, float? PcieTxBytesPerSecond);
}
