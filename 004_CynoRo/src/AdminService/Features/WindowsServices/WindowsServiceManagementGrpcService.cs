/*
 * Translates gRPC calls into IWindowsServiceManager calls. It converts between the protobuf
 * ServiceStartMode enum and the manager's start-mode strings in both directions. Each call that
 * names a service rejects a blank name with InvalidArgument first. Failed actions come back as
 * Success false. Only a start type that cannot be read gives NotFound.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using CynoRo.AdminService.Grpc;

namespace CynoRo.AdminService.Features.WindowsServices;

/// <summary>
/// Exposes IWindowsServiceManager over gRPC. Start modes map to the manager's "auto",
/// "delayed-auto", "manual" and "disabled"; a StartService request without a start mode leaves the
/// start type as it is.
/// </summary>
public sealed class WindowsServiceManagementGrpcService(IWindowsServiceManager serviceManager)
    : WindowsServiceManagementService.WindowsServiceManagementServiceBase
{
    private readonly IWindowsServiceManager _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));

    public override async Task<QueryAllServicesResponse> QueryAllServices(Empty request, ServerCallContext context)
    {
        var services = await _serviceManager.QueryAllServicesAsync(context.CancellationToken).ConfigureAwait(false);
        var response = new QueryAllServicesResponse();
        // Protobuf string setters reject null, so a missing display name is sent as "".
        response.Services.AddRange(services.Select(service => new WindowsService
        {
            ServiceName = service.ServiceName,
            DisplayName = service.DisplayName ?? string.Empty,
            Status = service.Status,
            StartMode = ToStartMode(service.StartType, service.Delayed),
        }));
        return response;
    }

    public override async Task<QueryServiceStartTypeResponse> QueryServiceStartType(QueryServiceStartTypeRequest request, ServerCallContext context)
    {
        var (startType, delayed) = await _serviceManager.QueryServiceStartTypeAsync(RequireName(request.ServiceName), context.CancellationToken).ConfigureAwait(false);
        // QueryAllServices reports an unreadable start type as Auto, but this call answers
        // NotFound instead.
        if (startType is null)
        {
            throw new RpcException(new Status(StatusCode.NotFound, $"Start type of service '{request.ServiceName}' could not be read."));
        }

        return new QueryServiceStartTypeResponse { StartMode = ToStartMode(startType, delayed) };
    }

    public override async Task<ConfigureServiceStartTypeResponse> ConfigureServiceStartType(ConfigureServiceStartTypeRequest request, ServerCallContext context)
    {
        // Any enum value not matched by ToManagerStartMode, Auto included, becomes "auto".
        var success = await _serviceManager.ConfigureServiceStartTypeAsync(RequireName(request.ServiceName), ToManagerStartMode(request.StartMode), context.CancellationToken).ConfigureAwait(false);
        return new ConfigureServiceStartTypeResponse { Success = success };
    }

    public override async Task<StartServiceResponse> StartService(StartServiceRequest request, ServerCallContext context)
    {
        // HasStartMode tells an unset optional field from one set to its default. Only an unset
        // field gives null, which keeps the current start type.
        var startMode = request.HasStartMode ? ToManagerStartMode(request.StartMode) : null;
        var success = await _serviceManager.StartServiceAsync(RequireName(request.ServiceName), startMode, context.CancellationToken).ConfigureAwait(false);
        return new StartServiceResponse { Success = success };
    }

    public override async Task<StopServiceResponse> StopService(StopServiceRequest request, ServerCallContext context)
    {
        // When Disable is set, the manager writes the disabled start type before stopping.
        var success = await _serviceManager.StopServiceAsync(RequireName(request.ServiceName), request.Disable, context.CancellationToken).ConfigureAwait(false);
        return new StopServiceResponse { Success = success };
    }

    private static string RequireName(string serviceName)
    {
        if (string.IsNullOrWhiteSpace(serviceName))
            throw new RpcException(new Status(StatusCode.InvalidArgument, "service_name must not be empty."));
        return serviceName;
    }

    /// <summary>
    /// Maps the three named modes explicitly and sends every other value to "auto".
    /// </summary>
    private static string ToManagerStartMode(ServiceStartMode mode) => mode switch
    {
        ServiceStartMode.AutoDelayed => "delayed-auto",
        ServiceStartMode.Manual => "manual",
        ServiceStartMode.Disabled => "disabled",
        _ => "auto",
    };

    // Boot and system start values (0, 1) also start without a user, so they read as Auto.
    private static ServiceStartMode ToStartMode(int? startType, bool delayed) => startType switch
    {
        3 => ServiceStartMode.Manual,
        4 => ServiceStartMode.Disabled,
        2 when delayed => ServiceStartMode.AutoDelayed,
        _ => ServiceStartMode.Auto,
    };
}
