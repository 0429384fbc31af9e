/*
 * Immutable records hold display sync status parts, and DisplaySyncGrpcService copies them field
 * by field into protobuf messages.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

public sealed record SyncTiming(
    int Width,
    int Height,
    double RefreshRateHz,
    bool IsInterlaced);

public sealed record SyncIncomingSignalStatus(
    string SignalCode,
    bool IsPresent,
    double FrequencyHz);

public sealed record SyncValidationIssue(
    string Code,
    SyncTiming? ExpectedTiming,
    SyncTiming? ActualTiming);
