/*
 * Contract for persisting the sync configuration. SaveAsync takes the mode already normalized by
 * the caller, separate from the request that holds the other settings.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

public interface IDisplaySyncSettingsStore
{
    Task<StoredSyncConfiguration> ReadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(SyncConfigurationRequest request, string normalizedMode, CancellationToken cancellationToken = default);

    Task<DisplaySyncMutationResult> SetStartupRestoreAsync(bool restoreOnStartup, CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
