// Stand-in for the LibreHardwareMonitor sensor library (not available here): only the members the
// hardware monitor's HardwareCollector and UpdateVisitor use, reading this machine's Linux /proc and /sys,
// and GPUs (which this machine lacks) from the JSON file that CYNORO_SENSORS_GPUS names.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType { Cpu, Memory, GpuNvidia, GpuAmd, GpuIntel, Storage, Network }

public enum SensorType { Load, Temperature, Data, SmallData, Throughput }

public interface IVisitor
{
    void VisitComputer(IComputer computer);
    void VisitHardware(IHardware hardware);
    void VisitSensor(ISensor sensor);
    void VisitParameter(IParameter parameter);
}

public interface IComputer
{
    void Traverse(IVisitor visitor);
}

public interface IParameter;

public interface IHardware
{
    HardwareType HardwareType { get; }
    Identifier Identifier { get; }
    string Name { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
    void Accept(IVisitor visitor);
}

public interface ISensor
{
    SensorType SensorType { get; }
    Identifier Identifier { get; }
    string Name { get; }
    int Index { get; }
    float? Value { get; }
}

/// <summary>Path-style identifier such as /cpu/0 or /hdd/0/throughput/1.</summary>
public class Identifier(params string[] parts)
{
    private readonly string _path = "/" + string.Join('/', parts);

    public Identifier(Identifier parent, params string[] parts) : this([.. parent._path.TrimStart('/').Split('/'), .. parts]) { }

    public override string ToString() => _path;
}

/// <summary>The machine as a set of hardware nodes, filled by Open for the enabled kinds.</summary>
public class Computer : IComputer
{
    private readonly List<IHardware> _hardware = new();

    public bool IsCpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    // No GPU can be read here: an enabled GPU kind adds the GPUs of the CYNORO_SENSORS_GPUS file, if any.
    public bool IsGpuEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }
    // Kinds this stand-in does not read: enabling them adds no hardware.
    public bool IsMotherboardEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }
    public bool IsPsuEnabled { get; set; }

    public IList<IHardware> Hardware => _hardware;

    public void Open()
    {
        _hardware.Clear();
        if (IsCpuEnabled) _hardware.Add(new CpuHardware());
        if (IsMemoryEnabled) _hardware.Add(new MemoryHardware());
        if (IsGpuEnabled) _hardware.AddRange(GpuHardware.FindAll());
        if (IsStorageEnabled) _hardware.AddRange(StorageHardware.FindAll());
        if (IsNetworkEnabled) _hardware.AddRange(NetworkHardware.FindAll());
    }

    public void Close() => _hardware.Clear();

    public void Accept(IVisitor visitor) => visitor.VisitComputer(this);

    public void Traverse(IVisitor visitor)
    {
        foreach (var hardware in _hardware.ToArray())
            hardware.Accept(visitor);
    }
}

internal class Sensor(IHardware hardware, string name, int index, SensorType type) : ISensor
{
    public SensorType SensorType => type;
    public Identifier Identifier { get; } = new(hardware.Identifier, type.ToString().ToLowerInvariant(), index.ToString());
    public string Name => name;
    public int Index => index;
    public float? Value { get; set; }
}

/// <summary>Common part of every hardware node: its sensors and the time of the last Update.</summary>
internal abstract class Hardware(HardwareType type, string name, Identifier identifier) : IHardware
{
    private readonly List<ISensor> _sensors = new();
    private long _lastUpdate;

    public HardwareType HardwareType => type;
    public Identifier Identifier => identifier;
    public string Name => name;
    public ISensor[] Sensors => _sensors.ToArray();
    public IHardware[] SubHardware => [];

    public abstract void Update();

    public void Accept(IVisitor visitor) => visitor.VisitHardware(this);

    protected Sensor AddSensor(string sensorName, int index, SensorType sensorType)
    {
        var sensor = new Sensor(this, sensorName, index, sensorType);
        _sensors.Add(sensor);
        return sensor;
    }

    /// <summary>Seconds since the previous call, or null on the first call.</summary>
    protected double? SecondsSinceLastUpdate()
    {
        var now = System.Diagnostics.Stopwatch.GetTimestamp();
        double? seconds = _lastUpdate == 0 ? null : System.Diagnostics.Stopwatch.GetElapsedTime(_lastUpdate, now).TotalSeconds;
        _lastUpdate = now;
        return seconds > 0 ? seconds : null;
    }

    /// <summary>Bytes per second of a counter that grew from previous to current.</summary>
    protected static float? Rate(ulong? previous, ulong current, double? seconds) =>
        previous is { } p && seconds is { } s && current >= p ? (float)((current - p) / s) : null;

    /// <summary>A sysfs temperature file (millidegrees) in degrees Celsius, or null when unreadable.</summary>
    protected static float? ReadMilliCelsius(string path)
    {
        try { return long.TryParse(File.ReadAllText(path).Trim(), out var milli) ? milli / 1000f : null; }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    protected static string? ReadText(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : null;
}
