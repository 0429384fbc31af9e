/*
 * Small immutable records for topology displays, mutation outcomes and sync device handle
 * enumeration, each pairing a success flag with data or a message.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiTopologyDisplay(uint DisplayId, bool IsMasterable, string SyncRoleCode, string SyncStateCode);

internal sealed record NvapiSyncMutationResult(bool Success, string Message);

internal sealed record EnumerateSyncDeviceHandlesResult(
    bool Success,
    IReadOnlyList<nint> Handles,
    string Error);
