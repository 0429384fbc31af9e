/*
 * Turns one collected snapshot into InfluxDB points and sends them in a single write to the
 * configured bucket and organization. The constructor rejects blank connection settings, copies
 * them into public properties and creates one client that every later write reuses.
 * WriteMetricsAsync builds one point per CPU, per CPU thread, and per RAM module, GPU, disk and
 * network device. Each point is tagged with the machine name and the run id, so series from
 * different hosts and runs stay apart. Readings become fields, and each point carries its device's
 * own observation time at nanosecond precision.
 */
using InfluxDB.Client;
using InfluxDB.Client.Writes;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services.MetricsTargets;

public class InfluxDbTarget : IMetricsTarget
{
    /// <summary>
    /// Set once from the constructor argument; nothing in this class reads it.
    /// </summary>
    public bool Always { get; init; }
    public string Url { get; set; }
    public string Token { get; set; }
    public string Bucket { get; set; }
    public string Organization { get; set; }
    protected readonly InfluxDbSettings _settings;
    /// <summary>
    /// Created once from the settings, not from the public properties, so later changes to Url or
    /// Token never reach it, while Bucket and Organization are read again on every write.
    /// </summary>
    protected readonly InfluxDBClient _connection;

    public string Type => "InfluxDB";

    public InfluxDbTarget(InfluxDbSettings settings, bool always)
    {
        Always = always;
        _settings = settings;
        // Checks run in the order URL, token, bucket, organization, so only the first blank or
        // whitespace-only setting is reported and no client is created.
        if (string.IsNullOrWhiteSpace(_settings.Url))
            throw new ArgumentException("InfluxDB URL is required");
        if (string.IsNullOrWhiteSpace(_settings.Token))
            throw new ArgumentException("InfluxDB Token is required");
        if (string.IsNullOrWhiteSpace(_settings.Bucket))
            throw new ArgumentException("InfluxDB Bucket is required");
        if (string.IsNullOrWhiteSpace(_settings.Organization))
            throw new ArgumentException("InfluxDB Organization is required");
        Url = _settings.Url;
        Token = _settings.Token;
        Bucket = _settings.Bucket;
        Organization = _settings.Organization;
        _connection = new InfluxDBClient(settings.Url, settings.Token);
    }

    public async Task WriteMetricsAsync(CollectedSnapshot snapshot, string monitoringRunId)
    {
        var writeApiAsync = _connection.GetWriteApiAsync();
        // All points are gathered first and sent in one call at the end, so an empty snapshot
        // reaches that call with an empty list.
        var points = new List<PointData>();

        foreach (var cpu in snapshot.Cpus)
        {
            points.Add(PointData.Measurement("cpu_metrics")
                .Tag("host", Environment.MachineName)
                .Tag("monitoring_id", monitoringRunId)
                .Tag("cpu_id", cpu.HardwareId)
                .Tag("cpu_name", cpu.Name)
                .Tag("thread_count", cpu.ThreadCount.ToString())
                .Field("temperature_celsius", cpu.TemperatureInC)
                .Field("load_percentage", cpu.LoadPercentage)
                .Timestamp(cpu.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));

            // Adds one point per thread entry, using the entry key as thread_id and the parent
            // CPU's timestamp; a CPU reporting 8 threads gives 9 points in total.
            foreach (var thread in cpu.ThreadLoadPercentages)
                points.Add(PointData.Measurement("cpu_thread_metrics")
                    .Tag("host", Environment.MachineName)
                    .Tag("monitoring_id", monitoringRunId)
                    .Tag("cpu_id", cpu.HardwareId)
                    .Tag("cpu_name", cpu.Name)
                    .Tag("thread_id", thread.Key)
                    .Field("load_percent", thread.Value)
                    .Timestamp(cpu.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));
        }

        // RAM totals, used and free bytes are sent as fields on every point, so each reading
        // carries the full memory picture.
        foreach (var ram in snapshot.Rams)
            points.Add(PointData.Measurement("ram_metrics")
                .Tag("host", Environment.MachineName)
                .Tag("monitoring_id", monitoringRunId)
                .Tag("ram_id", ram.HardwareId)
                .Tag("ram_name", ram.Name)
                .Field("load_percentage", ram.LoadPercentage)
                .Field("total_bytes", ram.MemoryTotalB)
                .Field("used_bytes", ram.UsedB)
                .Field("free_bytes", ram.FreeB)
                .Timestamp(ram.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));
        
        // Brand is a tag next to name and id, so GPUs can be grouped by vendor without parsing
        // names.
        foreach (var gpu in snapshot.Gpus)
            points.Add(PointData.Measurement("gpu_metrics")
                .Tag("host", Environment.MachineName)
                .Tag("monitoring_id", monitoringRunId)
                .Tag("gpu_id", gpu.HardwareId)
                .Tag("gpu_name", gpu.Name)
                .Tag("gpu_brand", gpu.Brand)
                .Field("temperature_celsius", gpu.TemperatureInC)
                .Field("load_percentage", gpu.LoadPercentage)
                .Field("memory_total_bytes", gpu.MemoryTotalB)
                .Field("used_bytes", gpu.UsedB)
                .Field("free_bytes", gpu.FreeB)
                .Field("data_rx_bytes", gpu.DataRxB)
                .Field("data_tx_bytes", gpu.DataTxB)
                .Timestamp(gpu.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));
        
        // Disk throughput is per second as read from the snapshot; no rate is computed here.
        foreach (var disk in snapshot.Disks)
            points.Add(PointData.Measurement("disk_metrics")
                .Tag("host", Environment.MachineName)
                .Tag("monitoring_id", monitoringRunId)
                .Tag("disk_id", disk.HardwareId)
                .Tag("disk_name", disk.Name)
                .Field("temperature_celsius", disk.TemperatureInC)
                .Field("read_bytes_per_s", disk.ReadBps)
                .Field("write_bytes_per_s", disk.WriteBps)
                .Timestamp(disk.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));

        foreach (var network in snapshot.Networks)
            points.Add(PointData.Measurement("network_metrics")
                .Tag("host", Environment.MachineName)
                .Tag("monitoring_id", monitoringRunId)
                .Tag("network_id", network.HardwareId)
                .Tag("network_name", network.Name)
                .Field("upload_bytes_per_s", network.UploadBps)
                .Field("download_bytes_per_s", network.DownloadBps)
                .Timestamp(network.ObservedAt, InfluxDB.Client.Api.Domain.WritePrecision.Ns));

        // Sends the whole batch in one request, using the current Bucket and Organization property
        // values.
        await writeApiAsync.WritePointsAsync(points, Bucket, Organization);
    }
}
