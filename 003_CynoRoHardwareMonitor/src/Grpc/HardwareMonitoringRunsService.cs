/*
 * Serves monitoring runs over gRPC: listing them, reading the current run, starting a run,
 * stopping it, editing the current run's times, and streaming whether a run is active. Reads,
 * starting and stopping go through MonitoringService. Time edits go straight to
 * MonitoringRunRepository, and the result is copied onto the current-run message, which is then
 * returned. The state stream subscribes to the shared broadcaster, sends the present state once,
 * then forwards each change until the call is cancelled.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Db;
using CynoRo.HardwareMonitor.Services;
using CynoRo.HardwareMonitor.Services.PrimaryDb;

namespace CynoRo.HardwareMonitor.Grpc;

public class HardwareMonitoringRunsService : Gen.HardwareMonitoringRuns.HardwareMonitoringRunsBase
{
    private readonly MonitoringRunRepository monitoringRunRepository;
    private readonly MonitoringService monitoringService;
    private readonly Broadcaster<MonitoringRunState> broadcaster;

    public HardwareMonitoringRunsService(
        MonitoringRunRepository monitoringRunRepository,
        MonitoringService monitoringService,
        Broadcaster<MonitoringRunState> broadcaster)
    {
        this.monitoringRunRepository = monitoringRunRepository;
        this.monitoringService = monitoringService;
        this.broadcaster = broadcaster;
    }

    public override async Task<HardwareMonitoringRunsResponse> GetAllMonitoringRuns(Empty request, ServerCallContext context)
    {
        var result = new HardwareMonitoringRunsResponse();
        result.Runs.AddRange(await monitoringService.GetAllMonitoringRunsAsync());
        return result;
    }

    public override async Task<CurrentHardwareMonitoringRunResponse> GetCurrentMonitoringRun(Empty request, ServerCallContext context)
    {
        return new CurrentHardwareMonitoringRunResponse
        {
            CurrentRun = await monitoringService.GetCurrentMonitoringRunAsync()
        };
    }

    public override async Task<CurrentHardwareMonitoringRunResponse> AddMonitoringRun(HardwareMonitoringRun request, ServerCallContext context)
    {
        // A second start is refused with FailedPrecondition, and the message names the active
        // run's RunId; the request is passed to StartMonitoringRunAsync only when no run is
        // active.
        if (await monitoringService.GetCurrentMonitoringRunAsync() is { } activeRun)
        {
            throw new RpcException(new Status(
                StatusCode.FailedPrecondition,
                $"A monitoring run is already active (RunId: {activeRun.RunId}). Stop it before starting a new one."));
        }

        return new CurrentHardwareMonitoringRunResponse
        {
            CurrentRun = await monitoringService.StartMonitoringRunAsync(request)
        };
    }

    public override async Task<CurrentHardwareMonitoringRunResponse> StopCurrentMonitoringRun(Empty request, ServerCallContext context)
    {
        // Stopping when nothing runs is not an error; the caller gets a response whose CurrentRun
        // is null.
        if (await monitoringService.GetCurrentMonitoringRunAsync() is null)
            return new CurrentHardwareMonitoringRunResponse { CurrentRun = null };

        return new CurrentHardwareMonitoringRunResponse
        {
            CurrentRun = await monitoringService.StopMonitoringRunAsync()
        };
    }

    public override async Task<HardwareMonitoringRun> UpdateCurrentMonitoringRun(UpdateCurrentRunRequest request, ServerCallContext context)
    {
        // This run object is fetched once, then patched field by field below, so the response
        // holds repository values only for the masked fields.
        var existingRun = await monitoringService.GetCurrentMonitoringRunAsync();
        if (existingRun is null)
            throw new RpcException(new Status(StatusCode.FailedPrecondition, "No active monitoring run to update."));

        if (request.UpdateMask is null || request.UpdateMask.Paths.Count == 0)
            throw new RpcException(new Status(StatusCode.InvalidArgument, "UpdateMask is required and must specify at least one field to update."));

        // Distinct keeps a repeated path from writing twice. A path other than start_time or
        // end_time matches no case and is skipped without error. Paths are written one at a time
        // in mask order, each as its own repository call.
        foreach (var path in request.UpdateMask.Paths.Distinct())
        {
            switch (path)
            {
                case "start_time":
                    // Unlike end_time, an unset start_time cannot mean "clear", so it is rejected.
                    if (request.StartTime is null)
                        throw new RpcException(new Status(StatusCode.InvalidArgument, "start_time is in the update mask but not set."));
                    var updatedRunWithStartTime = await monitoringRunRepository.UpdateHardwareMonitoringRunAsync(new UpdateHardwareMonitoringRun
                    {
                        RunId = existingRun.RunId,
                        StartTime = request.StartTime.ToDateTime()
                    });
                    // Timestamp.FromDateTime throws for a DateTime whose Kind is not Utc, so the
                    // stored value is stamped as UTC before conversion.
                    existingRun.StartTime = Timestamp.FromDateTime(DateTime.SpecifyKind(updatedRunWithStartTime.StartTime, DateTimeKind.Utc));
                    break;
                case "end_time":
                    // A masked end_time left unset clears the end time.
                    var updatedRunWithEndTime = await monitoringRunRepository.UpdateHardwareMonitoringRunAsync(new UpdateHardwareMonitoringRun
                    {
                        RunId = existingRun.RunId,
                        EndTime = request.EndTime?.ToDateTime(),
                        ClearEndTime = request.EndTime is null
                    });
                    // When the repository returns a null end time, such as after a clear, the
                    // message field is left unset.
                    existingRun.EndTime = updatedRunWithEndTime.EndTime is DateTime endTime
                        ? Timestamp.FromDateTime(DateTime.SpecifyKind(endTime, DateTimeKind.Utc))
                        : null;
                    break;
            }
        }

        return existingRun;
    }

    public override async Task StreamMonitoringRunState(
        Empty request,
        IServerStreamWriter<MonitoringRunStateResponse> responseStream,
        ServerCallContext context)
    {
        // Subscribing before the present state is read means a change made in between is queued
        // for this reader and not lost.
        var (id, reader) = broadcaster.Subscribe();
        try
        {
            var state = monitoringService.IsMonitoringRunActive
                ? MonitoringRunState.Active
                : MonitoringRunState.Inactive;
            await responseStream.WriteAsync(new MonitoringRunStateResponse
            {
                State = state
            });

            // The loop stops when the call's token is cancelled, which raises the
            // OperationCanceledException caught below, or when the reader's channel completes.
            await foreach (var change in reader.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(new MonitoringRunStateResponse
                {
                    State = change
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Client disconnected.
        }
        finally
        {
            // In the finally block the subscription is released on every exit path, so the
            // broadcaster stops writing to this reader.
            broadcaster.Unsubscribe(id);
        }
    }
}
