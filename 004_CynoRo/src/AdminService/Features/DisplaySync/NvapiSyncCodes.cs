/*
 * Lowercase string codes grouped by prefix, used to describe sync modes, sources, lock states,
 * signals, roles, display states, port directions, validation results, upstream checks and warning
 * severities. Several values repeat across groups, so a code only has meaning inside its own
 * group.
 */
namespace CynoRo.AdminService.Features.DisplaySync;

internal static class NvapiSyncCodes
{
    /// <summary>
    /// SyncModeOff and LockStateOff share the value "off", so a mode code cannot be told apart from
    /// a lock state by value alone.
    /// </summary>
    public const string SyncModeOff = "off";
    public const string SyncModeFrameLock = "framelock";
    public const string SyncModeGenlock = "genlock";
    public const string SyncModeActive = "active";

    /// <summary>
    /// "none" appears in the source, signal and role groups.
    /// </summary>
    public const string SyncSourceNone = "none";
    public const string SyncSourceVsync = "vsync";
    public const string SyncSourceHouseSync = "house_sync";
    public const string SyncSourceUnknown = "unknown";

    public const string LockStateOff = "off";
    public const string LockStateLocked = "locked";
    public const string LockStateSignalPresent = "signal_present";
    public const string LockStateUnlocked = "unlocked";

    public const string SignalNone = "none";
    public const string SignalFrameLock = "framelock";
    public const string SignalHouseSync = "house_sync";

    public const string SyncRoleNone = "none";
    public const string SyncRoleServer = "server";
    public const string SyncRoleClient = "client";

    public const string DisplayStateReady = "ready";
    public const string DisplayStateServer = "server";
    public const string DisplayStateClient = "client";
    public const string DisplayStateUnsynced = "unsynced";
    public const string DisplayStateDisconnected = "disconnected";
    public const string DisplayStateNoSyncDevice = "no_sync_device";
    public const string DisplayStateMissingTiming = "missing_timing";

    public const string PortDirectionInput = "input";
    public const string PortDirectionOutput = "output";
    public const string PortDirectionUnused = "unused";

    /// <summary>
    /// These two codes match DisplayStateDisconnected and DisplayStateMissingTiming.
    /// </summary>
    public const string ValidationDisconnected = "disconnected";
    public const string ValidationMissingTiming = "missing_timing";

    /// <summary>
    /// UpstreamStatusLocked and UpstreamStatusUnlocked share their values with the lock-state
    /// codes.
    /// </summary>
    public const string UpstreamStatusUnavailable = "unavailable";
    public const string UpstreamStatusNoTiming = "no_timing";
    public const string UpstreamStatusLocked = "locked";
    public const string UpstreamStatusUnlocked = "unlocked";

    public const string UpstreamComparisonNotApplicable = "not_applicable";
    public const string UpstreamComparisonMatch = "match";
    public const string UpstreamComparisonMismatch = "mismatch";

    public const string WarningSeverityInfo = "info";
    public const string WarningSeverityWarning = "warning";
}
