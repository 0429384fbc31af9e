/*
 * Deletes the Configuration, Connectivity and ScaleFactors subtrees under the GraphicsDrivers
 * registry key one at a time, logging each deletion. Any access or I/O failure stops the loop and
 * is rethrown as InvalidOperationException naming the subkey.
 */
using Microsoft.Win32;

namespace CynoRo.AdminService.Features.Nvidia;

/// <summary>
/// Deletes the display configuration Windows keeps per set of connected monitors (layout,
/// connectivity and scaling under GraphicsDrivers), so the next start rebuilds it. Windows only.
/// </summary>
public sealed class DisplayConfigurationResetService(ILogger<DisplayConfigurationResetService> logger) : IDisplayConfigurationResetService
{
    private const string GraphicsDriversKeyPath = @"SYSTEM\CurrentControlSet\Control\GraphicsDrivers";
    private static readonly string[] ConfigurationSubKeys = ["Configuration", "Connectivity", "ScaleFactors"];

    public Task ResetAsync(CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("Display configuration reset is supported on Windows only.");
        }

        // Write access is needed to delete children. A missing GraphicsDrivers key fails before
        // anything is deleted.
        using var graphicsDrivers = Registry.LocalMachine.OpenSubKey(GraphicsDriversKeyPath, writable: true)
            ?? throw new InvalidOperationException($"Registry key HKLM\\{GraphicsDriversKeyPath} not found.");
        foreach (var subKey in ConfigurationSubKeys)
        {
            // Cancellation is checked between subkeys, so a cancelled reset can leave earlier
            // subkeys deleted and later ones in place.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A subkey that is already gone is not an error, so running the reset twice
                // succeeds.
                graphicsDrivers.DeleteSubKeyTree(subKey, throwOnMissingSubKey: false);
                logger.LogInformation("Deleted display configuration key {Key}.", subKey);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
            {
                throw new InvalidOperationException($"Failed to delete HKLM\\{GraphicsDriversKeyPath}\\{subKey}: {ex.Message}", ex);
            }
        }

        // All work is synchronous, so the returned task is already complete.
        return Task.CompletedTask;
    }
}
