// Stand-in for the LibreHardwareMonitor sensor library (not available here): one node per disk in
// /sys/block, with byte rates between two updates from its stat file and a temperature where present.
namespace LibreHardwareMonitor.Hardware;

internal class StorageHardware : Hardware
{
    // /sys/block/<disk>/stat counts 512-byte sectors whatever the disk's own sector size.
    private const ulong SectorBytes = 512;
    private readonly string _statPath;
    private readonly string? _temperaturePath;
    private readonly Sensor _read, _write;
    private readonly Sensor? _temperature;
    private ulong? _lastRead, _lastWritten;

    private StorageHardware(string blockDir, int index) : base(HardwareType.Storage,
        ReadText(Path.Combine(blockDir, "device", "model")) ?? Path.GetFileName(blockDir), new Identifier("hdd", index.ToString()))
    {
        _statPath = Path.Combine(blockDir, "stat");
        _read = AddSensor("Read Rate", 0, SensorType.Throughput);
        _write = AddSensor("Write Rate", 1, SensorType.Throughput);
        _temperaturePath = FindTemperature(Path.Combine(blockDir, "device"));
        if (_temperaturePath != null) _temperature = AddSensor("Temperature", 0, SensorType.Temperature);
    }

    /// <summary>Block devices backed by a device (so not loop, zram or device-mapper nodes).</summary>
    public static IEnumerable<IHardware> FindAll() => Directory.GetDirectories("/sys/block").Order()
        .Where(d => Directory.Exists(Path.Combine(d, "device")))
        .Select((d, i) => new StorageHardware(d, i))
        .ToList();

    public override void Update()
    {
        var seconds = SecondsSinceLastUpdate();
        // Fields: reads, reads merged, sectors read, ms reading, writes, writes merged, sectors written, ...
        var fields = File.ReadAllText(_statPath).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        ulong read = ulong.Parse(fields[2]) * SectorBytes, written = ulong.Parse(fields[6]) * SectorBytes;
        _read.Value = Rate(_lastRead, read, seconds);
        _write.Value = Rate(_lastWritten, written, seconds);
        (_lastRead, _lastWritten) = (read, written);
        if (_temperature != null) _temperature.Value = ReadMilliCelsius(_temperaturePath!);
    }

    /// <summary>temp1_input of a hwmon node under the disk's device (drivetemp) or its parent (NVMe).</summary>
    private static string? FindTemperature(string device) =>
        new[] { device, Path.Combine(device, "device") }
            .SelectMany(d => new[] { d, Path.Combine(d, "hwmon") })
            .Where(Directory.Exists)
            .SelectMany(d => Directory.GetDirectories(d, "hwmon*").Order())
            .Select(h => Path.Combine(h, "temp1_input"))
            .FirstOrDefault(File.Exists);
}
