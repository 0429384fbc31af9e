/*
 * Serves display sync operations over gRPC by handing each call to the injected
 * IDisplaySyncProvider and turning its results and exceptions into protobuf messages and RPC
 * status codes. GetSyncStatus awaits the provider's status snapshot and passes it to MapStatus,
 * which copies the domain records into the protobuf tree and sets nested messages only where the
 * source is non-null. ApplySync, SetStartupRestore and DisableSync return the provider's Success
 * flag and Message unchanged. The request's cancellation token is passed to every provider call.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using CynoRo.AdminService.Grpc;
using System;
using System.Linq;
using System.Threading.Tasks;
using DisplaySyncServiceBase = CynoRo.AdminService.Grpc.DisplaySyncService.DisplaySyncServiceBase;
using PbSyncSystemStatus = CynoRo.AdminService.Grpc.SyncSystemStatus;
using PbSyncOperationResponse = CynoRo.AdminService.Grpc.SyncOperationResponse;
using PbSyncIncomingSignalStatus = CynoRo.AdminService.Grpc.SyncIncomingSignalStatus;
using PbSyncDeviceStatus = CynoRo.AdminService.Grpc.SyncDeviceStatus;
using PbSyncPortStatus = CynoRo.AdminService.Grpc.SyncPortStatus;
using PbSyncDisplayStatus = CynoRo.AdminService.Grpc.SyncDisplayStatus;
using PbSyncTiming = CynoRo.AdminService.Grpc.SyncTiming;
using PbSyncValidationIssue = CynoRo.AdminService.Grpc.SyncValidationIssue;
using PbSyncUpstreamStatus = CynoRo.AdminService.Grpc.SyncUpstreamStatus;
using PbSyncWarning = CynoRo.AdminService.Grpc.SyncWarning;

namespace CynoRo.AdminService.Features.DisplaySync;

public sealed class DisplaySyncGrpcService : DisplaySyncServiceBase
{
    private readonly IDisplaySyncProvider _displaySyncProvider;
    private readonly ILogger<DisplaySyncGrpcService> _logger;

    public DisplaySyncGrpcService(
        IDisplaySyncProvider displaySyncProvider,
        ILogger<DisplaySyncGrpcService> logger)
    {
        // Null dependencies are rejected at construction, so a wiring error surfaces when the
        // service is created rather than on the first RPC.
        _displaySyncProvider = displaySyncProvider ?? throw new ArgumentNullException(nameof(displaySyncProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public override async Task<PbSyncSystemStatus> GetSyncStatus(Empty request, ServerCallContext context)
    {
        try
        {
            SyncSystemStatus status = await _displaySyncProvider.GetSyncStatusAsync(context.CancellationToken).ConfigureAwait(false);
            return MapStatus(status);
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            throw new RpcException(new Status(StatusCode.Cancelled, "Request was cancelled."));
        }
        catch (Exception ex)
        {
            // The full exception is only logged; the client receives a fixed message, so exception
            // details stay out of the RPC status.
            _logger.LogError(ex, "Failed to retrieve display sync status.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to retrieve display sync status."));
        }
    }

    public override async Task<PbSyncOperationResponse> ApplySync(ApplySyncRequest request, ServerCallContext context)
    {
        try
        {
            // The request carries DisableRestoreOnStartup, and it is negated here; a proto3 bool
            // defaults to false, so a request that omits the field yields restoreOnStartup = true.
            // The repeated ClientDisplayIds field is copied into an array for the configuration
            // record.
            DisplaySyncMutationResult result = await _displaySyncProvider.ApplySyncAsync(
                new SyncConfigurationRequest(
                    request.Mode,
                    request.ServerDisplayId,
                    request.ClientDisplayIds.ToArray(),
                    !request.DisableRestoreOnStartup),
                context.CancellationToken).ConfigureAwait(false);

            // A false Success is logged but still returned as a normal response rather than an RPC
            // error, so callers must inspect Success themselves.
            if (!result.Success)
            {
                _logger.LogError(
                    "Sync apply returned failure for mode {Mode}, server {ServerDisplayId} and clients [{ClientDisplayIds}]: {Message}",
                    request.Mode,
                    request.ServerDisplayId,
                    string.Join(", ", request.ClientDisplayIds),
                    result.Message);
            }

            return new PbSyncOperationResponse
            {
                Success = result.Success,
                Message = result.Message
            };
        }
        catch (InvalidOperationException ex)
        {
            // The catch order matters: the specific exception types must come before Exception,
            // which would otherwise absorb them. InvalidOperationException becomes
            // FailedPrecondition, and its message is forwarded to the client.
            _logger.LogError(ex, "Sync apply failed for mode {Mode}, server {ServerDisplayId} and clients [{ClientDisplayIds}].", request.Mode, request.ServerDisplayId, string.Join(", ", request.ClientDisplayIds));
            throw new RpcException(new Status(StatusCode.FailedPrecondition, ex.Message));
        }
        catch (ArgumentException ex)
        {
            // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException,
            // so they also surface as InvalidArgument, with the provider's message.
            _logger.LogError(ex, "Sync apply was rejected for mode {Mode}, server {ServerDisplayId} and clients [{ClientDisplayIds}].", request.Mode, request.ServerDisplayId, string.Join(", ", request.ClientDisplayIds));
            throw new RpcException(new Status(StatusCode.InvalidArgument, ex.Message));
        }
        catch (Exception ex)
        {
            // This method has no dedicated cancellation catch, so an OperationCanceledException
            // raised here is reported as Internal with a generic message.
            _logger.LogError(ex, "Failed to apply sync for mode {Mode}, server {ServerDisplayId} and clients [{ClientDisplayIds}].", request.Mode, request.ServerDisplayId, string.Join(", ", request.ClientDisplayIds));
            throw new RpcException(new Status(StatusCode.Internal, "Failed to apply sync."));
        }
    }

    /// <summary>
    /// Unlike ApplySync and DisableSync, a false Success from the provider is returned without
    /// being logged.
    /// </summary>
    public override async Task<PbSyncOperationResponse> SetStartupRestore(StartupRestoreRequest request, ServerCallContext context)
    {
        try
        {
            DisplaySyncMutationResult result = await _displaySyncProvider.SetStartupRestoreAsync(request.RestoreOnStartup, context.CancellationToken).ConfigureAwait(false);

            return new PbSyncOperationResponse
            {
                Success = result.Success,
                Message = result.Message
            };
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Display sync startup restore update failed.");
            throw new RpcException(new Status(StatusCode.FailedPrecondition, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update display sync startup restore setting.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to update display sync startup restore setting."));
        }
    }

    public override async Task<PbSyncOperationResponse> DisableSync(Empty request, ServerCallContext context)
    {
        try
        {
            DisplaySyncMutationResult result = await _displaySyncProvider.DisableSyncAsync(context.CancellationToken).ConfigureAwait(false);

            if (!result.Success)
            {
                // Failure is logged with the provider's message, and the same message is then
                // returned to the client.
                _logger.LogError("Sync disable returned failure: {Message}", result.Message);
            }

            return new PbSyncOperationResponse
            {
                Success = result.Success,
                Message = result.Message
            };
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Sync disable failed.");
            throw new RpcException(new Status(StatusCode.FailedPrecondition, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to disable sync.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to disable sync."));
        }
    }

    /// <summary>
    /// Mapping is a straight field copy with no validation or reordering; collections keep the
    /// provider's order, and the nullable nested records decide which optional protobuf messages
    /// get set.
    /// </summary>
    private static PbSyncSystemStatus MapStatus(SyncSystemStatus status)
    {
        // Scalar top-level fields are set in the initializer; repeated fields cannot be assigned,
        // so they are filled below with AddRange on the existing collections.
        PbSyncSystemStatus response = new()
        {
            NvapiAvailable = status.NvapiAvailable,
            ActiveSyncModeCode = status.ActiveSyncModeCode,
            SyncSourceCode = status.SyncSourceCode,
            RestoreOnStartup = status.RestoreOnStartup
        };

        // When IncomingSync is null, the message field is left unset, so clients see it as absent
        // rather than as a zeroed signal.
        if (status.IncomingSync is not null)
        {
            response.IncomingSync = new PbSyncIncomingSignalStatus
            {
                SignalCode = status.IncomingSync.SignalCode,
                IsPresent = status.IncomingSync.IsPresent,
                FrequencyHz = status.IncomingSync.FrequencyHz,
            };
        }

        // Each device is mapped in its own lambda because it carries an optional IncomingSync and
        // a nested port list that the initializer alone cannot fill.
        response.Devices.AddRange(status.Devices.Select(device =>
        {
            PbSyncDeviceStatus mapped = new()
            {
                DeviceId = device.DeviceId,
                DeviceIndex = device.DeviceIndex,
                BoardId = device.BoardId,
                SyncModeCode = device.SyncModeCode,
                SyncSourceCode = device.SyncSourceCode,
                LockStateCode = device.LockStateCode,
                FirmwareVersion = device.FirmwareVersion ?? string.Empty,
            };

            if (device.IncomingSync is not null)
            {
                mapped.IncomingSync = new PbSyncIncomingSignalStatus
                {
                    SignalCode = device.IncomingSync.SignalCode,
                    IsPresent = device.IncomingSync.IsPresent,
                    FrequencyHz = device.IncomingSync.FrequencyHz,
                };
            }

            // Ports are copied in provider order with index, direction code and error flag only.
            mapped.Ports.AddRange(device.Ports.Select(port => new PbSyncPortStatus
            {
                PortIndex = port.PortIndex,
                DirectionCode = port.DirectionCode,
                HasError = port.HasError,
            }));

            return mapped;
        }));

        response.Displays.AddRange(status.Displays.Select(display =>
        {
            PbSyncDisplayStatus mapped = new()
            {
                DisplayId = display.DisplayId,
                GpuLabel = display.GpuLabel,
                PortLabel = display.PortLabel,
                DisplayName = display.DisplayName ?? string.Empty,
                IsConnected = display.IsConnected,
                SyncDeviceId = display.SyncDeviceId,
                SyncRoleCode = display.SyncRoleCode,
                SyncStateCode = display.SyncStateCode,
            };

            // When Timing is null, the field stays unset so clients can tell an unknown timing
            // apart from a 0x0 timing.
            if (display.Timing is not null)
            {
                mapped.Timing = new PbSyncTiming
                {
                    Width = display.Timing.Width,
                    Height = display.Timing.Height,
                    RefreshRateHz = display.Timing.RefreshRateHz,
                    IsInterlaced = display.Timing.IsInterlaced,
                };
            }

            // Each issue may carry expected and actual timings independently; a null side maps to
            // null, which leaves that message field unset in the protobuf issue.
            mapped.ValidationIssues.AddRange(display.ValidationIssues.Select(issue => new PbSyncValidationIssue
            {
                Code = issue.Code,
                ExpectedTiming = issue.ExpectedTiming is null ? null : new PbSyncTiming
                {
                    Width = issue.ExpectedTiming.Width,
                    Height = issue.ExpectedTiming.Height,
                    RefreshRateHz = issue.ExpectedTiming.RefreshRateHz,
                    IsInterlaced = issue.ExpectedTiming.IsInterlaced,
                },
                ActualTiming = issue.ActualTiming is null ? null : new PbSyncTiming
                {
                    Width = issue.ActualTiming.Width,
                    Height = issue.ActualTiming.Height,
                    RefreshRateHz = issue.ActualTiming.RefreshRateHz,
                    IsInterlaced = issue.ActualTiming.IsInterlaced,
                },
            }));

            // When there is no upstream record, Upstream stays unset; otherwise measured and
            // target frequencies are copied together with the status and comparison codes.
            if (display.Upstream is not null)
            {
                mapped.Upstream = new PbSyncUpstreamStatus
                {
                    SignalCode = display.Upstream.SignalCode,
                    IsPresent = display.Upstream.IsPresent,
                    StatusCode = display.Upstream.StatusCode,
                    ComparisonCode = display.Upstream.ComparisonCode,
                    MeasuredFrequencyHz = display.Upstream.MeasuredFrequencyHz,
                    TargetFrequencyHz = display.Upstream.TargetFrequencyHz,
                };
            }

            return mapped;
        }));

        // Inside the initializer, the { ... } form on a repeated field calls Add with the whole
        // sequence, which appends every element, so the display IDs, device IDs and converted
        // timings are copied in order.
        response.Warnings.AddRange(status.Warnings.Select(warning => new PbSyncWarning
        {
            Code = warning.Code,
            SeverityCode = warning.SeverityCode,
            DisplayIds = { warning.DisplayIds },
            DeviceIds = { warning.DeviceIds },
            Timings = { warning.Timings.Select(timing => new PbSyncTiming
            {
                Width = timing.Width,
                Height = timing.Height,
                RefreshRateHz = timing.RefreshRateHz,
                IsInterlaced = timing.IsInterlaced,
            }) }
        }));

        // The returned message is built fresh on every call and shares no instances with the
        // domain status.
        return response;
    }
}
