// Stand-in for the LibreHardwareMonitor sensor library (not available here): the CPU node, with
// loads from /proc/stat and temperatures from /sys/class/hwmon or /sys/class/thermal where present.
namespace LibreHardwareMonitor.Hardware;

/// <summary>
/// This stub's CPU node carries only load and temperature sensors, while LibreHardwareMonitor's CPU
/// node also has clock and power sensors.
/// </summary>
internal class CpuHardware : Hardware
{
    private readonly Sensor _totalLoad;
    private readonly Dictionary<string, Sensor> _coreLoads = new();
    private readonly List<(Sensor Sensor, string Path)> _temperatures = new();
    private readonly Dictionary<string, (ulong Idle, ulong Total)> _previous = new();

    public CpuHardware() : base(HardwareType.Cpu, CpuInfo("model name") ?? $"{System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture} CPU",
        new Identifier("cpu", "0"))
    {
        _totalLoad = AddSensor("CPU Total", 0, SensorType.Load);
        foreach (var line in File.ReadLines("/proc/stat").Where(l => l.StartsWith("cpu") && char.IsDigit(l[3])))
        {
            var cpu = line.Split(' ')[0];
            _coreLoads[cpu] = AddSensor($"CPU Core #{int.Parse(cpu[3..]) + 1}", _coreLoads.Count + 1, SensorType.Load);
        }
        foreach (var (name, path) in FindTemperatures())
            _temperatures.Add((AddSensor(name, _temperatures.Count, SensorType.Temperature), path));
    }

    public override void Update()
    {
        foreach (var line in File.ReadLines("/proc/stat").Where(l => l.StartsWith("cpu")))
        {
            // cpu user nice system idle iowait irq softirq steal ...: idle time is idle + iowait.
            var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var ticks = fields.Skip(1).Take(8).Select(ulong.Parse).ToArray();
            ulong idle = ticks[3] + ticks[4], total = ticks.Aggregate(0UL, (a, b) => a + b);
            var sensor = fields[0] == "cpu" ? _totalLoad : _coreLoads.GetValueOrDefault(fields[0]);
            if (sensor == null) continue;
            if (_previous.TryGetValue(fields[0], out var prev) && total > prev.Total)
                sensor.Value = (float)(100.0 * (1.0 - (double)(idle - prev.Idle) / (total - prev.Total)));
            _previous[fields[0]] = (idle, total);
        }
        foreach (var (sensor, path) in _temperatures)
            sensor.Value = ReadMilliCelsius(path);
    }

    private static string? CpuInfo(string key) => File.ReadLines("/proc/cpuinfo")
        .Select(l => l.Split(':', 2))
        .FirstOrDefault(p => p.Length == 2 && p[0].Trim() == key)?[1].Trim();

    /// <summary>
    /// CPU temperature inputs: the coretemp/k10temp hwmon labels ("Core 0" becomes "Core #1",
    /// "Tctl"/"Tdie" become "Core (Tctl)"/"Core (Tdie)"), else each CPU thermal zone as a core.
    /// </summary>
    private static IEnumerable<(string Name, string Path)> FindTemperatures()
    {
        var found = new List<(string, string)>();
        foreach (var dir in (Directory.Exists("/sys/class/hwmon") ? Directory.GetDirectories("/sys/class/hwmon") : []).Order())
        {
            if (ReadText(Path.Combine(dir, "name")) is not ("coretemp" or "k10temp" or "zenpower")) continue;
            foreach (var input in Directory.GetFiles(dir, "temp*_input").Order())
            {
                var label = ReadText(input.Replace("_input", "_label")) ?? Path.GetFileName(input);
                found.Add((label switch
                {
                    _ when label.StartsWith("Core ") && int.TryParse(label[5..], out var n) => $"Core #{n + 1}",
                    "Tctl" or "Tdie" => $"Core ({label})",
                    _ => label
                }, input));
            }
        }
        if (found.Count == 0 && Directory.Exists("/sys/class/thermal"))
            foreach (var zone in Directory.GetDirectories("/sys/class/thermal", "thermal_zone*").Order())
                if (ReadText(Path.Combine(zone, "type")) is { } type && (type.Contains("cpu") || type == "x86_pkg_temp"))
                    found.Add(($"Core #{found.Count + 1}", Path.Combine(zone, "temp")));
        return found;
    }
}
