// Stand-in for the LibreHardwareMonitor sensor library (not available here): one node per network
// adapter, with byte rates between two updates from /proc/net/dev.
namespace LibreHardwareMonitor.Hardware;

internal class NetworkHardware : Hardware
{
    private readonly string _interface;
    private readonly Sensor _upload, _download;
    private ulong? _lastReceived, _lastSent;

    private NetworkHardware(string name) : base(HardwareType.Network, name, new Identifier("nic", name))
    {
        _interface = name;
        _upload = AddSensor("Upload Speed", 0, SensorType.Throughput);
        _download = AddSensor("Download Speed", 1, SensorType.Throughput);
    }

    /// <summary>Adapters in /sys/class/net that are neither loopback (type 772) nor down.</summary>
    public static IEnumerable<IHardware> FindAll() => Directory.GetDirectories("/sys/class/net").Order()
        .Where(d => ReadText(Path.Combine(d, "type")) != "772" && ReadText(Path.Combine(d, "operstate")) != "down")
        .Select(d => new NetworkHardware(Path.GetFileName(d)))
        .ToList();

    public override void Update()
    {
        var seconds = SecondsSinceLastUpdate();
        // "  eth0: rxbytes rxpackets ... (8 receive fields) txbytes ...".
        var line = File.ReadLines("/proc/net/dev").Select(l => l.Split(':', 2))
            .FirstOrDefault(p => p.Length == 2 && p[0].Trim() == _interface);
        if (line == null) { _upload.Value = _download.Value = null; return; }
        var fields = line[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        ulong received = ulong.Parse(fields[0]), sent = ulong.Parse(fields[8]);
        _download.Value = Rate(_lastReceived, received, seconds);
        _upload.Value = Rate(_lastSent, sent, seconds);
        (_lastReceived, _lastSent) = (received, sent);
    }
}
