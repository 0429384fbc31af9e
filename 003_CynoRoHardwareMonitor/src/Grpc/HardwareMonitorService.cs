/*
 * Serves the hardware-monitor gRPC API. Unary calls read hardware inventory, current metrics and
 * historical metrics from PrimaryDbReadService. Streaming calls forward live AllMetricsResponse
 * updates taken from a broadcaster subscription. Most paths pass hardware ids through
 * settingsService.IsHardwareAllowed: lists drop disallowed entries through the private filter
 * methods, and single-item requests for a disallowed id get an empty response message. The
 * hardware list and the logical-drive calls skip that check and return what their source gives.
 * Each streaming call holds its own broadcaster subscription for the life of the call and releases
 * it however the read loop ends.
 */
using System.Linq;
using Grpc.Core;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Services;
using CynoRo.HardwareMonitor.Services.PrimaryDb;
using static CynoRo.HardwareMonitor.Grpc.Gen.HardwareMonitor;

namespace CynoRo.HardwareMonitor.Grpc;

/// <summary>
/// The primary-constructor parameters are captured for the instance and shared by every call on it.
/// The broadcaster feeds all streaming methods with combined live snapshots. readService answers
/// every unary inventory and metrics query, settingsService decides which hardware ids may be
/// exposed, and logicalDriveService is consulted only by the logical-drive calls.
/// </summary>
public class HardwareMonitorService(Broadcaster<AllMetricsResponse> broadcaster, PrimaryDbReadService readService,
    SettingsService settingsService, LogicalDriveService logicalDriveService) : HardwareMonitorBase
{
    #region Get CPU-Methods

    /// <summary>
    /// Loads every CPU from the read service and keeps only those whose CpuId passes the allow
    /// check, preserving the read order. When no CPU is allowed, the reply is an empty CpuList
    /// rather than an error.
    /// </summary>
    public override async Task<CpuList> GetCpuList(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var cpuList = new CpuList();
        // The read finishes before any filtering. IsHardwareAllowed runs once per CPU as AddRange
        // enumerates the Where. Example: the read returns ids A, B, C and B is not allowed, so the
        // list holds A then C.
        cpuList.Cpus.AddRange((await readService.GetCpuListAsync()).Where(cpu => settingsService.IsHardwareAllowed(cpu.CpuId)));
        return cpuList;
    }

    /// <summary>
    /// Returns a CpuResponse with Cpu unset in two cases: when the id is not allowed, and when the
    /// read service finds nothing. A client cannot tell these two cases apart from the reply.
    /// </summary>
    public override async Task<CpuResponse> GetCpuById(HardwareRequest request, ServerCallContext context)
    {
        // The allow check comes before the read, so a disallowed id never reaches the read
        // service.
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return new CpuResponse();
        var cpu = await readService.GetCpuByIdAsync(request.HardwareId);
        return cpu == null ? new CpuResponse() : new CpuResponse { Cpu = cpu };
    }

    #endregion

    #region Get RAM-Methods

    /// <summary>
    /// Same flow as GetCpuList, with each RAM module kept or dropped by its RamId.
    /// </summary>
    public override async Task<RamList> GetRamList(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var ramList = new RamList();
        ramList.Rams.AddRange((await readService.GetRamListAsync()).Where(ram => settingsService.IsHardwareAllowed(ram.RamId)));
        return ramList;
    }

    /// <summary>
    /// A disallowed RamId and an unknown RamId both produce a RamResponse with Ram unset.
    /// </summary>
    public override async Task<RamResponse> GetRamById(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return new RamResponse();
        var ram = await readService.GetRamByIdAsync(request.HardwareId);
        return ram == null ? new RamResponse() : new RamResponse { Ram = ram };
    }

    #endregion

    #region Get GPU-Methods

    /// <summary>
    /// Same flow as GetCpuList, with each GPU kept or dropped by its GpuId.
    /// </summary>
    public override async Task<GpuList> GetGpuList(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var gpuList = new GpuList();
        gpuList.Gpus.AddRange((await readService.GetGpuListAsync()).Where(gpu => settingsService.IsHardwareAllowed(gpu.GpuId)));
        return gpuList;
    }

    /// <summary>
    /// A disallowed GpuId and an unknown GpuId both produce a GpuResponse with Gpu unset.
    /// </summary>
    public override async Task<GpuResponse> GetGpuById(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return new GpuResponse();
        var gpu = await readService.GetGpuByIdAsync(request.HardwareId);
        return gpu == null ? new GpuResponse() : new GpuResponse { Gpu = gpu };
    }

    #endregion

    #region Get Disk-Methods
    
    /// <summary>
    /// Same flow as GetCpuList, with each disk kept or dropped by its DiskId.
    /// </summary>
    public override async Task<DiskList> GetDiskList(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var diskList = new DiskList();
        diskList.Disks.AddRange((await readService.GetDiskListAsync()).Where(disk => settingsService.IsHardwareAllowed(disk.DiskId)));
        return diskList;
    }

    /// <summary>
    /// A disallowed DiskId and an unknown DiskId both produce a DiskResponse with Disk unset.
    /// </summary>
    public override async Task<DiskResponse> GetDiskById(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return new DiskResponse();
        var disk = await readService.GetDiskByIdAsync(request.HardwareId);
        return disk == null ? new DiskResponse() : new DiskResponse { Disk = disk };
    }

    #endregion

    #region Get Network-Methods

    /// <summary>
    /// Same flow as GetCpuList, with each network entry kept or dropped by its NetworkId.
    /// </summary>
    public override async Task<NetworkList> GetNetworkList(Google.Protobuf.WellKnownTypes.Empty request,
        ServerCallContext context)
    {
        var networkList = new NetworkList();
        networkList.Networks.AddRange((await readService.GetNetworkListAsync())
            .Where(network => settingsService.IsHardwareAllowed(network.NetworkId)));
        return networkList;
    }

    /// <summary>
    /// A disallowed NetworkId and an unknown NetworkId both produce a NetworkResponse with Network
    /// unset.
    /// </summary>
    public override async Task<NetworkResponse> GetNetworkById(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return new NetworkResponse();
        var network = await readService.GetNetworkByIdAsync(request.HardwareId);
        return network == null ? new NetworkResponse() : new NetworkResponse { Network = network };
    }

    #endregion

    /// <summary>
    /// No allow check is applied here, so the read service's result is returned unchanged.
    /// </summary>
    public override async Task<HardwareList> GetHardwareList(Google.Protobuf.WellKnownTypes.Empty request,
        ServerCallContext context)
    {
        // HardwareList has no way to know about the hardware-id's that are allowed
        return await readService.GetHardwareListAsync();
    }

    #region Logical Drives

    /// <summary>
    /// Answers synchronously from logicalDriveService and wraps the result in an already completed
    /// task. No allow check is applied to drives.
    /// </summary>
    public override Task<LogicalDriveList> GetLogicalDriveList(Google.Protobuf.WellKnownTypes.Empty request,
        ServerCallContext context)
    {
        return Task.FromResult(logicalDriveService.GetLogicalDrives());
    }

    /// <summary>
    /// The id goes to logicalDriveService without an allow check. A null result becomes an empty
    /// LogicalDriveResponse with Drive unset.
    /// </summary>
    public override Task<LogicalDriveResponse> GetLogicalDriveById(HardwareRequest request, ServerCallContext context)
    {
        var drive = logicalDriveService.GetLogicalDriveById(request.HardwareId);
        return Task.FromResult(drive == null ? new LogicalDriveResponse() : new LogicalDriveResponse { Drive = drive });
    }

    #endregion

    #region GetMetrics-Methods

    /// <summary>
    /// This method is not async. A disallowed id gets a completed task holding an empty response.
    /// An allowed id gets the read service's task returned directly, so its result or fault reaches
    /// gRPC unchanged.
    /// </summary>
    public override Task<CpuMetricsResponse> GetCpuMetricsByCpuId(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new CpuMetricsResponse());
        return readService.GetCpuMetricsByCpuIdAsync(request.HardwareId);
    }

    /// <summary>
    /// Reads current metrics for all CPUs, then removes disallowed entries through
    /// FilterCpuMetricsList before replying.
    /// </summary>
    public override async Task<CpuMetricsListResponse> GetCpuMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList = await readService.GetCpuMetricsAsync();
        return FilterCpuMetricsList(metricsList);
    }

    /// <summary>
    /// Same shape as GetCpuMetricsByCpuId: the check runs synchronously, and the read service's
    /// task is returned without awaiting.
    /// </summary>
    public override Task<RamMetricsResponse> GetRamMetricsByRamId(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new RamMetricsResponse());
        return readService.GetRamMetricsByRamIdAsync(request.HardwareId);
    }

    /// <summary>
    /// Reads current RAM metrics for all modules, then drops disallowed ones by Ram.RamId.
    /// </summary>
    public override async Task<RamMetricsListResponse> GetRamMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList = await readService.GetRamMetricsAsync();
        return FilterRamMetricsList(metricsList);
    }

    /// <summary>
    /// Same shape as GetCpuMetricsByCpuId, keyed by the GPU id.
    /// </summary>
    public override Task<GpuMetricsResponse> GetGpuMetricsByGpuId(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new GpuMetricsResponse());
        return readService.GetGpuMetricsByGpuIdAsync(request.HardwareId);
    }

    /// <summary>
    /// Reads current GPU metrics for all GPUs, then drops disallowed ones by Gpu.GpuId.
    /// </summary>
    public override async Task<GpuMetricsListResponse> GetGpuMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList = await readService.GetGpuMetricsAsync();
        return FilterGpuMetricsList(metricsList);
    }

    /// <summary>
    /// Same shape as GetCpuMetricsByCpuId, keyed by the disk id.
    /// </summary>
    public override Task<DiskMetricsResponse> GetDiskMetricsByDiskId(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new DiskMetricsResponse());
        return readService.GetDiskMetricsByDiskIdAsync(request.HardwareId);
    }

    /// <summary>
    /// Reads current disk metrics for all disks, then drops disallowed ones by Disk.DiskId.
    /// </summary>
    public override async Task<DiskMetricsListResponse> GetDiskMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList = await readService.GetDiskMetricsAsync();
        return FilterDiskMetricsList(metricsList);
    }

    /// <summary>
    /// Same shape as GetCpuMetricsByCpuId, keyed by the network id.
    /// </summary>
    public override Task<NetworkMetricsResponse> GetNetworkMetricsByNetworkId(HardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new NetworkMetricsResponse());
        return readService.GetNetworkMetricsByNetworkIdAsync(request.HardwareId);
    }

    /// <summary>
    /// Reads current network metrics for all entries, then drops disallowed ones by
    /// Network.NetworkId.
    /// </summary>
    public override async Task<NetworkMetricsListResponse> GetNetworkMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList = await readService.GetNetworkMetricsAsync();
        return FilterNetworkMetricsList(metricsList);
    }

    /// <summary>
    /// Filters each of the five sections of the combined snapshot through FilterAllMetrics.
    /// StreamAllMetrics applies that same routine to every pushed update, so unary and streamed
    /// snapshots follow the same rules.
    /// </summary>
    public override async Task<AllMetricsResponse> GetAllMetrics(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
    {
        var metricsList =  await readService.GetAllMetricsAsync();
        return FilterAllMetrics(metricsList);
    }

    /// <summary>
    /// FromTimestamp and ToTimestamp are optional message fields. When a client leaves one unset,
    /// the null-conditional passes null to the read service. Otherwise the protobuf Timestamp is
    /// converted with ToDateTime, which gives a UTC DateTime.
    /// </summary>
    public override Task<HistoricalCpuMetricsResponse> GetHistoricalCpuMetricsByCpuId(HistoricalMetricsByHardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new HistoricalCpuMetricsResponse());
        return readService.GetHistoricalCpuMetricsByCpuIdAsync(request.HardwareId, request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
    }

    /// <summary>
    /// The time range is read for all CPUs at once, and disallowed CPUs are removed from the result
    /// afterwards. The read itself therefore still covers them.
    /// </summary>
    public override async Task<HistoricalCpuMetricsListResponse> GetHistoricalCpuMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalCpuMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalCpuMetricsList(metricsList);
    }

    /// <summary>
    /// Same flow as the CPU history call: an allow check first, then the optional bounds are
    /// converted and passed through.
    /// </summary>
    public override Task<HistoricalRamMetricsResponse> GetHistoricalRamMetricsByRamId(HistoricalMetricsByHardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new HistoricalRamMetricsResponse());
        return readService.GetHistoricalRamMetricsByRamIdAsync(request.HardwareId, request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
    }

    /// <summary>
    /// Reads RAM history over the optional range, then drops disallowed modules through
    /// FilterHistoricalRamMetricsList.
    /// </summary>
    public override async Task<HistoricalRamMetricsListResponse> GetHistoricalRamMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalRamMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalRamMetricsList(metricsList);
    }

    /// <summary>
    /// Same flow as the CPU history call, keyed by the GPU id.
    /// </summary>
    public override Task<HistoricalGpuMetricsResponse> GetHistoricalGpuMetricsByGpuId(HistoricalMetricsByHardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new HistoricalGpuMetricsResponse());
        return readService.GetHistoricalGpuMetricsByGpuIdAsync(request.HardwareId, request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
    }

    /// <summary>
    /// Reads GPU history over the optional range, then drops disallowed GPUs through
    /// FilterHistoricalGpuMetricsList.
    /// </summary>
    public override async Task<HistoricalGpuMetricsListResponse> GetHistoricalGpuMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalGpuMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalGpuMetricsList(metricsList);
    }

    /// <summary>
    /// Same flow as the CPU history call, keyed by the disk id.
    /// </summary>
    public override Task<HistoricalDiskMetricsResponse> GetHistoricalDiskMetricsByDiskId(HistoricalMetricsByHardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new HistoricalDiskMetricsResponse());
        return readService.GetHistoricalDiskMetricsByDiskIdAsync(request.HardwareId, request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
    }

    /// <summary>
    /// Reads disk history over the optional range, then drops disallowed disks through
    /// FilterHistoricalDiskMetricsList.
    /// </summary>
    public override async Task<HistoricalDiskMetricsListResponse> GetHistoricalDiskMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalDiskMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalDiskMetricsList(metricsList);
    }

    /// <summary>
    /// Same flow as the CPU history call, keyed by the network id.
    /// </summary>
    public override Task<HistoricalNetworkMetricsResponse> GetHistoricalNetworkMetricsByNetworkId(
        HistoricalMetricsByHardwareRequest request, ServerCallContext context)
    {
        if (!settingsService.IsHardwareAllowed(request.HardwareId))
            return Task.FromResult(new HistoricalNetworkMetricsResponse());
        return readService.GetHistoricalNetworkMetricsByNetworkIdAsync(request.HardwareId, request.FromTimestamp?.ToDateTime(),
            request.ToTimestamp?.ToDateTime());
    }

    /// <summary>
    /// Reads network history over the optional range, then drops disallowed entries through
    /// FilterHistoricalNetworkMetricsList.
    /// </summary>
    public override async Task<HistoricalNetworkMetricsListResponse> GetHistoricalNetworkMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalNetworkMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalNetworkMetricsList(metricsList);
    }

    /// <summary>
    /// Reads history for every hardware class over one shared range, then filters all five sections
    /// through FilterHistoricalMetrics.
    /// </summary>
    public override async Task<HistoricalMetrics> GetHistoricalMetrics(HistoricalMetricsRequest request, ServerCallContext context)
    {
        var metricsList = await readService.GetHistoricalMetricsAsync(request.FromTimestamp?.ToDateTime(), request.ToTimestamp?.ToDateTime());
        return FilterHistoricalMetrics(metricsList);
    }

    #endregion

    #region Streams

    /// <summary>
    /// Each update is the full combined snapshot. The loop picks the CPU entry matching the
    /// requested id and writes only its Metrics. The allow check runs on every update rather than
    /// once at the start, so IsHardwareAllowed's answer at that moment decides each write.
    /// </summary>
    public override async Task StreamCpuMetricsByCpuId(HardwareRequest request,
        IServerStreamWriter<CpuMetrics> responseStream, ServerCallContext context)
    {
        // Subscribing happens before the try, so the finally block only runs once there is an id
        // to release.
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            // ReadAllAsync gets the call's cancellation token, so a client disconnect or deadline
            // cancels the wait. The resulting OperationCanceledException is caught below, and the
            // method then returns normally instead of failing the call.
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // FirstOrDefault takes the first entry with a matching CpuId, or null when none
                // matches. Example: an update lists CPUs X and Y and the request names Z, so
                // nothing is written for that update.
                var metric = update.Cpu.CpuMetrics.FirstOrDefault(cpu => cpu.Cpu.CpuId == request.HardwareId);
                // A missing or disallowed CPU skips only this update. The stream stays open and
                // waits for the next one.
                if (metric == null || !settingsService.IsHardwareAllowed(request.HardwareId))
                    continue;
                // Each write is awaited, so the next update is read only after the previous
                // message has been handed to the response stream.
                await responseStream.WriteAsync(metric.Metrics);
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            // Runs after cancellation, after a failed write, or when the loop ends on its own, so
            // the subscription is released whichever way the call finishes.
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Writes one message for every update read from the channel, even when filtering leaves the
    /// CPU list empty.
    /// </summary>
    public override async Task StreamCpuMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<CpuMetricsListResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // update.Cpu must be present. A null section makes FilterCpuMetricsList throw when
                // it reads CpuMetrics; that exception is not caught here, though the finally block
                // still unsubscribes.
                await responseStream.WriteAsync(FilterCpuMetricsList(update.Cpu));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Same loop as StreamCpuMetricsByCpuId, matching RAM entries by Ram.RamId and writing only
    /// that module's Metrics.
    /// </summary>
    public override async Task StreamRamMetricsByRamId(HardwareRequest request,
        IServerStreamWriter<RamMetrics> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // Takes the first RAM entry whose RamId matches; an update without it produces no
                // message.
                var metric = update.Ram.RamMetrics.FirstOrDefault(ram => ram.Ram.RamId == request.HardwareId);
                if (metric == null || !settingsService.IsHardwareAllowed(request.HardwareId))
                    continue;
                await responseStream.WriteAsync(metric.Metrics);
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Sends the filtered RAM section of every update, including empty lists when nothing is
    /// allowed.
    /// </summary>
    public override async Task StreamRamMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<RamMetricsListResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(FilterRamMetricsList(update.Ram));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Same loop as StreamCpuMetricsByCpuId, matching GPU entries by Gpu.GpuId.
    /// </summary>
    public override async Task StreamGpuMetricsByGpuId(HardwareRequest request,
        IServerStreamWriter<GpuMetrics> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // Takes the first GPU entry whose GpuId matches; an update without it produces no
                // message.
                var metric = update.Gpu.GpuMetrics.FirstOrDefault(gpu => gpu.Gpu.GpuId == request.HardwareId);
                if (metric == null || !settingsService.IsHardwareAllowed(request.HardwareId))
                    continue;
                await responseStream.WriteAsync(metric.Metrics);
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Sends the filtered GPU section of every update, including empty lists.
    /// </summary>
    public override async Task StreamGpuMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<GpuMetricsListResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(FilterGpuMetricsList(update.Gpu));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Same loop as StreamCpuMetricsByCpuId, matching disk entries by Disk.DiskId.
    /// </summary>
    public override async Task StreamDiskMetricsByDiskId(HardwareRequest request,
        IServerStreamWriter<DiskMetrics> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // Takes the first disk entry whose DiskId matches; an update without it produces
                // no message.
                var metric = update.Disk.DiskMetrics.FirstOrDefault(disk => disk.Disk.DiskId == request.HardwareId);
                if (metric == null || !settingsService.IsHardwareAllowed(request.HardwareId))
                    continue;
                await responseStream.WriteAsync(metric.Metrics);
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Sends the filtered disk section of every update, including empty lists.
    /// </summary>
    public override async Task StreamDiskMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<DiskMetricsListResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(FilterDiskMetricsList(update.Disk));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Same loop as StreamCpuMetricsByCpuId, matching network entries by Network.NetworkId.
    /// </summary>
    public override async Task StreamNetworkMetricsByNetworkId(HardwareRequest request,
        IServerStreamWriter<NetworkMetrics> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                // Takes the first network entry whose NetworkId matches; an update without it
                // produces no message.
                var metric = update.Network.NetworkMetrics.FirstOrDefault(network => network.Network.NetworkId == request.HardwareId);
                if (metric == null || !settingsService.IsHardwareAllowed(request.HardwareId))
                    continue;
                await responseStream.WriteAsync(metric.Metrics);
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Sends the filtered network section of every update, including empty lists.
    /// </summary>
    public override async Task StreamNetworkMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<NetworkMetricsListResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(FilterNetworkMetricsList(update.Network));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    /// <summary>
    /// Forwards the whole snapshot after filtering every section. Each pushed message carries all
    /// five lists with disallowed entries removed.
    /// </summary>
    public override async Task StreamAllMetrics(Google.Protobuf.WellKnownTypes.Empty request,
        IServerStreamWriter<AllMetricsResponse> responseStream, ServerCallContext context)
    {
        var (id, channel) = broadcaster.Subscribe();
        try
        {
            await foreach (var update in channel.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(FilterAllMetrics(update));
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected
        }
        finally
        {
            broadcaster.Unsubscribe(id);
        }
    }

    #endregion

    #region Filter methods

    /// <summary>
    /// Builds a new response from five independent filters and only reads from source. Every
    /// section of source must be non-null, because each inner filter reads its list directly.
    /// </summary>
    private AllMetricsResponse FilterAllMetrics(AllMetricsResponse source)
    {
        return new AllMetricsResponse()
        {
            Cpu = FilterCpuMetricsList(source.Cpu),
            Ram = FilterRamMetricsList(source.Ram),
            Gpu = FilterGpuMetricsList(source.Gpu),
            Disk = FilterDiskMetricsList(source.Disk),
            Network = FilterNetworkMetricsList(source.Network)
        };
    }

    /// <summary>
    /// Copies the allowed entries into a new message in their original order and leaves source
    /// untouched, so filtering an update read from the broadcaster does not alter that update
    /// object. Example: entries for ids A, B, C with only B disallowed give a message holding A and
    /// C.
    /// </summary>
    private CpuMetricsListResponse FilterCpuMetricsList(CpuMetricsListResponse source)
    {
        var metricsList = new CpuMetricsListResponse();
        metricsList.CpuMetrics.AddRange(source.CpuMetrics.Where(cpu => settingsService.IsHardwareAllowed(cpu.Cpu.CpuId)));
        return metricsList;
    }

    /// <summary>
    /// Same copy-and-filter as the CPU version, keyed by Ram.RamId; an empty source yields an empty
    /// message.
    /// </summary>
    private RamMetricsListResponse FilterRamMetricsList(RamMetricsListResponse source)
    {
        var metricsList = new RamMetricsListResponse();
        metricsList.RamMetrics.AddRange(source.RamMetrics.Where(ram => settingsService.IsHardwareAllowed(ram.Ram.RamId)));
        return metricsList;
    }

    /// <summary>
    /// Same copy-and-filter as the CPU version, keyed by Gpu.GpuId.
    /// </summary>
    private GpuMetricsListResponse FilterGpuMetricsList(GpuMetricsListResponse source)
    {
        var metricsList = new GpuMetricsListResponse();
        metricsList.GpuMetrics.AddRange(source.GpuMetrics.Where(gpu => settingsService.IsHardwareAllowed(gpu.Gpu.GpuId)));
        return metricsList;
    }

    /// <summary>
    /// Same copy-and-filter as the CPU version, keyed by Disk.DiskId.
    /// </summary>
    private DiskMetricsListResponse FilterDiskMetricsList(DiskMetricsListResponse source)
    {
        var metricsList = new DiskMetricsListResponse();
        metricsList.DiskMetrics.AddRange(source.DiskMetrics.Where(disk => settingsService.IsHardwareAllowed(disk.Disk.DiskId)));
        return metricsList;
    }

    /// <summary>
    /// Same copy-and-filter as the CPU version, keyed by Network.NetworkId.
    /// </summary>
    private NetworkMetricsListResponse FilterNetworkMetricsList(NetworkMetricsListResponse source)
    {
        var metricsList = new NetworkMetricsListResponse();
        metricsList.NetworkMetrics.AddRange(source.NetworkMetrics.Where(network => settingsService.IsHardwareAllowed(network.Network.NetworkId)));
        return metricsList;
    }

    /// <summary>
    /// Applies the live CPU rule to historical entries: each CpuMetrics item is kept or dropped
    /// whole by Cpu.CpuId, with all its history intact.
    /// </summary>
    private HistoricalCpuMetricsListResponse FilterHistoricalCpuMetricsList(HistoricalCpuMetricsListResponse source)
    {
        var metricsList = new HistoricalCpuMetricsListResponse();
        metricsList.CpuMetrics.AddRange(source.CpuMetrics.Where(cpu => settingsService.IsHardwareAllowed(cpu.Cpu.CpuId)));
        return metricsList;
    }

    /// <summary>
    /// Keeps or drops each historical RAM item whole by Ram.RamId, preserving order.
    /// </summary>
    private HistoricalRamMetricsListResponse FilterHistoricalRamMetricsList(HistoricalRamMetricsListResponse source)
    {
        var metricsList = new HistoricalRamMetricsListResponse();
        metricsList.RamMetrics.AddRange(source.RamMetrics.Where(ram => settingsService.IsHardwareAllowed(ram.Ram.RamId)));
        return metricsList;
    }

    /// <summary>
    /// Keeps or drops each historical GPU item whole by Gpu.GpuId, preserving order.
    /// </summary>
    private HistoricalGpuMetricsListResponse FilterHistoricalGpuMetricsList(HistoricalGpuMetricsListResponse source)
    {
        var metricsList = new HistoricalGpuMetricsListResponse();
        metricsList.GpuMetrics.AddRange(source.GpuMetrics.Where(gpu => settingsService.IsHardwareAllowed(gpu.Gpu.GpuId)));
        return metricsList;
    }

    /// <summary>
    /// Keeps or drops each historical disk item whole by Disk.DiskId, preserving order.
    /// </summary>
    private HistoricalDiskMetricsListResponse FilterHistoricalDiskMetricsList(HistoricalDiskMetricsListResponse source)
    {
        var metricsList = new HistoricalDiskMetricsListResponse();
        metricsList.DiskMetrics.AddRange(source.DiskMetrics.Where(disk => settingsService.IsHardwareAllowed(disk.Disk.DiskId)));
        return metricsList;
    }

    /// <summary>
    /// Keeps or drops each historical network item whole by Network.NetworkId, preserving order.
    /// </summary>
    private HistoricalNetworkMetricsListResponse FilterHistoricalNetworkMetricsList(HistoricalNetworkMetricsListResponse source)
    {
        var metricsList = new HistoricalNetworkMetricsListResponse();
        metricsList.NetworkMetrics.AddRange(source.NetworkMetrics.Where(network => settingsService.IsHardwareAllowed(network.Network.NetworkId)));
        return metricsList;
    }

    /// <summary>
    /// Mirrors FilterAllMetrics for history. Each section is filtered on its own, so a null section
    /// in source makes its filter throw.
    /// </summary>
    private HistoricalMetrics FilterHistoricalMetrics(HistoricalMetrics source)
    {
        return new HistoricalMetrics()
        {
            Cpu = FilterHistoricalCpuMetricsList(source.Cpu),
            Ram = FilterHistoricalRamMetricsList(source.Ram),
            Gpu = FilterHistoricalGpuMetricsList(source.Gpu),
            Disk = FilterHistoricalDiskMetricsList(source.Disk),
            Network = FilterHistoricalNetworkMetricsList(source.Network)
        };
    }

    #endregion
}
