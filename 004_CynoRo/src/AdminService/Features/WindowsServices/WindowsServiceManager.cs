/*
 * Runs each blocking operation on the thread pool. List and query methods catch and log
 * everything. Actions go through TryRun, which turns any exception into false. Start modes are
 * written straight to the service's registry key before a start or stop, so the new start type
 * holds even if the status wait then fails.
 */
using System.ServiceProcess;
using Microsoft.Win32;

namespace CynoRo.AdminService.Features.WindowsServices;

/// <summary>
/// Lists, starts and stops services through the service control manager, and reads and writes
/// their start type in the registry (Start: 2 automatic, 3 manual, 4 disabled; DelayedAutostart).
/// Start modes are "auto", "delayed-auto", "manual" and "disabled". Failures, including the
/// absence of a service control manager on other systems, are logged and answered with false,
/// an empty list or no start type.
/// </summary>
public sealed class WindowsServiceManager(ILogger<WindowsServiceManager> logger) : IWindowsServiceManager
{
    /// <summary>
    /// WaitForStatus throws after this span. TryRun reports false, though the service may still
    /// reach the state later.
    /// </summary>
    private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// The trailing backslash lets a service name be appended directly.
    /// </summary>
    private const string ServicesKeyPath = @"SYSTEM\CurrentControlSet\Services\";
    private readonly ILogger<WindowsServiceManager> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public Task<List<WindowsServiceEntry>> QueryAllServicesAsync(CancellationToken ct = default)
    {
        // The token only cancels the task before it starts. Once running, the work is not
        // interrupted.
        return Task.Run(() =>
        {
            var result = new List<WindowsServiceEntry>();
            try
            {
                EnsureWindows();
                foreach (var service in ServiceController.GetServices())
                {
                    using (service)
                    {
                        // Each service costs one registry read. A service whose key lacks a Start
                        // value is listed with a null start type.
                        var (startType, delayed) = ReadStartType(service.ServiceName);
                        result.Add(new WindowsServiceEntry(service.ServiceName, service.DisplayName, service.Status.ToString(), startType, delayed));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to query services.");
            }
            return result;
        }, ct);
    }

    public Task<(int? StartType, bool Delayed)> QueryServiceStartTypeAsync(string serviceName, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            try
            {
                EnsureWindows();
                return ReadStartType(serviceName);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to query start type of service {ServiceName}.", serviceName);
                // A failure answers the same as a missing Start value: (null, false).
                return ((int?)null, false);
            }
        }, ct);
    }

    public Task<bool> ConfigureServiceStartTypeAsync(string serviceName, string startMode, CancellationToken ct = default)
    {
        return Task.Run(() => TryRun(serviceName, "configure", () => WriteStartType(serviceName, startMode)), ct);
    }

    public Task<bool> StartServiceAsync(string serviceName, string? startMode = null, CancellationToken ct = default)
    {
        return Task.Run(() => TryRun(serviceName, "start", () =>
        {
            // The start type is written first, so giving a non-disabled mode lets a disabled
            // service start. If the write throws, the service is not started.
            if (startMode is not null)
            {
                WriteStartType(serviceName, startMode);
            }

            using var service = new ServiceController(serviceName);
            // An already running service counts as success with nothing done.
            if (service.Status != ServiceControllerStatus.Running)
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            }
        }), ct);
    }

    public Task<bool> StopServiceAsync(string serviceName, bool disable = false, CancellationToken ct = default)
    {
        return Task.Run(() => TryRun(serviceName, "stop", () =>
        {
            if (disable)
            {
                WriteStartType(serviceName, "disabled");
            }

            using var service = new ServiceController(serviceName);
            // An already stopped service counts as success with nothing done.
            if (service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }
        }), ct);
    }

    /// <summary>
    /// Every exception, including the platform check, is logged with the operation verb and becomes
    /// false.
    /// </summary>
    private bool TryRun(string serviceName, string operation, Action action)
    {
        try
        {
            EnsureWindows();
            action();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to {Operation} service {ServiceName}.", operation, serviceName);
            return false;
        }
    }

    private static void EnsureWindows()
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("Windows services exist on Windows only.");
        }
    }

    private static (int? StartType, bool Delayed) ReadStartType(string serviceName)
    {
        // A missing key gives null, and a Start value that is not a DWORD fails the int pattern.
        // Both return (null, false).
        using var key = Registry.LocalMachine.OpenSubKey(ServicesKeyPath + serviceName);
        if (key?.GetValue("Start") is not int startType)
        {
            return (null, false);
        }

        // A missing DelayedAutostart value, or one of 0, reads as not delayed.
        return (startType, key.GetValue("DelayedAutostart") is int delayed && delayed != 0);
    }

    private static void WriteStartType(string serviceName, string startMode)
    {
        // Case and surrounding spaces are ignored, so " Delayed-Auto " gives (2, 1). An unknown
        // mode throws before the registry is opened.
        var (startType, delayed) = startMode.Trim().ToLowerInvariant() switch
        {
            "auto" => (2, 0),
            "delayed-auto" => (2, 1),
            "manual" => (3, 0),
            "disabled" => (4, 0),
            _ => throw new ArgumentException($"Unknown start mode '{startMode}'.", nameof(startMode)),
        };

        using var key = Registry.LocalMachine.OpenSubKey(ServicesKeyPath + serviceName, writable: true)
            ?? throw new InvalidOperationException($"Service '{serviceName}' not found.");
        key.SetValue("Start", startType, RegistryValueKind.DWord);
        // DelayedAutostart is always written, 0 for other modes, so switching from delayed-auto to
        // auto clears the flag.
        key.SetValue("DelayedAutostart", delayed, RegistryValueKind.DWord);
    }
}
