/*
 * Immutable record of a physical GPU handle, its connector text and sync flag.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiTopologyGpu(
    nint PhysicalGpuHandle,
    string Connector,
    bool IsSynced);
