/*
 * Contract for listing Windows services, reading and setting their start type, and starting or
 * stopping them. The start-type query returns a nullable code plus a delayed flag. Start can set a
 * mode, and stop can disable the service.
 */
namespace CynoRo.AdminService.Features.WindowsServices;

public interface IWindowsServiceManager
{
    Task<List<WindowsServiceEntry>> QueryAllServicesAsync(CancellationToken ct = default);

    Task<(int? StartType, bool Delayed)> QueryServiceStartTypeAsync(string serviceName, CancellationToken ct = default);

    Task<bool> ConfigureServiceStartTypeAsync(string serviceName, string startMode, CancellationToken ct = default);

    Task<bool> StartServiceAsync(string serviceName, string? startMode = null, CancellationToken ct = default);

    Task<bool> StopServiceAsync(string serviceName, bool disable = false, CancellationToken ct = default);
}
