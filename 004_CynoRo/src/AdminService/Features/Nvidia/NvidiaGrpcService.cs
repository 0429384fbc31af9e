/*
 * Exposes NVIDIA display operations as gRPC endpoints. Each override checks the request, then
 * calls the EDID provider, the agent client or the display-configuration reset service, and turns
 * the result or any exception into a protobuf response or an RpcException with a matching status
 * code. Reads (ListDisplays, ExportEdid) go through INvidiaProvider, and the private Map helpers
 * at the bottom turn those domain types into wire types. Writes (apply, unload, set mode, register
 * manager) go through NvidiaAgentClient. When the services are wired by AddNvidiaServices, the
 * provider and the agent client are the same singleton NvidiaAgentClient object.
 */
using Grpc.Core;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using CynoRo.AdminService.Grpc;
using CynoRo.Nvidia;

namespace CynoRo.AdminService.Features.Nvidia;

public sealed class NvidiaGrpcService : NvidiaService.NvidiaServiceBase
{
    /// <summary>
    /// Read side: supplies the display list, with EDIDs, connection state and modes, to
    /// ListDisplays and ExportEdid.
    /// </summary>
    private readonly INvidiaProvider _nvidiaProvider;
    private readonly ILogger<NvidiaGrpcService> _logger;
    /// <summary>
    /// Write side: carries EDID apply and unload, mode changes and the manager PID to the agent.
    /// </summary>
    private readonly NvidiaAgentClient _nvidiaAgentClient;
    /// <summary>
    /// Used only by ResetDisplayConfiguration.
    /// </summary>
    private readonly IDisplayConfigurationResetService _displayConfigurationResetService;

    /// <summary>
    /// A null agent client or reset service throws here, at construction, instead of on the first
    /// RPC that needs it. The provider and logger are stored as given.
    /// </summary>
    public NvidiaGrpcService(
        INvidiaProvider nvidiaProvider,
        NvidiaAgentClient nvidiaAgentClient,
        IDisplayConfigurationResetService displayConfigurationResetService,
        ILogger<NvidiaGrpcService> logger)
    {
        _nvidiaProvider = nvidiaProvider;
        _logger = logger;
        _nvidiaAgentClient = nvidiaAgentClient ?? throw new ArgumentNullException(nameof(nvidiaAgentClient));
        _displayConfigurationResetService = displayConfigurationResetService ?? throw new ArgumentNullException(nameof(displayConfigurationResetService));
    }

