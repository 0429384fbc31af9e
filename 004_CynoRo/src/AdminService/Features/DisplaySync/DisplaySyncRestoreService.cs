/*
 * At host start, replays the stored sync configuration through the provider when restore is on and
 * a mode is stored; the provider saves it again on success. The store and provider are registered
 * as singletons, so the hosted service and every other consumer share one store and its lock.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

/// <summary>
/// At service start, re-applies the stored sync configuration when restore is on.
/// </summary>
public sealed class DisplaySyncRestoreService(
    IDisplaySyncSettingsStore settingsStore,
    IDisplaySyncProvider displaySyncProvider,
    ILogger<DisplaySyncRestoreService> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            var stored = await settingsStore.ReadAsync(stoppingToken).ConfigureAwait(false);
            // Restore turned off, or no mode saved (as in the empty configuration written by
            // disable), leaves nothing to replay.
            if (!stored.RestoreOnStartup || string.IsNullOrWhiteSpace(stored.Mode))
            {
                return;
            }

            var result = await displaySyncProvider.ApplySyncAsync(
                new SyncConfigurationRequest(stored.Mode, stored.ServerDisplayId, stored.ClientDisplayIds),
                stoppingToken).ConfigureAwait(false);
            if (result.Success)
            {
                logger.LogInformation("Restored {Mode} display sync at startup: {Message}", stored.Mode, result.Message);
            }
            else
            {
                logger.LogError("Restoring {Mode} display sync at startup failed: {Message}", stored.Mode, result.Message);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // Any other failure is logged and swallowed, so a failed restore does not end
            // ExecuteAsync with an exception.
            logger.LogError(ex, "Restoring display sync at startup failed.");
        }
    }
}

public static class DisplaySyncServiceCollectionExtensions
{
    public static IServiceCollection AddDisplaySyncServices(this IServiceCollection services)
    {
        services.AddSingleton<IDisplaySyncSettingsStore, DisplaySyncSettingsStore>();
        services.AddSingleton<IDisplaySyncProvider, DisplaySyncProvider>();
        services.AddHostedService<DisplaySyncRestoreService>();
        return services;
    }
}
