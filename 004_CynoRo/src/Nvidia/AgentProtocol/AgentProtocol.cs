using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// A timing mismatch found when checking the upstream sync signal, pairing the expected timing with
/// the one actually observed under a single code.
/// </summary>
public sealed record NvidiaAgentSyncValidationIssue(
    string Code,
    NvidiaAgentSyncTiming ExpectedTiming,
    NvidiaAgentSyncTiming ActualTiming);

public sealed record NvidiaAgentSyncUpstream(
    string SignalCode,
    bool IsPresent,
    string StatusCode,
    string ComparisonCode,
    double MeasuredFrequencyHz,
    double TargetFrequencyHz);

/// <summary>
/// Error holds the agent-level failure, while each device carries its own Error, so one board can
/// fail without failing the whole report.
/// </summary>
public sealed record NvidiaAgentSyncStatusPayload(
    bool NvapiAvailable,
    string Error,
    IReadOnlyCollection<NvidiaAgentSyncDevice> Devices,
    IReadOnlyCollection<NvidiaAgentSyncDisplay> Displays);

public sealed record NvidiaAgentSyncDevice(
    string DeviceId,
    int DeviceIndex,
    uint BoardId,
    string SyncModeCode,
    string SyncSourceCode,
    string LockStateCode,
    NvidiaAgentSyncIncomingSignal IncomingSync,
    IReadOnlyCollection<NvidiaAgentSyncPort> Ports,
    string FirmwareVersion,
    string Error);

/// <summary>
/// HasError is per port; a device can hold ports both with and without errors.
/// </summary>
public sealed record NvidiaAgentSyncPort(
    int PortIndex,
    string DirectionCode,
    bool HasError);
