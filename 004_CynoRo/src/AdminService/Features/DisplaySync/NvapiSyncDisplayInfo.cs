/*
 * Immutable record linking a display ID to its sync role and state codes and a device ID string.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiSyncDisplayInfo(
    uint DisplayId,
    string SyncRoleCode,
    string SyncStateCode,
    string DeviceId);
