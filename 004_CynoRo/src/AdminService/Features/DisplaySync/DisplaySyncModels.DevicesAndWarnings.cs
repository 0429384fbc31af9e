/*
 * Positional records holding display-sync state as plain values: device status with its ports,
 * upstream signal frequencies, and warnings that name displays and devices by id.
 */
using System.Collections.Generic;

namespace CynoRo.AdminService.Features.DisplaySync;

public sealed record SyncUpstreamStatus(
    string SignalCode,
    bool IsPresent,
    string StatusCode,
    string ComparisonCode,
    double MeasuredFrequencyHz,
    double TargetFrequencyHz);

/// <summary>
/// Record equality compares the list members by reference, so two warnings with equal but separate
/// lists are not equal.
/// </summary>
public sealed record SyncWarning(
    string Code,
    string SeverityCode,
    IReadOnlyList<string> DisplayIds,
    IReadOnlyList<string> DeviceIds,
    IReadOnlyList<SyncTiming> Timings);

public sealed record SyncPortStatus(
    int PortIndex,
    string DirectionCode,
    bool HasError);

public sealed record SyncDeviceStatus(
    string DeviceId,
    int DeviceIndex,
    uint BoardId,
    string SyncModeCode,
    string SyncSourceCode,
    string LockStateCode,
    SyncIncomingSignalStatus IncomingSync,
    IReadOnlyList<SyncPortStatus> Ports,
    string FirmwareVersion);
