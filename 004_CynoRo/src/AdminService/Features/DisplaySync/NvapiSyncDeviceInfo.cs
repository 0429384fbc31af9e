/*
 * Immutable snapshot of one sync device: its ID, index and board ID, mode, source and lock codes
 * as strings, incoming signal details, per-port info, firmware text and error text.
 */
using System.Collections.Generic;

namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiSyncDeviceInfo(
    string DeviceId,
    int DeviceIndex,
    uint BoardId,
    string SyncModeCode,
    string SyncSourceCode,
    string LockStateCode,
    NvapiSyncIncomingSignalInfo IncomingSync,
    IReadOnlyList<NvapiSyncPortInfo> Ports,
    string FirmwareVersion,
    string Error);