    /// <summary>
    /// Returns every display the provider reports, in the provider's order, each converted by
    /// MapDisplay. An empty provider result gives an empty response, not an error.
    /// </summary>
    public override async Task<ListDisplaysResponse> ListDisplays(Empty request, ServerCallContext context)
    {
        try
        {
            var displays = await _nvidiaProvider.GetDisplayEdidsAsync(context.CancellationToken);
            var response = new ListDisplaysResponse();

            foreach (var display in displays)
            {
                response.Displays.Add(MapDisplay(display));
            }

            return response;
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            // The filter maps cancellation to Cancelled only when the caller's own token has
            // fired. An OperationCanceledException from any other source falls through to the
            // general handler and is reported as Internal.
            throw new RpcException(new Status(StatusCode.Cancelled, "Request was cancelled."));
        }
        catch (Exception ex)
        {
            // The exception detail is logged here, but the client receives only a fixed message.
            _logger.LogError(ex, "Failed to retrieve EDID information via gRPC.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to retrieve EDID information."));
        }
    }

    /// <summary>
    /// Checks run in a fixed order: payload parse, emptiness, 128-byte block size, then target. A
    /// request with both a bad payload and no target therefore reports the payload problem.
    /// </summary>
    public override async Task<ApplyEdidResponse> ApplyEdidOverride(ApplyEdidRequest request, ServerCallContext context)
    {
        byte[] edidPayload;

        try
        {
            // EdidFile is optional, so a missing file passes null and the parser is left with
            // EdidText. A FormatException from the parser becomes InvalidArgument carrying the
            // parser's message.
            edidPayload = NvidiaPayloadParser.Resolve(request.EdidFile?.ToByteArray(), request.EdidText);
        }
        catch (FormatException ex)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, ex.Message));
        }

        if (edidPayload.Length == 0)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "EDID payload must not be empty."));
        }

        // EDID data is made of 128-byte blocks, a base block plus extensions. So 256 bytes (base
        // plus one extension) passes, while 200 bytes is rejected.
        if (edidPayload.Length % 128 != 0)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "EDID payload must be a multiple of 128 bytes."));
        }

        // The oneof picks the target. DisplayId targets that one display, AllDisplays is passed to
        // the agent as a null target, and an unset oneof is rejected.
        string? targetDisplayId = request.TargetCase switch
        {
            ApplyEdidRequest.TargetOneofCase.DisplayId => request.DisplayId,
            ApplyEdidRequest.TargetOneofCase.AllDisplays => null,
            _ => throw new RpcException(new Status(StatusCode.InvalidArgument, "Must specify a target (display_id or all_displays)."))
        };

        try
        {
            await _nvidiaAgentClient.ApplyEdidAsync(edidPayload, targetDisplayId, context.CancellationToken).ConfigureAwait(false);

            return new ApplyEdidResponse
            {
                Success = true,
                Message = "EDID override applied. The change may require a display reconnect or reboot."
            };
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            throw new RpcException(new Status(StatusCode.Cancelled, "Request was cancelled."));
        }
        catch (Exception ex)
        {
            // Unlike ListDisplays, the client here sees the underlying exception message in the
            // Internal status.
            _logger.LogError(ex, "Failed to apply EDID override.");
            throw new RpcException(new Status(StatusCode.Internal, ex.Message));
        }
    }

    /// <summary>
    /// Same target rules as ApplyEdidOverride but with no payload, so an unset oneof is the only
    /// input rejected before the agent call.
    /// </summary>
    public override async Task<UnloadEdidResponse> UnloadEdidOverride(UnloadEdidRequest request, ServerCallContext context)
    {
        string? targetDisplayId = request.TargetCase switch
        {
            UnloadEdidRequest.TargetOneofCase.DisplayId => request.DisplayId,
            UnloadEdidRequest.TargetOneofCase.AllDisplays => null,
            _ => throw new RpcException(new Status(StatusCode.InvalidArgument, "Must specify a target (display_id or all_displays)."))
        };

        try
        {
            await _nvidiaAgentClient.UnloadEdidAsync(targetDisplayId, context.CancellationToken).ConfigureAwait(false);

            return new UnloadEdidResponse
            {
                Success = true,
                Message = "EDID overrides unloaded. Displays may momentarily disconnect."
            };
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            throw new RpcException(new Status(StatusCode.Cancelled, "Request was cancelled."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to unload EDID overrides.");
            throw new RpcException(new Status(StatusCode.Internal, ex.Message));
        }
    }

    /// <summary>
    /// Finds one display by fetching the full listing and filtering it. The ID is trimmed and
    /// matched ignoring case, so " disp1 " finds "DISP1", and the response echoes the provider's
    /// own spelling of the ID.
    /// </summary>
    public override async Task<ExportEdidResponse> ExportEdid(ExportEdidRequest request, ServerCallContext context)
    {
        var targetDisplayId = request.DisplayId?.Trim();
        if (string.IsNullOrWhiteSpace(targetDisplayId))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "display_id must not be empty."));
        }

        try
        {
            var displays = await _nvidiaProvider.GetDisplayEdidsAsync(context.CancellationToken);
            var target = displays.FirstOrDefault(display => string.Equals(display.DisplayId, targetDisplayId, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                throw new RpcException(new Status(StatusCode.NotFound, $"Display '{targetDisplayId}' not found."));
            }

            return new ExportEdidResponse
            {
                DisplayId = target.DisplayId,
                DisplayName = target.DisplayName ?? string.Empty,
                RawEdid = ByteString.CopyFrom(target.RawEdid)
            };
        }
        catch (RpcException)
        {
            // Passes the NotFound status raised inside the try through unchanged; without this
            // clause the general handler below would turn it into Internal.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to export EDID for display {DisplayId}.", targetDisplayId);
            throw new RpcException(new Status(StatusCode.Internal, "Failed to export EDID."));
        }
    }

    /// <summary>
    /// A blank ID or a zero width or height is rejected before the agent is called. The refresh
    /// rate and interlace flag are passed through without checks.
    /// </summary>
    public override async Task<SetDisplayModeResponse> SetDisplayMode(SetDisplayModeRequest request, ServerCallContext context)
    {
        var displayId = request.DisplayId?.Trim();
        if (string.IsNullOrWhiteSpace(displayId))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "display_id must not be empty."));
        }

        if (request.HorizontalActive == 0 || request.VerticalActive == 0)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "A valid resolution must be specified."));
        }

        try
        {
            // The agent's returned text becomes the response message.
            var message = await _nvidiaAgentClient.SetDisplayModeAsync(
                displayId,
                new DisplayModeInfo((int)request.HorizontalActive, (int)request.VerticalActive, request.IsInterlaced, request.RefreshRateHz),
                context.CancellationToken).ConfigureAwait(false);

            return new SetDisplayModeResponse
            {
                Success = true,
                Message = message
            };
        }
        catch (ArgumentException ex)
        {
            // Argument errors from the agent client map to InvalidArgument and state conflicts to
            // FailedPrecondition, both keeping the original message. Anything else is logged and
            // hidden behind a fixed Internal message.
            throw new RpcException(new Status(StatusCode.InvalidArgument, ex.Message));
        }
        catch (InvalidOperationException ex)
        {
            throw new RpcException(new Status(StatusCode.FailedPrecondition, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to set display mode for display {DisplayId}.", displayId);
            throw new RpcException(new Status(StatusCode.Internal, "Failed to set display mode."));
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. A PID of zero or below, such as 0 or -5,
    /// gives InvalidArgument, and UpdateManagerPid is not called.
    /// </summary>
    public override Task<Empty> RegisterManager(RegisterManagerRequest request, ServerCallContext context)
    {
        if (request.ManagerPid <= 0)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "manager_pid must be greater than zero."));
        }

        try
        {
            _nvidiaAgentClient.UpdateManagerPid(request.ManagerPid);
            _logger.LogInformation("Registered manager PID {ManagerPid}.", request.ManagerPid);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unable to record manager PID {ManagerPid}.", request.ManagerPid);
            throw new RpcException(new Status(StatusCode.Internal, "Failed to register manager process."));
        }

        return Task.FromResult(new Empty());
    }

    /// <summary>
    /// The catch clauses go from specific to general, as C# requires. PlatformNotSupportedException
    /// becomes Unimplemented, an InvalidOperationException passes its message through as Internal,
    /// and any other failure gets a fixed Internal message.
    /// </summary>
    public override async Task<ResetDisplayConfigurationResponse> ResetDisplayConfiguration(Empty request, ServerCallContext context)
    {
        try
        {
            await _displayConfigurationResetService.ResetAsync(context.CancellationToken).ConfigureAwait(false);

            return new ResetDisplayConfigurationResponse
            {
                Success = true,
                Message = "Display configuration registry entries were removed. A system reboot is recommended."
            };
        }
        catch (PlatformNotSupportedException ex)
        {
            _logger.LogWarning(ex, "Display configuration reset is not supported on this platform.");
            throw new RpcException(new Status(StatusCode.Unimplemented, "Display configuration reset is supported on Windows only."));
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Failed to reset display configuration.");
            throw new RpcException(new Status(StatusCode.Internal, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while resetting display configuration.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to reset display configuration registry entries."));
        }
    }

    /// <summary>
    /// Copies a domain display into its wire type. Protobuf string setters reject null, so each
    /// nullable string falls back to empty. Metadata and CurrentTiming stay unset when absent, so
    /// clients can tell a missing value from zero, and a null AvailableModes leaves the list empty.
    /// </summary>
    private static CynoRo.AdminService.Grpc.DisplayEdid MapDisplay(CynoRo.Nvidia.DisplayEdid display)
    {
        var response = new CynoRo.AdminService.Grpc.DisplayEdid
        {
            DisplayId = display.DisplayId,
            DisplayName = display.DisplayName ?? string.Empty,
            Connection = new CynoRo.AdminService.Grpc.DisplayConnectionState
            {
                IsConnected = display.Connection.IsConnected,
                IsAvailable = display.Connection.IsAvailable,
                IsPhysicallyConnected = display.Connection.IsPhysicallyConnected,
                IsOsVisible = display.Connection.IsOsVisible,
                IsMultiStreamRoot = display.Connection.IsMultiStreamRootNode,
                EdidSource = MapEdidSource(display.Connection.EdidSource),
                IsPrimary = display.Connection.IsPrimary
            },
            ConnectionDescription = display.ConnectionDescription ?? string.Empty,
            DriverVersion = display.DriverVersion ?? string.Empty,
            RawEdid = ByteString.CopyFrom(display.RawEdid),
            IsEdidSupported = display.IsEdidSupported,
            MosaicGroupId = display.MosaicGroupId ?? string.Empty
        };

        var metadata = display.Metadata;
        if (metadata is not null)
        {
            response.Metadata = MapMetadata(metadata);
        }

        var timing = display.CurrentTiming;
        if (timing is not null)
        {
            response.CurrentTiming = MapTiming(timing);
        }

        if (display.AvailableModes is not null)
        {
            response.AvailableModes.AddRange(display.AvailableModes.Select(MapDisplayMode));
        }

        return response;
    }

    /// <summary>
    /// Unknown numeric fields become 0 and an unknown digital flag becomes false, so on the wire an
    /// absent value looks the same as a real zero. PreferredTiming follows the same leave-unset
    /// rule as in MapDisplay.
    /// </summary>
    private static CynoRo.AdminService.Grpc.EdidMetadata MapMetadata(CynoRo.Nvidia.EdidMetadata metadata)
    {
        var response = new CynoRo.AdminService.Grpc.EdidMetadata
        {
            ManufacturerCode = metadata.ManufacturerCode ?? string.Empty,
            ManufacturerId = metadata.ManufacturerId ?? 0,
            ProductCode = metadata.ProductCode ?? 0,
            SerialNumber = metadata.SerialNumber ?? 0,
            ManufactureWeek = metadata.ManufactureWeek ?? 0,
            ManufactureYear = metadata.ManufactureYear ?? 0,
            EdidVersion = metadata.EdidVersion ?? string.Empty,
            IsDigitalDisplay = metadata.IsDigitalDisplay ?? false,
            MonitorName = metadata.MonitorName ?? string.Empty,
            MonitorSerial = metadata.MonitorSerial ?? string.Empty,
            ExtensionCount = metadata.ExtensionCount
        };

        var timing = metadata.PreferredTiming;
        if (timing is not null)
        {
            response.PreferredTiming = MapTiming(timing);
        }

        return response;
    }

    /// <summary>
    /// Negative pixel counts are clamped to 0 before the uint cast, so -1 becomes 0 instead of
    /// wrapping to 4294967295.
    /// </summary>
    private static EdidTiming MapTiming(EdidTimingInfo timing)
    {
        return new EdidTiming
        {
            HorizontalActive = (uint)Math.Max(0, timing.HorizontalActivePixels),
            VerticalActive = (uint)Math.Max(0, timing.VerticalActivePixels),
            PixelClockMhz = timing.PixelClockMHz,
            IsInterlaced = timing.IsInterlaced,
            RefreshRateHz = timing.RefreshRateHz
        };
    }

    /// <summary>
    /// Same clamping as MapTiming; a mode carries no pixel clock.
    /// </summary>
    private static DisplayMode MapDisplayMode(DisplayModeInfo mode)
    {
        return new DisplayMode
        {
            HorizontalActive = (uint)Math.Max(0, mode.HorizontalActivePixels),
            VerticalActive = (uint)Math.Max(0, mode.VerticalActivePixels),
            IsInterlaced = mode.IsInterlaced,
            RefreshRateHz = mode.RefreshRateHz
        };
    }

    /// <summary>
    /// Any source value without its own arm maps to EdidSourceUnknown instead of throwing.
    /// </summary>
    private static CynoRo.AdminService.Grpc.EdidSourceType MapEdidSource(CynoRo.Nvidia.EdidSourceType source) => source switch
    {
        CynoRo.Nvidia.EdidSourceType.Hardware => CynoRo.AdminService.Grpc.EdidSourceType.EdidSourceHardware,
        CynoRo.Nvidia.EdidSourceType.File => CynoRo.AdminService.Grpc.EdidSourceType.EdidSourceFile,
        CynoRo.Nvidia.EdidSourceType.Inf => CynoRo.AdminService.Grpc.EdidSourceType.EdidSourceInf,
        _ => CynoRo.AdminService.Grpc.EdidSourceType.EdidSourceUnknown
    };
}
