/*
 * Immutable records hold a display sync query's result: an availability flag, an optional error,
 * devices, and displays keyed by uint id, plus timing, signal, validation and upstream details.
 */
using System.Collections.Generic;

namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiSyncQueryResult(
    bool NvapiAvailable,
    string? Error,
    IReadOnlyList<NvapiSyncDeviceInfo> Devices,
    IReadOnlyDictionary<uint, NvapiSyncDisplayInfo> DisplaysById);

internal sealed record NvapiSyncTiming(
    int Width,
    int Height,
    double RefreshRateHz,
    bool IsInterlaced);

internal sealed record NvapiSyncIncomingSignalInfo(
    string SignalCode,
    bool IsPresent,
    double FrequencyHz);

/// <summary>
/// Pairs expected and actual timing under one string code.
/// </summary>
internal sealed record NvapiSyncValidationIssueInfo(
    string Code,
    NvapiSyncTiming ExpectedTiming,
    NvapiSyncTiming ActualTiming);

/// <summary>
/// Holds measured and target frequency beside a comparison code.
/// </summary>
internal sealed record NvapiSyncUpstreamInfo(
    string SignalCode,
    bool IsPresent,
    string StatusCode,
    string ComparisonCode,
    double MeasuredFrequencyHz,
    double TargetFrequencyHz);
