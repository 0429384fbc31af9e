/*
 * Contract for reading display sync status and changing it: applying a configuration, setting
 * startup restore and disabling sync. Each change returns a DisplaySyncMutationResult.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

public interface IDisplaySyncProvider
{
    Task<SyncSystemStatus> GetSyncStatusAsync(CancellationToken cancellationToken = default);

    Task<DisplaySyncMutationResult> ApplySyncAsync(SyncConfigurationRequest request, CancellationToken cancellationToken = default);

    Task<DisplaySyncMutationResult> SetStartupRestoreAsync(bool restoreOnStartup, CancellationToken cancellationToken = default);

    Task<DisplaySyncMutationResult> DisableSyncAsync(CancellationToken cancellationToken = default);
}
