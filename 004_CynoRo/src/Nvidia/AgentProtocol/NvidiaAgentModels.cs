/*
 * Immutable positional records that hold display and sync data, each nesting other records for
 * timing, connection, metadata and upstream details.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public sealed record NvidiaAgentSyncDisplay(
    uint DisplayId,
    string SyncRoleCode,
    string SyncStateCode,
    NvidiaAgentSyncTiming Timing,
    IReadOnlyCollection<NvidiaAgentSyncValidationIssue> ValidationIssues,
    NvidiaAgentSyncUpstream Upstream,
    string DeviceId
);

/// <summary>
/// DisplayId is a string here but a uint in the sync record; IsEdidSupported defaults to true, and
/// the trailing optional members default to null.
/// </summary>
public sealed record NvidiaAgentDisplay(
    string DisplayId,
    string DisplayName,
    string ConnectionDescription,
    string RawEdid,
    NvidiaAgentDisplayConnection Connection,
    NvidiaAgentMetadata Metadata,
    bool IsEdidSupported = true,
    NvidiaAgentTiming? CurrentTiming = null,
    IReadOnlyCollection<NvidiaAgentDisplayMode>? AvailableModes = null,
    string? DriverVersion = null,
    string? MosaicGroupId = null
);

/// <summary>
/// Each visibility state is its own flag; IsPrimary defaults to false and EdidSource to null.
/// </summary>
public sealed record NvidiaAgentDisplayConnection(
    bool IsConnected,
    bool IsAvailable,
    bool IsPhysicallyConnected,
    bool IsOsVisible,
    bool IsMultiStreamRoot,
    string? EdidSource = null,
    bool IsPrimary = false
);
