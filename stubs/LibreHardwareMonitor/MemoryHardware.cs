// Stand-in for the LibreHardwareMonitor sensor library (not available here): the memory node,
// read from /proc/meminfo.
namespace LibreHardwareMonitor.Hardware;

internal class MemoryHardware : Hardware
{
    private const double BytesPerGb = 1024.0 * 1024 * 1024;
    private readonly Sensor _load, _used, _available;

    public MemoryHardware() : base(HardwareType.Memory, "Total Memory", new Identifier("ram"))
    {
        _load = AddSensor("Memory", 0, SensorType.Load);
        _used = AddSensor("Memory Used", 0, SensorType.Data);
        _available = AddSensor("Memory Available", 1, SensorType.Data);
    }

    public override void Update()
    {
        // Lines look like "MemTotal:       24643228 kB".
        var kb = File.ReadLines("/proc/meminfo")
            .Select(l => l.Split(':', 2))
            .Where(p => p.Length == 2)
            .ToDictionary(p => p[0], p => ulong.Parse(p[1].Replace("kB", "").Trim()));
        double total = kb["MemTotal"] * 1024.0, available = kb["MemAvailable"] * 1024.0;
        _used.Value = (float)((total - available) / BytesPerGb);
        _available.Value = (float)(available / BytesPerGb);
        _load.Value = (float)(100.0 * (total - available) / total);
    }
}
