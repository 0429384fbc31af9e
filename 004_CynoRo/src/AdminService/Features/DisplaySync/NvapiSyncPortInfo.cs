/*
 * Immutable record of one sync port: its index, direction code and error flag.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiSyncPortInfo(
    int PortIndex,
    string DirectionCode,
    bool HasError);
