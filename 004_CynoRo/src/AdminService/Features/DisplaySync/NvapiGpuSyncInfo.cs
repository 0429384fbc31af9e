/*
 * Immutable snapshot of one physical GPU's sync flags and error text.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiGpuSyncInfo(
    nint PhysicalGpuHandle,
    bool IsSynced,
    bool IsSyncSignalAvailable,
    string Error);
