/*
 * Fetches NVIDIA display and sync status from a local gRPC admin service and turns it into
 * overlay-ready display records. GetDisplays and GetIncomingSyncLabel share one snapshot, cached
 * for 30 seconds in static fields. Before a refresh, QueryEnginePlaybackActive (checked at most
 * every 2 seconds) looks for a visible window owned by a process named Rx; if one exists, the old
 * data is kept instead of polling. QuerySnapshot tries each endpoint in turn, and ParseDisplays
 * filters, sizes and merges mosaic displays. Any fetch failure falls back to the last snapshot or
 * an empty one.
 */
using System.Diagnostics;
using System.Globalization;
using Grpc.Net.Client;
using Google.Protobuf.WellKnownTypes;
using LibCommon;
using CynoRo.AdminService.Grpc;

namespace Overlay;

public static class NvidiaStatusClient
{
    /// <summary>
    /// Last good snapshot and its store time; only a successful QuerySnapshot updates them, so
    /// after a failure the next call retries.
    /// </summary>
    private static OverlayDisplaySnapshot? _cache;
    private static DateTime _cacheTime = DateTime.MinValue;
    /// <summary>
    /// Cached Rx-window result; _lastLoggedEnginePlaybackActive starts null, so the first result is
    /// always logged.
    /// </summary>
    private static bool _enginePlaybackActive;
    private static bool? _lastLoggedEnginePlaybackActive;
    private static DateTime _enginePlaybackCheckTime = DateTime.MinValue;
    private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan EnginePlaybackCheckCacheDuration = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Each gRPC call gets its own deadline, so one endpoint can take up to twice this.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);

    static NvidiaStatusClient()
    {
        AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
    }

    public static List<NvidiaDisplayInfo> GetDisplays()
    {
        return GetSnapshot().Displays;
    }

    public static string? GetIncomingSyncLabel()
    {
        return GetSnapshot().IncomingSyncLabel;
    }

    /// <summary>
    /// Goes through the same 2-second throttle as snapshot refreshes.
    /// </summary>
    public static bool IsEnginePlaybackActive()
    {
        return QueryEnginePlaybackActive();
    }

    /// <summary>
    /// A snapshot younger than 30 s is returned without any check. Otherwise the Rx check can skip
    /// polling, and a failed query logs and falls back; neither path touches _cacheTime.
    /// </summary>
    private static OverlayDisplaySnapshot GetSnapshot()
    {
        if (_cache is not null && DateTime.UtcNow - _cacheTime < CacheDuration)
        {
            return _cache;
        }

        if (QueryEnginePlaybackActive())
        {
            Logger.LogInfo("Skipping NVIDIA status polling because an RX output window is active.");
            return _cache ?? new OverlayDisplaySnapshot();
        }

        try
        {
            var snapshot = QuerySnapshot();
            _cache = snapshot;
            _cacheTime = DateTime.UtcNow;
            return snapshot;
        }
        catch (Exception ex)
        {
            Logger.LogDebug("Failed to fetch EDID status: " + ex.Message);
            return _cache ?? new OverlayDisplaySnapshot();
        }
    }

    /// <summary>
    /// The check time is stamped before the check, so a failing check is also not repeated within 2
    /// seconds.
    /// </summary>
    private static bool QueryEnginePlaybackActive()
    {
        if (DateTime.UtcNow - _enginePlaybackCheckTime < EnginePlaybackCheckCacheDuration)
        {
            return _enginePlaybackActive;
        }

        _enginePlaybackCheckTime = DateTime.UtcNow;

        try
        {
            _enginePlaybackActive = HasVisibleRxWindow();
            if (_lastLoggedEnginePlaybackActive != _enginePlaybackActive)
            {
                Logger.LogInfo($"RX playback window check result changed: skip NVIDIA polling={_enginePlaybackActive}");
                _lastLoggedEnginePlaybackActive = _enginePlaybackActive;
            }
        }
        catch (Exception ex)
        {
            // Fail open: if the RX window check fails, NVIDIA status polling continues.
            _enginePlaybackActive = false;
            Logger.LogInfo("Failed to check RX playback window status: " + ex.Message);
        }

        return _enginePlaybackActive;
    }

    private static bool HasVisibleRxWindow()
    {
        bool hasRxWindow = false;
        // Returning false from the callback stops EnumWindows at the first match; the lParam is
        // unused.
        NativeMethods.EnumWindows((hWnd, _) =>
        {
            if (!NativeMethods.IsWindowVisible(hWnd))
                return true;

            // Windows whose owner process id comes back as 0 are skipped.
            NativeMethods.GetWindowThreadProcessId(hWnd, out uint processId);
            if (processId == 0)
                return true;

            try
            {
                using var process = Process.GetProcessById((int)processId);
                // ProcessName has no extension, so this matches Rx.exe in any letter case.
                if (string.Equals(process.ProcessName, "Rx", StringComparison.OrdinalIgnoreCase))
                {
                    hasRxWindow = true;
                    return false;
                }
            }
            catch (ArgumentException)
            {
                // Process exited while enumerating.
            }
            catch (InvalidOperationException)
            {
                // Process handle is no longer available.
            }

            return true;
        }, nint.Zero);

        return hasRxWindow;
    }

    /// <summary>
    /// Tries endpoints in order and returns the first full answer. A failed ListDisplays moves on
    /// to the next address, while a failed sync call only drops the sync flags and label. If every
    /// endpoint fails, the last error is rethrown for GetSnapshot to log.
    /// </summary>
    private static OverlayDisplaySnapshot QuerySnapshot()
    {
        Exception? lastException = null;

        foreach (string address in GetAdminServiceAddresses())
        {
            try
            {
                // Each refresh builds and disposes its own channel.
                using var channel = GrpcChannel.ForAddress(address);
                var client = new NvidiaService.NvidiaServiceClient(channel);
                var syncClient = new DisplaySyncService.DisplaySyncServiceClient(channel);
                var response = client.ListDisplays(new Empty(), deadline: DateTime.UtcNow.Add(RequestTimeout));
                SyncSystemStatus? syncStatus = null;

                try
                {
                    syncStatus = syncClient.GetSyncStatus(new Empty(), deadline: DateTime.UtcNow.Add(RequestTimeout));
                }
                catch (Exception ex)
                {
                    Logger.LogDebug("Failed to fetch NVIDIA sync status: " + ex.Message);
                }

                return new OverlayDisplaySnapshot
                {
                    Displays = ParseDisplays(response, syncStatus is null ? new HashSet<string>(StringComparer.OrdinalIgnoreCase) : GetSyncedDisplayIds(syncStatus)),
                    IncomingSyncLabel = syncStatus is null ? null : FormatIncomingSyncLabel(syncStatus.IncomingSync)
                };
            }
            catch (Exception ex)
            {
                lastException = ex;
            }
        }

        throw lastException ?? new InvalidOperationException("No reachable AdminService gRPC endpoint found.");
    }

    private static IEnumerable<string> GetAdminServiceAddresses()
    {
        yield return "http://localhost:5020";
        yield return "http://localhost:5021";
    }

    /// <summary>
    /// Keeps displays that are physically connected or use a file EDID and drops entries without
    /// connection data. Resolution and rate come from the current timing, else the preferred
    /// timing, else stay 0, which prints as '0 x 0 @ 0.000 Hz'.
    /// </summary>
    private static List<NvidiaDisplayInfo> ParseDisplays(ListDisplaysResponse response, ISet<string> syncedDisplayIds)
    {
        var result = new List<NvidiaDisplayInfo>();

        foreach (var display in response.Displays)
        {
            if (display.Connection is not { } connection)
                continue;

            bool isConnected = connection.IsPhysicallyConnected;
            bool hasFileEdid = connection.EdidSource == EdidSourceType.EdidSourceFile;

            if (!isConnected && !hasFileEdid)
                continue;

            var (gpuKey, gpuName, portName) = GetDisplayIdentity(display);

            int width = 0;
            int height = 0;
            double refreshRate = 0;

            if (display.CurrentTiming is { } currentTiming)
            {
                width = (int)currentTiming.HorizontalActive;
                height = (int)currentTiming.VerticalActive;
                refreshRate = currentTiming.RefreshRateHz;
            }
            else if (display.Metadata?.PreferredTiming is { } preferredTiming)
            {
                width = (int)preferredTiming.HorizontalActive;
                height = (int)preferredTiming.VerticalActive;
                refreshRate = preferredTiming.RefreshRateHz;
            }

            result.Add(new NvidiaDisplayInfo
            {
                DisplayId = display.DisplayId,
                GpuKey = gpuKey,
                GpuName = gpuName,
                PortName = portName,
                MosaicGroupId = display.MosaicGroupId?.Trim() ?? string.Empty,
                Width = width,
                Height = height,
                RefreshRateHz = refreshRate,
                HasOverride = hasFileEdid,
                HasSync = syncedDisplayIds.Contains(display.DisplayId)
            });
        }

        return CollapseMosaicDisplays(result);
    }

    /// <summary>
    /// Groups case-insensitively by MosaicGroupId, or by DisplayId when that is blank, keeping
    /// first-appearance order. A group of one passes through; a larger group becomes its first
    /// member, renamed 'Mosaic', with each flag set if any member has it. Example: outputs A and B
    /// in group 'm1', only B with a file EDID, give one 'Mosaic' entry with A's resolution and
    /// HasOverride true. The first member is modified in place.
    /// </summary>
    private static List<NvidiaDisplayInfo> CollapseMosaicDisplays(List<NvidiaDisplayInfo> displays)
    {
        return displays
            .GroupBy(display => string.IsNullOrWhiteSpace(display.MosaicGroupId) ? display.DisplayId : display.MosaicGroupId, StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                var first = group.First();
                var members = group.ToList();

                if (members.Count == 1)
                {
                    return first;
                }

                first.PortName = "Mosaic";
                first.HasOverride = members.Any(member => member.HasOverride);
                first.HasSync = members.Any(member => member.HasSync);

                return first;
            })
            .ToList();
    }

    /// <summary>
    /// Returns null when no signal is present, which makes App omit the Incoming line. Code
    /// 'house_sync' at 50 Hz gives 'House sync 50.000 Hz'; any other code at 0 Hz gives 'Incoming
    /// sync'.
    /// </summary>
    private static string? FormatIncomingSyncLabel(SyncIncomingSignalStatus incomingSync)
    {
        if (incomingSync is null || !incomingSync.IsPresent)
        {
            return null;
        }

        string label = incomingSync.SignalCode == "house_sync" ? "House sync" : "Incoming sync";
        string frequency = incomingSync.FrequencyHz > 0
            ? " " + incomingSync.FrequencyHz.ToString("0.000", CultureInfo.InvariantCulture) + " Hz"
            : string.Empty;

        return label + frequency;
    }

    /// <summary>
    /// Collects displays whose sync state code is exactly 'server' or 'client'; lookups on the set
    /// ignore case.
    /// </summary>
    private static HashSet<string> GetSyncedDisplayIds(SyncSystemStatus syncStatus)
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var display in syncStatus.Displays)
        {
            if (display.SyncStateCode == "server" || display.SyncStateCode == "client")
            {
                result.Add(display.DisplayId);
            }
        }

        return result;
    }

    /// <summary>
    /// Splits ConnectionDescription at its last '/', so 'GPU A / DisplayPort-1' gives GpuName 'GPU
    /// A' and PortName 'DisplayPort-1'. Without '/', the whole text is the GPU name; with a
    /// trailing '/', the port stays DisplayName. A blank port falls back to DisplayId.
    /// </summary>
    private static (string GpuKey, string GpuName, string PortName) GetDisplayIdentity(DisplayEdid display)
    {
        string connectionDescription = display.ConnectionDescription?.Trim() ?? string.Empty;
        string gpuName = "GPU";
        string portName = display.DisplayName?.Trim() ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(connectionDescription))
        {
            int separatorIndex = connectionDescription.LastIndexOf('/');
            if (separatorIndex < 0)
            {
                gpuName = connectionDescription;
            }
            else
            {
                gpuName = connectionDescription[..separatorIndex].Trim();

                if (separatorIndex < connectionDescription.Length - 1)
                {
                    portName = connectionDescription[(separatorIndex + 1)..].Trim();
                }
            }
        }

        if (string.IsNullOrWhiteSpace(portName))
        {
            portName = display.DisplayId;
        }

        // GpuKey is the second ':'-separated segment of DisplayId when non-blank, e.g. 'd:gpu0:2'
        // gives 'gpu0'. Otherwise it is the whole trimmed id, or the GPU name when the id is
        // blank.
        string displayId = display.DisplayId?.Trim() ?? string.Empty;
        string gpuKey = gpuName;

        if (!string.IsNullOrWhiteSpace(displayId))
        {
            var parts = displayId.Split(':');

            if (parts.Length >= 2 && !string.IsNullOrWhiteSpace(parts[1]))
            {
                gpuKey = parts[1];
            }
            else
            {
                gpuKey = displayId;
            }
        }

        return (gpuKey, gpuName, portName);
    }
}
