/*
 * Builds the display sync status from three sources, and applies or removes sync while keeping the
 * settings store in step. The device and display query comes from the agent client, or from
 * NvapiSyncDirect.QueryStatus when the agent returns null. It is joined with the EDID display list
 * by parsed display id, then combined with the stored restore flag and the derived warnings.
 * Changes go through ChangeAsync, which probes the agent and otherwise falls back to direct NVAPI.
 * Only a successful change saves (apply) or clears (disable) the stored configuration that
 * DisplaySyncRestoreService later replays.
 */
using System.Globalization;
using CynoRo.AdminService.Features.Nvidia;
using CynoRo.Nvidia;
using static CynoRo.AdminService.Features.DisplaySync.NvapiSyncCodes;

namespace CynoRo.AdminService.Features.DisplaySync;

/// <summary>
/// Reads and changes display sync through the NVIDIA agent; when the agent gives no answer, NVAPI
/// is called directly in this process. Display ids are the ids ListDisplays gives, the NVAPI
/// display id as hex (8 digits). Labels, names, timings and connection come from the display list.
/// </summary>
public sealed class DisplaySyncProvider(
    NvidiaAgentClient agentClient,
    INvidiaProvider nvidiaProvider,
    IDisplaySyncSettingsStore settingsStore,
    ILogger<DisplaySyncProvider> logger) : IDisplaySyncProvider
{
    /// <summary>
    /// Largest gap, in hertz, between the incoming sync frequency and a display's refresh rate that
    /// still counts as a match. For example, 59.94 against 59.94 matches, but 60.00 against 59.94
    /// (0.06 apart) does not.
    /// </summary>
    private const double FrequencyToleranceHz = 0.01;

    public async Task<SyncSystemStatus> GetSyncStatusAsync(CancellationToken cancellationToken = default)
    {
        var query = await agentClient.GetSyncStatusAsync(cancellationToken).ConfigureAwait(false) ?? NvapiSyncDirect.QueryStatus();
        var displays = await nvidiaProvider.GetDisplayEdidsAsync(cancellationToken).ConfigureAwait(false);
        var stored = await settingsStore.ReadAsync(cancellationToken).ConfigureAwait(false);

        var devices = query.Devices.Select(MapDevice).ToArray();
        // The first device whose mode is not off supplies the system-wide mode and source. With no
        // such device, both report as off and none.
        var activeDevice = devices.FirstOrDefault(device => device.SyncModeCode != SyncModeOff);
        // Prefers the first signal that is present. Failing that, it takes the first device's
        // signal that exists at all, present or not.
        var incomingSync = devices.Select(device => device.IncomingSync).FirstOrDefault(signal => signal is { IsPresent: true })
            ?? devices.Select(device => device.IncomingSync).FirstOrDefault(signal => signal is not null);
        var syncDisplays = displays.Select(display => MapDisplay(display, query, devices)).ToArray();

        return new SyncSystemStatus(
            query.NvapiAvailable,
            activeDevice?.SyncModeCode ?? SyncModeOff,
            activeDevice?.SyncSourceCode ?? SyncSourceNone,
            stored.RestoreOnStartup,
            incomingSync!,
            devices,
            syncDisplays,
            BuildWarnings(query, syncDisplays));
    }

    public async Task<DisplaySyncMutationResult> ApplySyncAsync(SyncConfigurationRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The mode is trimmed and lower-cased, and a null mode becomes empty; this normalized
        // value is what gets applied and saved.
        var mode = request.Mode?.Trim().ToLowerInvariant() ?? string.Empty;
        uint? serverDisplayId = string.IsNullOrWhiteSpace(request.ServerDisplayId) ? null : ParseDisplayId(request.ServerDisplayId);
        // Blank client ids are dropped. Any id that does not parse throws here, before the agent
        // or NVAPI is touched.
        var clientDisplayIds = request.ClientDisplayIds.Where(id => !string.IsNullOrWhiteSpace(id)).Select(ParseDisplayId).ToArray();

        var result = await ChangeAsync(
            () => agentClient.ApplySyncAsync(mode, serverDisplayId, clientDisplayIds, cancellationToken),
            () => NvapiSyncDirect.ApplySync(mode, serverDisplayId, clientDisplayIds),
            cancellationToken).ConfigureAwait(false);

        // The store changes only after success, so a failed attempt leaves the previous
        // configuration in place for restore.
        if (result.Success)
        {
            await settingsStore.SaveAsync(request, mode, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    public Task<DisplaySyncMutationResult> SetStartupRestoreAsync(bool restoreOnStartup, CancellationToken cancellationToken = default)
    {
        return settingsStore.SetStartupRestoreAsync(restoreOnStartup, cancellationToken);
    }

    public async Task<DisplaySyncMutationResult> DisableSyncAsync(CancellationToken cancellationToken = default)
    {
        var result = await ChangeAsync(
            () => agentClient.DisableSyncAsync(cancellationToken),
            NvapiSyncDirect.DisableSync,
            cancellationToken).ConfigureAwait(false);

        // Clearing writes the empty configuration, which also turns startup restore off.
        if (result.Success)
        {
            await settingsStore.ClearAsync(cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// The agent is asked for its sync status first: no answer means no agent, and the change is
    /// made through NVAPI directly.
    /// </summary>
    private async Task<DisplaySyncMutationResult> ChangeAsync(Func<Task<string>> viaAgent, Func<NvapiSyncMutationResult> direct, CancellationToken cancellationToken)
    {
        // The status call serves only as a presence check. A non-null answer routes the change to
        // the agent, and the agent's reply string becomes the message of a result marked
        // successful.
        if (await agentClient.GetSyncStatusAsync(cancellationToken).ConfigureAwait(false) is not null)
        {
            return new DisplaySyncMutationResult(true, await viaAgent().ConfigureAwait(false));
        }

        logger.LogWarning("NVIDIA agent gave no answer; changing display sync through NVAPI directly.");
        // Runs synchronously on the calling thread, and its own Success flag and message are
        // passed through unchanged.
        var result = direct();
        return new DisplaySyncMutationResult(result.Success, result.Message);
    }

    /// <summary>
    /// Accepts the hex form ListDisplays gives, with or without a 0x prefix; AllowHexSpecifier
    /// alone rejects the prefix. For example, " 0x0000A1B2 " is trimmed, loses its prefix and
    /// parses to 41394. More than 8 hex digits overflows uint and throws ArgumentException.
    /// </summary>
    private static uint ParseDisplayId(string displayId)
    {
        var text = displayId.Trim();
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            text = text[2..];
        }

        return uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var id)
            ? id
            : throw new ArgumentException($"Display id '{displayId}' is not a display id ListDisplays gives.", nameof(displayId));
    }

    private static SyncDeviceStatus MapDevice(NvapiSyncDeviceInfo device) => new(
        device.DeviceId,
        device.DeviceIndex,
        device.BoardId,
        device.SyncModeCode,
        device.SyncSourceCode,
        device.LockStateCode,
        device.IncomingSync is { } signal ? new SyncIncomingSignalStatus(signal.SignalCode, signal.IsPresent, signal.FrequencyHz) : null!,
        device.Ports.Select(port => new SyncPortStatus(port.PortIndex, port.DirectionCode, port.HasError)).ToArray(),
        device.FirmwareVersion);

    private static SyncDisplayStatus MapDisplay(DisplayEdid display, NvapiSyncQueryResult query, IReadOnlyList<SyncDeviceStatus> devices)
    {
        // A display without a current timing keeps a null timing, which decides both its state and
        // its validation issue below.
        var timing = display.CurrentTiming is { } current
            ? new SyncTiming(current.HorizontalActivePixels, current.VerticalActivePixels, current.RefreshRateHz, current.IsInterlaced)
            : null;
        NvapiSyncDisplayInfo? info = null;
        // The list's id is parsed as bare hex, with no prefix stripping. An id that fails to parse
        // leaves info null, so the display reads as having no sync device.
        if (uint.TryParse(display.DisplayId, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var id))
        {
            query.DisplaysById.TryGetValue(id, out info);
        }

        var device = info is null ? null : devices.FirstOrDefault(candidate => candidate.DeviceId == info.DeviceId);
        var connected = display.Connection.IsConnected;
        // Checks run in order. A disconnected display reports disconnected even when a board
        // claims it, and a connected display without a board reports that before any missing
        // timing.
        var stateCode = !connected ? DisplayStateDisconnected
            : info is null ? DisplayStateNoSyncDevice
            : timing is null ? DisplayStateMissingTiming
            : info.SyncStateCode;
        // Only disconnection or a missing timing produces an issue. A display never gets both,
        // because a disconnected one stops at the first case.
        SyncValidationIssue[] issues = !connected ? [new(ValidationDisconnected, null, null)]
            : timing is null ? [new(ValidationMissingTiming, null, null)]
            : [];

        // The connector description reads "<GPU>/<port>"; without a '/', it names the GPU only.
        var description = display.ConnectionDescription ?? string.Empty;
        // Splits at the last slash, so "GPU 0/DP-1" gives the GPU label "GPU 0" and the port label
        // "DP-1". With no slash, the port label falls back to the display name, then to the id.
        var slash = description.LastIndexOf('/');
        var gpuLabel = slash < 0 ? description : description[..slash].Trim();
        var portLabel = slash < 0 ? display.DisplayName ?? display.DisplayId : description[(slash + 1)..].Trim();

        return new SyncDisplayStatus(
            display.DisplayId,
            gpuLabel,
            portLabel,
            display.DisplayName!,
            timing!,
            connected,
            info?.DeviceId ?? string.Empty,
            info?.SyncRoleCode ?? SyncRoleNone,
            stateCode,
            issues,
            device is null ? null! : BuildUpstream(device, timing));
    }

    private static SyncUpstreamStatus BuildUpstream(SyncDeviceStatus device, SyncTiming? timing)
    {
        var signal = device.IncomingSync;
        var present = signal is { IsPresent: true };
        // The status is decided in order: no present signal means unavailable, then a missing
        // timing, then the board's lock state decides locked or unlocked.
        var statusCode = !present ? UpstreamStatusUnavailable
            : timing is null ? UpstreamStatusNoTiming
            : device.LockStateCode == LockStateLocked ? UpstreamStatusLocked
            : UpstreamStatusUnlocked;
        // Frequencies are compared only when the signal is present and the timing is known, using
        // FrequencyToleranceHz as the bound.
        var comparisonCode = !present || timing is null ? UpstreamComparisonNotApplicable
            : Math.Abs(signal!.FrequencyHz - timing.RefreshRateHz) <= FrequencyToleranceHz ? UpstreamComparisonMatch
            : UpstreamComparisonMismatch;

        return new SyncUpstreamStatus(signal?.SignalCode ?? SignalNone, present, statusCode, comparisonCode, signal?.FrequencyHz ?? 0, timing?.RefreshRateHz ?? 0);
    }

    private static List<SyncWarning> BuildWarnings(NvapiSyncQueryResult query, IReadOnlyList<SyncDisplayStatus> displays)
    {
        var warnings = new List<SyncWarning>();
        if (!query.NvapiAvailable)
        {
            warnings.Add(new SyncWarning("nvapi_unavailable", WarningSeverityInfo, [], [], []));
        }

        foreach (var device in query.Devices.Where(device => !string.IsNullOrWhiteSpace(device.Error)))
        {
            warnings.Add(new SyncWarning("device_error", WarningSeverityWarning, [], [device.DeviceId], []));
        }

        // Displays synced by one board must share one refresh rate.
        foreach (var group in displays
                     .Where(display => display.SyncStateCode is DisplayStateServer or DisplayStateClient && display.Timing is not null)
                     .GroupBy(display => display.SyncDeviceId))
        {
            // Timings count as the same when their refresh rates round to the same hundredth and
            // they agree on interlacing. For example, 59.941 and 59.939 both round to 59.94, while
            // 59.94 and 60.00 give two entries and raise timing_mismatch.
            var timings = group.Select(display => display.Timing).DistinctBy(timing => (Math.Round(timing.RefreshRateHz, 2), timing.IsInterlaced)).ToArray();
            if (timings.Length > 1)
            {
                warnings.Add(new SyncWarning("timing_mismatch", WarningSeverityWarning, group.Select(display => display.DisplayId).ToArray(), [group.Key], timings));
            }
        }

        // Every display whose upstream frequency mismatches goes into one shared warning, not one
        // warning per display.
        var mismatched = displays.Where(display => display.Upstream?.ComparisonCode == UpstreamComparisonMismatch).ToArray();
        if (mismatched.Length > 0)
        {
            warnings.Add(new SyncWarning("upstream_mismatch", WarningSeverityWarning, mismatched.Select(display => display.DisplayId).ToArray(), [], mismatched.Select(display => display.Timing).Distinct().ToArray()));
        }

        return warnings;
    }
}
