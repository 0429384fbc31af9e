/*
 * Immutable records describe display sync state: a system snapshot nests per-display statuses, and
 * separate records carry a configuration request and the outcome of a change.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

public sealed record SyncDisplayStatus(
    string DisplayId,
    string GpuLabel,
    string PortLabel,
    string DisplayName,
    SyncTiming Timing,
    bool IsConnected,
    string? SyncDeviceId,
    string? SyncRoleCode,
    string SyncStateCode,
    IReadOnlyList<SyncValidationIssue> ValidationIssues,
    SyncUpstreamStatus Upstream);

public sealed record SyncSystemStatus(
    bool NvapiAvailable,
    string ActiveSyncModeCode,
    string? SyncSourceCode,
    bool RestoreOnStartup,
    SyncIncomingSignalStatus IncomingSync,
    IReadOnlyList<SyncDeviceStatus> Devices,
    IReadOnlyList<SyncDisplayStatus> Displays,
    IReadOnlyList<SyncWarning> Warnings);

/// <summary>
/// RestoreOnStartup defaults to true when a caller omits it; ServerDisplayId may be null, while
/// ClientDisplayIds may not.
/// </summary>
public sealed record SyncConfigurationRequest(
    string Mode,
    string? ServerDisplayId,
    IReadOnlyList<string> ClientDisplayIds,
    bool RestoreOnStartup = true);

public sealed record DisplaySyncMutationResult(bool Success, string Message);
