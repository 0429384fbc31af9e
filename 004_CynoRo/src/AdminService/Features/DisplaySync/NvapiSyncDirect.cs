/*
 * Drives NVIDIA G-Sync sync boards through NVAPI function pointers looked up by ID, both to report
 * their state and to change which displays are synced. QueryStatus reads each board's
 * capabilities, status, control parameters, topology and per-GPU sync status and folds them into
 * the code strings imported from NvapiSyncCodes. ApplySync checks the requested mode and display
 * IDs against the live topology, then runs either the frame lock path (clear, set VSync source,
 * re-read topology, write sync states, set VSync again) or the genlock path (clear, set house
 * sync, zero delays, write states, set again, zero delays, then poll until confirmed). DisableSync
 * writes every topology display as unsynced. Each public entry point calls EnsureInitialized
 * before using NVAPI; it resolves all delegates once under a lock into static fields that the rest
 * of the class null-checks before use.
 */
using System.Runtime.InteropServices;
using System.Threading;
using static CynoRo.AdminService.Features.DisplaySync.NvapiSyncCodes;

namespace CynoRo.AdminService.Features.DisplaySync;

internal static class NvapiSyncDirect
{
    /// <summary>
    /// Pause between frame lock steps. The frame lock path sleeps three times, 300 ms in total, on
    /// top of the NVAPI calls themselves.
    /// </summary>
    private const int FrameLockSettleDelayMs = 100;
    /// <summary>
    /// Pause between genlock steps. The genlock path sleeps three times, 450 ms in total, before
    /// verification starts.
    /// </summary>
    private const int GenlockSettleDelayMs = 150;
    /// <summary>
    /// The 250 ms poll delay is slept before every attempt except the first, so verification waits
    /// at most 19 × 250 = 4750 ms, plus snapshot time, before giving up.
    /// </summary>
    private const int GenlockVerificationAttempts = 20;
    private const int GenlockVerificationPollDelayMs = 250;
    /// <summary>
    /// Number of consecutive polls that must show the full configuration plus an available sync
    /// signal, with no GPU reporting lock, for genlock to count as confirmed.
    /// </summary>
    private const int GenlockConfigurationConfirmationThreshold = 2;
    /// <summary>
    /// Status codes recognised by DescribeStatus. Enumeration treats NvapiNvidiaDeviceNotFound as
    /// "no board" rather than as an error, and the topology reads accept NvapiInsufficientBuffer
    /// alongside NvapiOk.
    /// </summary>
    private const int NvapiOk = 0;
    private const int NvapiError = -1;
    private const int NvapiLibraryNotFound = -2;
    private const int NvapiInvalidArgument = -5;
    private const int NvapiNvidiaDeviceNotFound = -6;
    private const int NvapiInvalidUserPrivilege = -137;
    private const int NvapiInsufficientBuffer = -174;
    private const int NvapiInvalidSyncTopology = -196;
    /// <summary>
    /// Capacity of the handle array passed to enumeration; boards beyond this count are not seen.
    /// </summary>
    private const int NvapiMaxGsyncDevices = 4;
    /// <summary>
    /// Number of RJ45 entries in the status parameters struct. It also fixes the marshaled array
    /// length and the number of ports BuildPorts reports.
    /// </summary>
    private const int NvapiMaxRj45PerGsync = 2;
    /// <summary>
    /// IDs passed to nvapi_QueryInterface; EnsureInitialized wraps each resolved pointer in the
    /// matching delegate.
    /// </summary>
    private const uint FunctionIdInitialize = 0x0150E828;         // NvAPI_Initialize
    private const uint FunctionIdGetErrorMessage = 0x6C2D048C;    // NvAPI_GetErrorMessage
    private const uint FunctionIdEnumSyncDevices = 0xD9639601;    // NvAPI_GSync_EnumSyncDevices
    private const uint FunctionIdQueryCapabilities = 0x44A3F1D1;  // NvAPI_GSync_QueryCapabilities
    private const uint FunctionIdGetTopology = 0x4562BC38;        // NvAPI_GSync_GetTopology
    private const uint FunctionIdGetStatusParameters = 0x70D404EC; // NvAPI_GSync_GetStatusParameters
    private const uint FunctionIdGetSyncStatus = 0xF1F5B434;      // NvAPI_GSync_GetSyncStatus
    private const uint FunctionIdGetControlParameters = 0x16DE1C6A; // NvAPI_GSync_GetControlParameters (V1/V2 by version)
    private const uint FunctionIdSetControlParameters = 0x8BBFF88B; // NvAPI_GSync_SetControlParameters (V1/V2 by version)
    private const uint FunctionIdAdjustSyncDelay = 0x1D44B4BB;    // NvAPI_GSync_AdjustSyncDelay
    private const uint FunctionIdSetSyncStateSettings = 0x60ACDFDD; // NvAPI_GSync_SetSyncStateSettings

    /// <summary>
    /// Guards delegate loading and the NvAPI_Initialize call in EnsureInitialized, so concurrent
    /// first calls initialize only once.
    /// </summary>
    private static readonly object SyncRoot = new();

    /// <summary>
    /// Set once all delegates have been looked up. It stays true after a failed NvAPI_Initialize,
    /// so a later retry repeats only the initialize call, not the lookups.
    /// </summary>
    private static bool _delegatesLoaded;
    /// <summary>
    /// Set only after NvAPI_Initialize returns NvapiOk; it is read outside the lock as the fast
    /// path.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Reason for the last failed initialization, read by callers after EnsureInitialized returns
    /// false; cleared on success.
    /// </summary>
    private static string? _initializationError;
    /// <summary>
    /// Any of these stays null when its function ID resolves to no address. Every use is therefore
    /// guarded by a null check or, in ApplyTopology, by the entry-point check made earlier in
    /// ApplySync.
    /// </summary>
    private static NvApiInitializeDelegate? _initializeDelegate;
    private static NvApiGetErrorMessageDelegate? _getErrorMessageDelegate;
    private static NvApiGSyncEnumSyncDevicesDelegate? _enumSyncDevicesDelegate;
    private static NvApiGSyncQueryCapabilitiesDelegate? _queryCapabilitiesDelegate;
    private static NvApiGSyncGetTopologyDelegate? _getTopologyDelegate;
    private static NvApiGSyncGetStatusParametersDelegate? _getStatusParametersDelegate;
    private static NvApiGSyncGetSyncStatusDelegate? _getSyncStatusDelegate;
    private static NvApiGSyncGetControlParametersDelegate? _getControlParametersDelegate;
    /// <summary>
    /// The V1 and V2 delegates each share one function pointer with their V2 or V1 counterpart.
    /// They differ only in the struct they marshal, whose Version field carries that struct's size
    /// and layout number.
    /// </summary>
    private static NvApiGSyncGetControlParametersV1Delegate? _getControlParametersV1Delegate;
    private static NvApiGSyncSetControlParametersDelegate? _setControlParametersDelegate;
    private static NvApiGSyncSetControlParametersV1Delegate? _setControlParametersV1Delegate;
    private static NvApiGSyncAdjustSyncDelayDelegate? _adjustSyncDelayDelegate;
    private static NvApiGSyncSetSyncStateSettingsDelegate? _setSyncStateSettingsDelegate;

    /// <summary>
    /// Both imports bind the same export. QueryInterface picks one by process bitness, so only that
    /// one's DLL is loaded on first call.
    /// </summary>
    [DllImport("nvapi64.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "nvapi_QueryInterface")]
    private static extern IntPtr NvApi64QueryInterface(uint functionId);

    [DllImport("nvapi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "nvapi_QueryInterface")]
    private static extern IntPtr NvApi32QueryInterface(uint functionId);

    /// <summary>
    /// Returns a snapshot of every enumerated board plus a map from display ID to that display's
    /// role and state. Initialization or entry-point problems come back as an error string with
    /// empty collections rather than an exception. Per-board read failures are folded into each
    /// device's Error, while the affected fields fall back to defaults.
    /// </summary>
    public static NvapiSyncQueryResult QueryStatus()
    {
        // NvapiAvailable false means NVAPI itself could not be loaded or initialized; every later
        // early return keeps it true.
        if (!EnsureInitialized())
        {
            return new NvapiSyncQueryResult(
                NvapiAvailable: false,
                Error: _initializationError,
                Devices: Array.Empty<NvapiSyncDeviceInfo>(),
                DisplaysById: new Dictionary<uint, NvapiSyncDisplayInfo>());
        }

        // Either control-parameter getter is enough, because TryGetControlSource tries V2 first
        // and then V1.
        if (_enumSyncDevicesDelegate is null || _queryCapabilitiesDelegate is null || _getTopologyDelegate is null || _getStatusParametersDelegate is null || _getSyncStatusDelegate is null ||
            (_getControlParametersDelegate is null && _getControlParametersV1Delegate is null))
        {
            return new NvapiSyncQueryResult(
                NvapiAvailable: true,
                Error: "Required NVAPI GSync entry points are not available.",
                Devices: Array.Empty<NvapiSyncDeviceInfo>(),
                DisplaysById: new Dictionary<uint, NvapiSyncDisplayInfo>());
        }

        var deviceHandles = new IntPtr[NvapiMaxGsyncDevices];
        // deviceCount goes in as the array's capacity and comes back as the number of boards
        // written.
        var deviceCount = (uint)deviceHandles.Length;
        var enumStatus = _enumSyncDevicesDelegate(deviceHandles, ref deviceCount);

        // No NVIDIA device or zero boards gives an empty result, not an error, so callers can tell
        // an absent board from a failing one.
        if (enumStatus == NvapiNvidiaDeviceNotFound || deviceCount == 0)
        {
            return new NvapiSyncQueryResult(
                NvapiAvailable: true,
                Error: null,
                Devices: Array.Empty<NvapiSyncDeviceInfo>(),
                DisplaysById: new Dictionary<uint, NvapiSyncDisplayInfo>());
        }

        if (enumStatus != NvapiOk)
        {
            return new NvapiSyncQueryResult(
                NvapiAvailable: true,
                Error: "NvAPI_GSync_EnumSyncDevices failed: " + DescribeStatus(enumStatus) + ".",
                Devices: Array.Empty<NvapiSyncDeviceInfo>(),
                DisplaysById: new Dictionary<uint, NvapiSyncDisplayInfo>());
        }

        var deviceInfos = new List<NvapiSyncDeviceInfo>((int)deviceCount);
        var displayInfoByDisplayId = new Dictionary<uint, NvapiSyncDisplayInfo>();

        // The device index is the position in the enumeration array. A skipped zero handle still
        // uses up an index, so the 1-based DeviceIndex values can have gaps.
        for (var index = 0; index < deviceCount; index++)
        {
            var deviceHandle = deviceHandles[index];
            if (deviceHandle == IntPtr.Zero)
            {
                continue;
            }

            // Each read below is attempted even if an earlier one failed. Its status decides which
            // fields are filled and which message FirstError keeps.
            var capabilities = NvGSyncCapabilities.Create();
            var capabilityStatus = _queryCapabilitiesDelegate(deviceHandle, ref capabilities);

            var statusParameters = NvGSyncStatusParameters.Create();
            var statusParametersStatus = _getStatusParametersDelegate(deviceHandle, ref statusParameters);

            var controlStatus = TryGetControlSource(deviceHandle, out var syncSource);

            var topology = GetTopology(deviceHandle);
            var gpuStatuses = GetGpuStatuses(deviceHandle, topology.Gpus);

            // A board counts as active when at least one of its displays is a server or client.
            // With none, mode and lock state are reported as off whatever the control parameters
            // say.
            var anyActiveDisplay = topology.Displays.Any(display => !string.Equals(display.SyncRoleCode, SyncRoleNone, StringComparison.OrdinalIgnoreCase));
            // The control source is passed on only when it was read successfully. A null source
            // yields the generic active mode code and the none source code.
            var syncModeCode = DeriveSyncModeCode(controlStatus == NvapiOk ? syncSource : null, anyActiveDisplay);
            var syncSourceCode = DeriveSyncSourceCode(controlStatus == NvapiOk ? syncSource : null, anyActiveDisplay);
            var incomingSync = BuildIncomingSignal(statusParametersStatus == NvapiOk ? statusParameters : null, gpuStatuses);
            var lockStateCode = DeriveLockStateCode(syncModeCode, incomingSync, anyActiveDisplay, gpuStatuses);

            // The ID combines the 1-based index and the handle in hex, e.g. index 0 with handle
            // 0x1A2B gives gsync:1:1A2B. The display map below uses the same string, so displays
            // can be joined to their board.
            deviceInfos.Add(new NvapiSyncDeviceInfo(
                DeviceId: $"gsync:{index + 1}:{deviceHandle.ToInt64():X}",
                DeviceIndex: index + 1,
                BoardId: capabilityStatus == NvapiOk ? capabilities.BoardId : 0,
                SyncModeCode: syncModeCode,
                SyncSourceCode: syncSourceCode,
                LockStateCode: lockStateCode,
                IncomingSync: incomingSync,
                Ports: BuildPorts(statusParametersStatus == NvapiOk ? statusParameters : null),
                FirmwareVersion: capabilityStatus == NvapiOk ? FormatFirmwareVersion(capabilities) : null,
                Error: FirstError(
                    capabilityStatus == NvapiOk ? null : "capabilities: " + DescribeStatus(capabilityStatus),
                    statusParametersStatus == NvapiOk ? null : "status: " + DescribeStatus(statusParametersStatus),
                    controlStatus == NvapiOk ? null : "controls: " + DescribeStatus(controlStatus))));

            foreach (var display in topology.Displays)
            {
                // A display ID seen on more than one board keeps the entry from the later board.
                displayInfoByDisplayId[display.DisplayId] = new NvapiSyncDisplayInfo(
                    DisplayId: display.DisplayId,
                    SyncRoleCode: display.SyncRoleCode,
                    SyncStateCode: display.SyncStateCode,
                    DeviceId: $"gsync:{index + 1}:{deviceHandle.ToInt64():X}");
            }
        }

        return new NvapiSyncQueryResult(
            NvapiAvailable: true,
            Error: null,
            Devices: deviceInfos,
            DisplaysById: displayInfoByDisplayId);
    }

    /// <summary>
    /// Formats as Revision.ExtendedRevision, e.g. 3 and 1 give "3.1". Both zero is treated as
    /// unknown and returns null.
    /// </summary>
    private static string? FormatFirmwareVersion(NvGSyncCapabilities capabilities)
    {
        if (capabilities.Revision == 0 && capabilities.ExtendedRevision == 0)
        {
            return null;
        }

        return $"{capabilities.Revision}.{capabilities.ExtendedRevision}";
    }

    /// <summary>
    /// Checks the request, maps every display in the current topology to server, client or
    /// unsynced, and hands off to ApplyGenlock for house sync or ApplyFrameLock for VSync. Displays
    /// that are neither the server nor a listed client are written as unsynced, so the result
    /// replaces the whole previous assignment. The mode, server and client-count checks run before
    /// EnsureInitialized, so a malformed request fails without calling NVAPI.
    /// </summary>
    public static NvapiSyncMutationResult ApplySync(
        string mode,
        uint? serverDisplayId,
        IReadOnlyList<uint> clientDisplayIds)
    {
        if (!TryResolveSyncMode(mode, out var syncSource, out var modeLabel))
        {
            return new NvapiSyncMutationResult(false, $"Unsupported sync mode '{mode}'.");
        }

        // A null or a zero server ID both mean "no server", so display ID 0 can never be chosen as
        // server.
        var localServerDisplayId = serverDisplayId ?? 0;
        var hasLocalServer = localServerDisplayId != 0;

        // Genlock always needs a server display.
        if (syncSource == NvapiGSyncSyncSource.HouseSync && !hasLocalServer)
        {
            return new NvapiSyncMutationResult(false, "A server display must be specified.");
        }

        // Only frame lock without a server requires clients. With a server, an empty client list
        // is accepted and only the server is synced.
        var requireLocalClients = syncSource == NvapiGSyncSyncSource.VSync && !hasLocalServer;
        // This is checked again after filtering below, because zeros and the server's own ID may
        // leave no client.
        if (requireLocalClients && clientDisplayIds.Count == 0)
        {
            return new NvapiSyncMutationResult(false, "At least one client display must be specified.");
        }

        if (!EnsureInitialized())
        {
            return new NvapiSyncMutationResult(false, _initializationError ?? "NVAPI initialization failed.");
        }

        // Needs SetSyncStateSettings plus a complete get/set pair of at least one
        // control-parameter version; a V2 getter paired only with a V1 setter does not count.
        if (_setSyncStateSettingsDelegate is null ||
            ((_getControlParametersDelegate is null || _setControlParametersDelegate is null) &&
             (_getControlParametersV1Delegate is null || _setControlParametersV1Delegate is null)))
        {
            return new NvapiSyncMutationResult(false, "Required NVAPI sync entry points are not available.");
        }

        var enumResult = EnumerateSyncDeviceHandles();
        if (!enumResult.Success)
        {
            return new NvapiSyncMutationResult(false, enumResult.Error ?? "No sync device was detected.");
        }

        // Drops zero IDs and the server's own ID. For example, server 7 with clients [7, 0, 9, 9]
        // leaves the set {9}.
        var clientIds = clientDisplayIds
            .Where(clientDisplayId => clientDisplayId != 0 && (!hasLocalServer || clientDisplayId != localServerDisplayId))
            .Distinct()
            .ToHashSet();

        if (requireLocalClients && clientIds.Count == 0)
        {
            return new NvapiSyncMutationResult(false, "At least one distinct client display must be specified.");
        }

        // Merges the displays of all boards. The raw structs are kept so they can be written back
        // with their Version and flags intact.
        var topologyDisplays = new Dictionary<uint, NvGSyncDisplay>();
        foreach (var deviceHandle in enumResult.Handles)
        {
            foreach (var display in GetTopologyDisplaysForMutation(deviceHandle))
            {
                topologyDisplays[display.DisplayId] = display;
            }
        }

        if (hasLocalServer && !topologyDisplays.ContainsKey(localServerDisplayId))
        {
            return new NvapiSyncMutationResult(false, "The selected server display is not present in the current sync topology.");
        }

        // Every remaining client must be in the topology; a single unknown ID rejects the whole
        // request.
        if (clientIds.Any(clientDisplayId => !topologyDisplays.ContainsKey(clientDisplayId)))
        {
            return new NvapiSyncMutationResult(false, "One or more selected client displays are not present in the current sync topology.");
        }

        // Built in display ID order, which sets the order of the genlock write.
        // ResolveDisplaysToApply sorts by key again for frame lock.
        var desiredSyncStates = topologyDisplays
            .OrderBy(entry => entry.Key)
            .ToDictionary(
                entry => entry.Key,
                entry => hasLocalServer && entry.Key == localServerDisplayId
                    ? NvapiGSyncDisplaySyncState.Master
                    : clientIds.Contains(entry.Key)
                        ? NvapiGSyncDisplaySyncState.Slave
                        : NvapiGSyncDisplaySyncState.Unsynced);

        var requireExternalSignal = syncSource == NvapiGSyncSyncSource.HouseSync;
        // Each struct is copied out of topologyDisplays before its SyncState is set, so
        // topologyDisplays keeps the states read from the boards. The frame lock path uses that
        // map only as a fallback source of structs.
        var displaysToApply = desiredSyncStates
            .Select(entry =>
            {
                var display = topologyDisplays[entry.Key];
                display.SyncState = entry.Value;
                return display;
            })
            .ToArray();

        // Genlock writes the structs built here. Frame lock instead receives the state map and
        // rebuilds its structs from a fresh topology read taken after switching to VSync.
        if (requireExternalSignal)
        {
            return ApplyGenlock(
                enumResult.Handles,
                displaysToApply,
                localServerDisplayId,
                clientIds);
        }

        return ApplyFrameLock(enumResult.Handles, topologyDisplays, desiredSyncStates, modeLabel);
    }

    /// <summary>
    /// Runs clear, VSync configuration, topology re-read, state write and VSync reassertion in that
    /// order, stopping at the first failure with a message naming the step. A failure after the
    /// clear leaves the boards cleared or partly configured; nothing is rolled back.
    /// </summary>
    private static NvapiSyncMutationResult ApplyFrameLock(
        IReadOnlyList<IntPtr> handles,
        IReadOnlyDictionary<uint, NvGSyncDisplay> fallbackDisplaysById,
        IReadOnlyDictionary<uint, NvapiGSyncDisplaySyncState> desiredSyncStates,
        string modeLabel)
    {
        var clearResult = ClearTopologies(handles);
        if (!clearResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to clear current sync topology before " + modeLabel.ToLowerInvariant() + " apply: " + clearResult.Message);
        }

        // First of three 100 ms pauses on this path.
        Thread.Sleep(FrameLockSettleDelayMs);

        var preApplyResult = ConfigureControlParametersForHandles(handles, NvapiGSyncSyncSource.VSync, preserveExistingParameters: true);
        if (!preApplyResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to configure VSync before " + modeLabel.ToLowerInvariant() + " apply: " + preApplyResult.Message);
        }

        Thread.Sleep(FrameLockSettleDelayMs);

        // The topology is re-read after the clear and the source change, so the structs written
        // are the ones the boards now report. Displays no longer reported fall back to the structs
        // read before the clear.
        var resolveResult = ResolveDisplaysToApply(handles, fallbackDisplaysById, desiredSyncStates);
        if (!resolveResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to refresh display topology before " + modeLabel.ToLowerInvariant() + " apply: " + resolveResult.Message);
        }

        var topologyResult = ApplyTopology(resolveResult.Displays);
        if (!topologyResult.Success)
        {
            // On failure, the message also carries the VSync configuration text from
            // preApplyResult when that text is not blank.
            return new NvapiSyncMutationResult(false, string.IsNullOrWhiteSpace(preApplyResult.Message)
                ? "Failed to apply " + modeLabel.ToLowerInvariant() + " topology: " + topologyResult.Message
                : $"Failed to apply {modeLabel.ToLowerInvariant()} topology: {topologyResult.Message}. {preApplyResult.Message}");
        }

        Thread.Sleep(FrameLockSettleDelayMs);

        // VSync is written a second time after the topology write, and its message is the one
        // appended to the success text.
        var reaffirmResult = ConfigureControlParametersForHandles(handles, NvapiGSyncSyncSource.VSync, preserveExistingParameters: true);
        if (!reaffirmResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to reassert VSync after " + modeLabel.ToLowerInvariant() + " apply: " + reaffirmResult.Message);
        }

        return new NvapiSyncMutationResult(
            true,
            string.IsNullOrWhiteSpace(reaffirmResult.Message)
                ? modeLabel + " configuration applied."
                : modeLabel + " configuration applied. " + reaffirmResult.Message);
    }

    /// <summary>
    /// Same sequence as frame lock but with house sync as the source. Sync skew and startup delay
    /// are zeroed both before and after the topology write, and a final polling verification must
    /// confirm the configuration before success is returned. The display structs prepared by
    /// ApplySync are written as they are, without re-reading the topology.
    /// </summary>
    private static NvapiSyncMutationResult ApplyGenlock(
        IReadOnlyList<IntPtr> handles,
        IReadOnlyList<NvGSyncDisplay> displaysToApply,
        uint serverDisplayId,
        IReadOnlySet<uint> clientIds)
    {
        var clearResult = ClearTopologies(handles);
        if (!clearResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to clear current sync topology: " + clearResult.Message);
        }

        Thread.Sleep(GenlockSettleDelayMs);

        var preApplyResult = ConfigureControlParametersForHandles(handles, NvapiGSyncSyncSource.HouseSync, preserveExistingParameters: true);
        if (!preApplyResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to configure House sync before topology apply: " + preApplyResult.Message);
        }

        Thread.Sleep(GenlockSettleDelayMs);

        // AdjustSyncDelays succeeds without doing anything when its entry point is absent, so this
        // step fails only when a board rejects the call.
        var preAdjustResult = AdjustSyncDelays(handles);
        if (!preAdjustResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to adjust sync delay before topology apply: " + preAdjustResult.Message);
        }

        var topologyResult = ApplyTopology(displaysToApply);
        if (!topologyResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to apply genlock topology: " + topologyResult.Message);
        }

        Thread.Sleep(GenlockSettleDelayMs);

        var reaffirmResult = ConfigureControlParametersForHandles(handles, NvapiGSyncSyncSource.HouseSync, preserveExistingParameters: true);
        if (!reaffirmResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to reassert House sync after topology apply: " + reaffirmResult.Message);
        }

        var readjustResult = AdjustSyncDelays(handles);
        if (!readjustResult.Success)
        {
            return new NvapiSyncMutationResult(false, "Failed to readjust sync delay after topology apply: " + readjustResult.Message);
        }

        // Only genlock is verified. The server ID here is never zero, because ApplySync requires a
        // server for house sync.
        var verificationResult = VerifyAppliedState(handles, NvapiGSyncSyncSource.HouseSync, serverDisplayId, clientIds, requireExternalSignal: true);
        if (!verificationResult.Success)
        {
            return new NvapiSyncMutationResult(false, verificationResult.Message);
        }

        return new NvapiSyncMutationResult(true, "Genlock configuration applied.");
    }

    /// <summary>
    /// Sets every display in every board's topology to unsynced in a single SetSyncStateSettings
    /// call, unlike ClearTopologies, which makes one call per board. The control-parameter source
    /// is left unchanged.
    /// </summary>
    public static NvapiSyncMutationResult DisableSync()
    {
        if (!EnsureInitialized())
        {
            return new NvapiSyncMutationResult(false, _initializationError ?? "NVAPI initialization failed.");
        }

        if (_setSyncStateSettingsDelegate is null)
        {
            return new NvapiSyncMutationResult(false, "NvAPI_GSync_SetSyncStateSettings is not available.");
        }

        var enumResult = EnumerateSyncDeviceHandles();
        if (!enumResult.Success)
        {
            // Having no board counts as success here, because with no board nothing can still be
            // synced; any other enumeration failure is reported as a failure.
            return new NvapiSyncMutationResult(enumResult.Error == "No sync device was detected.", enumResult.Error);
        }

        var currentDisplaysByDisplayId = new Dictionary<uint, NvGSyncDisplay>();
        foreach (var deviceHandle in enumResult.Handles)
        {
            foreach (var display in GetTopologyDisplaysForMutation(deviceHandle))
            {
                var updated = display;
                updated.SyncState = NvapiGSyncDisplaySyncState.Unsynced;
                currentDisplaysByDisplayId[updated.DisplayId] = updated;
            }
        }

        // Boards with empty or unreadable topologies contribute nothing, so this case also covers
        // a topology read failing on every board.
        if (currentDisplaysByDisplayId.Count == 0)
        {
            return new NvapiSyncMutationResult(true, "No active sync topology was present.");
        }

        var displaysToApply = currentDisplaysByDisplayId.Values.ToArray();
        var applyStatus = _setSyncStateSettingsDelegate(
            (uint)displaysToApply.Length,
            displaysToApply,
            0);

        if (applyStatus != NvapiOk)
        {
            return new NvapiSyncMutationResult(
                false,
                $"Failed to disable sync: {DescribeStatus(applyStatus)}.");
        }

        return new NvapiSyncMutationResult(true, "Sync disabled.");
    }

    /// <summary>
    /// Queries sync status once per GPU in the board's topology. A failed query reports both flags
    /// false and keeps the described status as Error, which CaptureVerificationSnapshot turns into
    /// a blocking error.
    /// </summary>
    private static IReadOnlyList<NvapiGpuSyncInfo> GetGpuStatuses(IntPtr deviceHandle, IReadOnlyList<NvapiTopologyGpu> gpus)
    {
        if (_getSyncStatusDelegate is null || gpus.Count == 0)
        {
            return Array.Empty<NvapiGpuSyncInfo>();
        }

        var statuses = new List<NvapiGpuSyncInfo>(gpus.Count);
        foreach (var gpu in gpus)
        {
            var syncStatus = NvGSyncStatus.Create();
            var status = _getSyncStatusDelegate(deviceHandle, gpu.PhysicalGpuHandle, ref syncStatus);
            statuses.Add(new NvapiGpuSyncInfo(
                PhysicalGpuHandle: gpu.PhysicalGpuHandle,
                IsSynced: status == NvapiOk && syncStatus.IsSynced,
                IsSyncSignalAvailable: status == NvapiOk && syncStatus.IsSyncSignalAvailable,
                Error: status == NvapiOk ? null : DescribeStatus(status)));
        }

        return statuses;
    }

    /// <summary>
    /// Uses a two-call pattern: a first call with null arrays only fills the counts, then a second
    /// call receives buffers of those sizes, each element stamped with its Version. Any failure of
    /// either call returns empty lists, which QueryStatus treats as a board with no displays and
    /// CaptureVerificationSnapshot records as topology=empty.
    /// </summary>
    private static NvapiTopologyResult GetTopology(IntPtr deviceHandle)
    {
        if (_getTopologyDelegate is null)
        {
            return new NvapiTopologyResult(Array.Empty<NvapiTopologyGpu>(), Array.Empty<NvapiTopologyDisplay>());
        }

        uint gpuCount = 0;
        uint displayCount = 0;
        var queryStatus = _getTopologyDelegate(deviceHandle, ref gpuCount, null, ref displayCount, null);
        // NvapiOk and NvapiInsufficientBuffer both count as success, both on this count query,
        // which passes no buffers, and on the fill call below.
        if (queryStatus != NvapiOk && queryStatus != NvapiInsufficientBuffer)
        {
            return new NvapiTopologyResult(Array.Empty<NvapiTopologyGpu>(), Array.Empty<NvapiTopologyDisplay>());
        }

        NvGSyncGpu[]? gpus = gpuCount > 0 ? CreateGpuBuffer((int)gpuCount) : null;
        NvGSyncDisplay[]? displays = displayCount > 0 ? CreateDisplayBuffer((int)displayCount) : null;
        var fillStatus = _getTopologyDelegate(deviceHandle, ref gpuCount, gpus, ref displayCount, displays);
        if (fillStatus != NvapiOk && fillStatus != NvapiInsufficientBuffer)
        {
            return new NvapiTopologyResult(Array.Empty<NvapiTopologyGpu>(), Array.Empty<NvapiTopologyDisplay>());
        }

        // Take trims the list to the count returned by the fill call; if that count grew past the
        // buffer size, Take stops at the buffer's end.
        var gpuInfos = (gpus ?? Array.Empty<NvGSyncGpu>())
            .Take((int)gpuCount)
            .Select(gpu => new NvapiTopologyGpu(
                gpu.PhysicalGpuHandle,
                gpu.Connector switch
                {
                    NvapiGSyncGpuTopologyConnector.Primary => "Primary",
                    NvapiGSyncGpuTopologyConnector.Secondary => "Secondary",
                    NvapiGSyncGpuTopologyConnector.Tertiary => "Tertiary",
                    NvapiGSyncGpuTopologyConnector.Quaternary => "Quaternary",
                    _ => "None",
                },
                gpu.IsSynced))
            .ToArray();

        // Slave maps to the client codes, master to the server codes, and anything else, including
        // values outside the enum, to none/unsynced.
        var displayInfos = (displays ?? Array.Empty<NvGSyncDisplay>())
            .Take((int)displayCount)
            .Select(display => new NvapiTopologyDisplay(
                display.DisplayId,
                display.IsMasterable,
                display.SyncState == NvapiGSyncDisplaySyncState.Slave
                    ? SyncRoleClient
                    : display.SyncState == NvapiGSyncDisplaySyncState.Master
                        ? SyncRoleServer
                        : SyncRoleNone,
                display.SyncState == NvapiGSyncDisplaySyncState.Slave
                    ? DisplayStateClient
                    : display.SyncState == NvapiGSyncDisplaySyncState.Master
                        ? DisplayStateServer
                        : DisplayStateUnsynced))
            .ToArray();

        return new NvapiTopologyResult(gpuInfos, displayInfos);
    }

    /// <summary>
    /// Each element needs its Version set before the driver fills it; a default array would carry
    /// Version 0.
    /// </summary>
    private static NvGSyncGpu[] CreateGpuBuffer(int count)
    {
        var buffer = new NvGSyncGpu[count];
        for (var index = 0; index < buffer.Length; index++)
        {
            buffer[index].Version = NvGSyncGpu.MakeVersion();
        }

        return buffer;
    }

    private static NvGSyncDisplay[] CreateDisplayBuffer(int count)
    {
        var buffer = new NvGSyncDisplay[count];
        for (var index = 0; index < buffer.Length; index++)
        {
            buffer[index].Version = NvGSyncDisplay.MakeVersion();
        }

        return buffer;
    }

    /// <summary>
    /// Same two-call read as GetTopology, but returns the raw NvGSyncDisplay structs, which the
    /// mutation paths modify and pass back to SetSyncStateSettings. A GPU buffer is still supplied
    /// when the count query reports GPUs. Failures return an empty list, so callers treat an
    /// unreadable board as having no displays.
    /// </summary>
    private static IReadOnlyList<NvGSyncDisplay> GetTopologyDisplaysForMutation(IntPtr deviceHandle)
    {
        if (_getTopologyDelegate is null)
        {
            return Array.Empty<NvGSyncDisplay>();
        }

        uint gpuCount = 0;
        uint displayCount = 0;
        var queryStatus = _getTopologyDelegate(deviceHandle, ref gpuCount, null, ref displayCount, null);
        if (queryStatus != NvapiOk && queryStatus != NvapiInsufficientBuffer)
        {
            return Array.Empty<NvGSyncDisplay>();
        }

        if (displayCount == 0)
        {
            return Array.Empty<NvGSyncDisplay>();
        }

        var displays = CreateDisplayBuffer((int)displayCount);
        NvGSyncGpu[]? gpus = gpuCount > 0 ? CreateGpuBuffer((int)gpuCount) : null;
        var fillStatus = _getTopologyDelegate(deviceHandle, ref gpuCount, gpus, ref displayCount, displays);
        if (fillStatus != NvapiOk && fillStatus != NvapiInsufficientBuffer)
        {
            return Array.Empty<NvGSyncDisplay>();
        }

        return displays
            .Take((int)displayCount)
            .ToArray();
    }

    /// <summary>
    /// Tries the V2 getter, then V1, and sets source only from a successful read. When V2 fails and
    /// V1 exists, V1's status is returned. When V2 fails and V1 is absent, the V2 status is dropped
    /// and NvapiError is returned, as it is when neither getter exists.
    /// </summary>
    private static int TryGetControlSource(IntPtr deviceHandle, out NvapiGSyncSyncSource? source)
    {
        source = null;

        if (_getControlParametersDelegate is not null)
        {
            var controlParameters = NvGSyncControlParameters.Create();
            var status = _getControlParametersDelegate(deviceHandle, ref controlParameters);
            if (status == NvapiOk)
            {
                source = controlParameters.Source;
                return status;
            }
        }

        if (_getControlParametersV1Delegate is not null)
        {
            var controlParameters = NvGSyncControlParametersV1.Create();
            var status = _getControlParametersV1Delegate(deviceHandle, ref controlParameters);
            if (status == NvapiOk)
            {
                source = controlParameters.Source;
                return status;
            }

            return status;
        }

        return NvapiError;
    }

    /// <summary>
    /// The out value is always a freshly created, versioned struct, and the result is NvapiError
    /// when the delegate is absent; the V1 and capability helpers below follow the same rule.
    /// </summary>
    private static int TryGetControlParameters(IntPtr deviceHandle, out NvGSyncControlParameters controlParameters)
    {
        controlParameters = NvGSyncControlParameters.Create();
        if (_getControlParametersDelegate is null)
        {
            return NvapiError;
        }

        return _getControlParametersDelegate(deviceHandle, ref controlParameters);
    }

    private static int TryGetControlParametersV1(IntPtr deviceHandle, out NvGSyncControlParametersV1 controlParameters)
    {
        controlParameters = NvGSyncControlParametersV1.Create();
        if (_getControlParametersV1Delegate is null)
        {
            return NvapiError;
        }

        return _getControlParametersV1Delegate(deviceHandle, ref controlParameters);
    }

    private static int TryGetCapabilities(IntPtr deviceHandle, out NvGSyncCapabilities capabilities)
    {
        capabilities = NvGSyncCapabilities.Create();
        if (_queryCapabilitiesDelegate is null)
        {
            return NvapiError;
        }

        return _queryCapabilitiesDelegate(deviceHandle, ref capabilities);
    }

    /// <summary>
    /// Chooses how the board should scale the incoming house sync to the display refresh rate. An
    /// exact integer ratio above 1 and within MaxMulDivValue selects Multiply when the refresh rate
    /// is higher and Divide when house sync is higher: 30 Hz in with 60 Hz refresh gives multiply
    /// ×2, and 120 Hz in with 60 Hz refresh gives divide /2. Any other pair, such as 50 Hz in and
    /// 60 Hz refresh, returns true with Undefined and 0 (1:1). False means the values could not be
    /// used; summary always explains the outcome.
    /// </summary>
    private static bool TryResolveHouseSyncTuning(
        IntPtr deviceHandle,
        out NvapiGSyncMultiplyDivideMode mode,
        out byte value,
        out string summary)
    {
        mode = NvapiGSyncMultiplyDivideMode.Undefined;
        value = 0;
        summary = "House sync tuning unavailable.";

        var capabilitiesStatus = TryGetCapabilities(deviceHandle, out var capabilities);
        var statusParameters = NvGSyncStatusParameters.Create();
        var statusParametersStatus = _getStatusParametersDelegate is null
            ? NvapiError
            : _getStatusParametersDelegate(deviceHandle, ref statusParameters);

        if (capabilitiesStatus != NvapiOk || statusParametersStatus != NvapiOk)
        {
            summary = $"House sync tuning unavailable (capabilities={DescribeStatus(capabilitiesStatus)}, status={DescribeStatus(statusParametersStatus)}).";
            return false;
        }

        // A zero rate on either side would leave no ratio, and the modulo tests below would divide
        // by zero.
        if (statusParameters.HouseSyncIncoming == 0 || statusParameters.RefreshRate == 0)
        {
            summary = $"House sync tuning unavailable (incoming={statusParameters.HouseSyncIncoming}Hz, refresh={statusParameters.RefreshRate}Hz).";
            return false;
        }

        if (!capabilities.IsMultiplyDivideSupported || capabilities.MaxMulDivValue == 0)
        {
            summary = $"House sync tuning not supported (incoming={statusParameters.HouseSyncIncoming}Hz, refresh={statusParameters.RefreshRate}Hz).";
            return false;
        }

        if (statusParameters.RefreshRate > statusParameters.HouseSyncIncoming &&
            statusParameters.RefreshRate % statusParameters.HouseSyncIncoming == 0)
        {
            var multiplyValue = statusParameters.RefreshRate / statusParameters.HouseSyncIncoming;
            // A ratio larger than MaxMulDivValue falls through to the divide test and, failing
            // that, to 1:1.
            if (multiplyValue > 1 && multiplyValue <= capabilities.MaxMulDivValue)
            {
                mode = NvapiGSyncMultiplyDivideMode.Multiply;
                value = (byte)multiplyValue;
                summary = $"House sync multiply x{multiplyValue} (incoming={statusParameters.HouseSyncIncoming}Hz, refresh={statusParameters.RefreshRate}Hz).";
                return true;
            }
        }

        if (statusParameters.HouseSyncIncoming > statusParameters.RefreshRate &&
            statusParameters.HouseSyncIncoming % statusParameters.RefreshRate == 0)
        {
            var divideValue = statusParameters.HouseSyncIncoming / statusParameters.RefreshRate;
            if (divideValue > 1 && divideValue <= capabilities.MaxMulDivValue)
            {
                mode = NvapiGSyncMultiplyDivideMode.Divide;
                value = (byte)divideValue;
                summary = $"House sync divide /{divideValue} (incoming={statusParameters.HouseSyncIncoming}Hz, refresh={statusParameters.RefreshRate}Hz).";
                return true;
            }
        }

        summary = $"House sync 1:1 (incoming={statusParameters.HouseSyncIncoming}Hz, refresh={statusParameters.RefreshRate}Hz).";
        return true;
    }

    /// <summary>
    /// Configures each board in turn and stops at the first failure; boards configured before it
    /// keep their new settings. On success the message is only the last board's message, so tuning
    /// summaries from earlier boards are not reported.
    /// </summary>
    private static NvapiSyncMutationResult ConfigureControlParametersForHandles(
        IReadOnlyList<IntPtr> handles,
        NvapiGSyncSyncSource syncSource,
        bool preserveExistingParameters)
    {
        string? lastMessage = null;
        foreach (var handle in handles)
        {
            var result = ConfigureControlParameters(handle, syncSource, preserveExistingParameters);
            if (!result.Success)
            {
                return new NvapiSyncMutationResult(false, result.Message);
            }

            lastMessage = result.Message;
        }

        return new NvapiSyncMutationResult(
            true,
            string.IsNullOrWhiteSpace(lastMessage)
                ? "Control parameters configured for " + DescribeSyncSource(syncSource) + "."
                : lastMessage);
    }

    /// <summary>
    /// Reads, modifies and writes a board's control parameters. V2 is used when both V2 delegates
    /// exist; V1 is tried when V2 is absent, or when its set call fails and both V1 delegates
    /// exist. A failed read makes the write start from a fresh struct with baseline polarity,
    /// interval and video mode. The source is always overwritten and the sync-source-output bit
    /// cleared; only V2 carries the house sync multiply/divide tuning, so a V1 write sets none.
    /// </summary>
    private static NvapiSyncMutationResult ConfigureControlParameters(
        IntPtr deviceHandle,
        NvapiGSyncSyncSource syncSource,
        bool preserveExistingParameters)
    {
        if (_getControlParametersDelegate is not null && _setControlParametersDelegate is not null)
        {
            var queryStatus = TryGetControlParameters(deviceHandle, out var controlParameters);
            if (queryStatus != NvapiOk)
            {
                // A failed read starts from a fresh versioned struct with baseline values rather
                // than whatever the call left in it.
                controlParameters = NvGSyncControlParameters.Create();
                ApplyBaselineControlParameters(ref controlParameters);
            }

            if (!preserveExistingParameters)
            {
                ApplyBaselineControlParameters(ref controlParameters);
            }
            else if (controlParameters.Interval == 0)
            {
                // When preserving, only a zero interval is corrected to 1; polarity and video mode
                // keep the values read from the board.
                controlParameters.Interval = 1;
            }

            controlParameters.Source = syncSource;
            // Clears bit 0x2 of BitFlags and leaves the other flag bits as read.
            controlParameters.SyncSourceIsOutput = false;

            string? tuningSummary = null;
            if (syncSource == NvapiGSyncSyncSource.HouseSync)
            {
                // Tuning is applied whenever it resolves, even in preserve mode. If it fails while
                // parameters are preserved, the board's existing multiply/divide settings are kept
                // and no summary is added.
                if (TryResolveHouseSyncTuning(deviceHandle, out var tuningMode, out var tuningValue, out var resolvedSummary))
                {
                    controlParameters.MultiplyDivideMode = tuningMode;
                    controlParameters.MultiplyDivideValue = tuningValue;
                    tuningSummary = resolvedSummary;
                }
                else if (!preserveExistingParameters)
                {
                    controlParameters.MultiplyDivideMode = NvapiGSyncMultiplyDivideMode.Undefined;
                    controlParameters.MultiplyDivideValue = 0;
                    tuningSummary = resolvedSummary;
                }
            }

            var v2Status = _setControlParametersDelegate(deviceHandle, ref controlParameters);
            if (v2Status == NvapiOk)
            {
                // A write after a failed read still succeeds, but the message reports the read
                // status so the caller can see the board started from baseline values.
                if (queryStatus == NvapiOk)
                {
                    return new NvapiSyncMutationResult(
                        true,
                        string.IsNullOrWhiteSpace(tuningSummary)
                            ? "Control parameters configured for " + DescribeSyncSource(syncSource) + "."
                            : "Control parameters configured for " + DescribeSyncSource(syncSource) + ". " + tuningSummary);
                }

                return new NvapiSyncMutationResult(
                    true,
                    string.IsNullOrWhiteSpace(tuningSummary)
                        ? $"Control parameter V2 query returned {DescribeStatus(queryStatus)}; {DescribeSyncSource(syncSource)} setup succeeded."
                        : $"Control parameter V2 query returned {DescribeStatus(queryStatus)}; {DescribeSyncSource(syncSource)} setup succeeded. {tuningSummary}");
            }

            // Without a full V1 pair the V2 failure is final; otherwise control falls through to
            // the V1 block below.
            if (_getControlParametersV1Delegate is null || _setControlParametersV1Delegate is null)
            {
                return new NvapiSyncMutationResult(
                    false,
                    queryStatus == NvapiOk
                        ? "Control parameter V2 setup returned " + DescribeStatus(v2Status) + "."
                        : $"Control parameter V2 query returned {DescribeStatus(queryStatus)} and setup returned {DescribeStatus(v2Status)}.");
            }
        }

        // Reached when V2 is absent or its set call failed; mirrors the V2 steps without the house
        // sync tuning.
        if (_getControlParametersV1Delegate is not null && _setControlParametersV1Delegate is not null)
        {
            var v1QueryStatus = TryGetControlParametersV1(deviceHandle, out var controlParameters);
            if (v1QueryStatus != NvapiOk)
            {
                controlParameters = NvGSyncControlParametersV1.Create();
                ApplyBaselineControlParameters(ref controlParameters);
            }

            if (!preserveExistingParameters)
            {
                ApplyBaselineControlParameters(ref controlParameters);
            }
            else if (controlParameters.Interval == 0)
            {
                controlParameters.Interval = 1;
            }

            controlParameters.Source = syncSource;
            controlParameters.SyncSourceIsOutput = false;

            var v1Status = _setControlParametersV1Delegate(deviceHandle, ref controlParameters);
            if (v1Status == NvapiOk)
            {
                return new NvapiSyncMutationResult(
                    true,
                    v1QueryStatus == NvapiOk
                        ? "Control parameters configured for " + DescribeSyncSource(syncSource) + " with V1."
                        : $"Control parameter V1 query returned {DescribeStatus(v1QueryStatus)}; {DescribeSyncSource(syncSource)} V1 setup succeeded.");
            }

            return new NvapiSyncMutationResult(
                false,
                v1QueryStatus == NvapiOk
                    ? "Control parameter V1 setup returned " + DescribeStatus(v1Status) + "."
                    : $"Control parameter V1 query returned {DescribeStatus(v1QueryStatus)} and setup returned {DescribeStatus(v1Status)}.");
        }

        return new NvapiSyncMutationResult(false, "Control parameter entry points are not available.");
    }

    /// <summary>
    /// Baseline used when no board values are available or preservation is off: rising edge,
    /// interval 1, no video mode. The caller sets the source separately.
    /// </summary>
    private static void ApplyBaselineControlParameters(ref NvGSyncControlParameters controlParameters)
    {
        controlParameters.Polarity = NvapiGSyncPolarity.RisingEdge;
        controlParameters.Interval = 1;
        controlParameters.VideoMode = NvapiGSyncVideoMode.None;
    }

    private static void ApplyBaselineControlParameters(ref NvGSyncControlParametersV1 controlParameters)
    {
        controlParameters.Polarity = NvapiGSyncPolarity.RisingEdge;
        controlParameters.Interval = 1;
        controlParameters.VideoMode = NvapiGSyncVideoMode.None;
    }

    /// <summary>
    /// Writes every display of one board back as unsynced in a single call. A board whose topology
    /// is empty or unreadable is reported as already clear.
    /// </summary>
    private static NvapiSyncMutationResult ClearTopology(IntPtr deviceHandle)
    {
        if (_setSyncStateSettingsDelegate is null)
        {
            return new NvapiSyncMutationResult(false, "NvAPI_GSync_SetSyncStateSettings is not available.");
        }

        var currentDisplays = GetTopologyDisplaysForMutation(deviceHandle);
        if (currentDisplays.Count == 0)
        {
            return new NvapiSyncMutationResult(true, "No active topology to clear.");
        }

        var clearedDisplays = currentDisplays
            .Select(display =>
            {
                var updated = display;
                updated.SyncState = NvapiGSyncDisplaySyncState.Unsynced;
                return updated;
            })
            .ToArray();

        var clearStatus = _setSyncStateSettingsDelegate(
            (uint)clearedDisplays.Length,
            clearedDisplays,
            0);

        if (clearStatus != NvapiOk)
        {
            return new NvapiSyncMutationResult(
                false,
                $"Failed to clear current sync topology: {DescribeStatus(clearStatus)}.");
        }

        return new NvapiSyncMutationResult(true, "Topology cleared.");
    }

    /// <summary>
    /// Stops at the first board that fails; boards before it stay cleared.
    /// </summary>
    private static NvapiSyncMutationResult ClearTopologies(IReadOnlyList<IntPtr> handles)
    {
        foreach (var handle in handles)
        {
            var result = ClearTopology(handle);
            if (!result.Success)
            {
                return result;
            }
        }

        return new NvapiSyncMutationResult(true, "Topologies cleared.");
    }

    /// <summary>
    /// Writes all given displays in one SetSyncStateSettings call with flags 0. The delegate is not
    /// null-checked here, because both callers are reached only after ApplySync has checked it. The
    /// failure message is just the described status; callers add their own context.
    /// </summary>
    private static NvapiSyncMutationResult ApplyTopology(IReadOnlyList<NvGSyncDisplay> displaysToApply)
    {
        var applyStatus = _setSyncStateSettingsDelegate!(
            (uint)displaysToApply.Count,
            displaysToApply.ToArray(),
            0);

        if (applyStatus != NvapiOk)
        {
            return new NvapiSyncMutationResult(false, DescribeStatus(applyStatus));
        }

        return new NvapiSyncMutationResult(true, "Topology applied.");
    }

    /// <summary>
    /// Rebuilds the structs to write from a fresh read of every board's topology and applies the
    /// desired state to each. When a display is absent from the fresh read, the older struct from
    /// fallbackDisplaysById is used. Only a display absent from both aborts the call, naming its ID
    /// in 8-digit hex, e.g. 0x0000002A for 42.
    /// </summary>
    private static ResolvedDisplaysToApply ResolveDisplaysToApply(
        IReadOnlyList<IntPtr> handles,
        IReadOnlyDictionary<uint, NvGSyncDisplay> fallbackDisplaysById,
        IReadOnlyDictionary<uint, NvapiGSyncDisplaySyncState> desiredSyncStates)
    {
        var currentDisplaysByDisplayId = new Dictionary<uint, NvGSyncDisplay>();
        foreach (var handle in handles)
        {
            foreach (var display in GetTopologyDisplaysForMutation(handle))
            {
                currentDisplaysByDisplayId[display.DisplayId] = display;
            }
        }

        var resolved = new List<NvGSyncDisplay>(desiredSyncStates.Count);
        foreach (var entry in desiredSyncStates.OrderBy(entry => entry.Key))
        {
            if (!currentDisplaysByDisplayId.TryGetValue(entry.Key, out var display) &&
                !fallbackDisplaysById.TryGetValue(entry.Key, out display))
            {
                return new ResolvedDisplaysToApply(
                    false,
                    $"Display 0x{entry.Key:X8} is no longer present in the current sync topology.",
                    Array.Empty<NvGSyncDisplay>());
            }

            display.SyncState = entry.Value;
            resolved.Add(display);
        }

        return new ResolvedDisplaysToApply(true, null, resolved.ToArray());
    }

    /// <summary>
    /// For each board, calls AdjustSyncDelay for sync skew and then for startup, each time with a
    /// newly created delay struct whose line and pixel fields are zero and a step count of zero.
    /// Returns at the first failing call; an absent entry point counts as success with a note.
    /// </summary>
    private static NvapiSyncMutationResult AdjustSyncDelays(IReadOnlyList<IntPtr> handles)
    {
        if (_adjustSyncDelayDelegate is null)
        {
            return new NvapiSyncMutationResult(true, "Sync delay adjustment not available.");
        }

        foreach (var handle in handles)
        {
            var zeroDelay = NvGSyncDelay.Create();
            uint zeroSteps = 0;
            var zeroStepsStatus = _adjustSyncDelayDelegate(handle, NvapiGSyncDelayType.SyncSkew, ref zeroDelay, ref zeroSteps);
            if (zeroStepsStatus != NvapiOk)
            {
                return new NvapiSyncMutationResult(false, "AdjustSyncDelay(syncSkew) returned " + DescribeStatus(zeroStepsStatus) + ".");
            }

            var zeroStartupDelay = NvGSyncDelay.Create();
            uint zeroStartupSteps = 0;
            var zeroStartupStatus = _adjustSyncDelayDelegate(handle, NvapiGSyncDelayType.Startup, ref zeroStartupDelay, ref zeroStartupSteps);
            if (zeroStartupStatus != NvapiOk)
            {
                return new NvapiSyncMutationResult(false, "AdjustSyncDelay(startup) returned " + DescribeStatus(zeroStartupStatus) + ".");
            }
        }

        return new NvapiSyncMutationResult(true, "Sync delays adjusted.");
    }

    /// <summary>
    /// Polls every board up to GenlockVerificationAttempts times. A poll is satisfied when some
    /// board reports the expected source, the server and every client show their expected states,
    /// house sync is present on some board (when requireExternalSignal is set), and no board has a
    /// read error. A satisfied poll with any GPU locked succeeds at once. Otherwise, satisfied
    /// polls with a sync signal must come GenlockConfigurationConfirmationThreshold times in a row:
    /// satisfied with signal on polls 3 and 4 succeeds at poll 4, while an unsatisfied poll 4
    /// resets the count to 0.
    /// </summary>
    private static NvapiSyncMutationResult VerifyAppliedState(
        IReadOnlyList<IntPtr> handles,
        NvapiGSyncSyncSource expectedSource,
        uint serverDisplayId,
        IReadOnlySet<uint> clientIds,
        bool requireExternalSignal)
    {
        var consecutiveExternalSignalMatches = 0;

        for (var attempt = 0; attempt < GenlockVerificationAttempts; attempt++)
        {
            // There is no pause before the first poll, so a board that is already locked is
            // confirmed without waiting.
            if (attempt > 0)
            {
                Thread.Sleep(GenlockVerificationPollDelayMs);
            }

            var handleSnapshots = handles
                .Select(CaptureVerificationSnapshot)
                .ToList();

            // Each condition is met if any one board shows it, not every board. Only the error
            // check below requires all boards.
            var sourceObserved = handleSnapshots.Any(snapshot =>
                snapshot.ControlSource == expectedSource);

            // The server must report "server" and every client must report "client", each on
            // whichever board it is attached to. With an empty client set, only the server state is
            // checked.
            var desiredObserved = handleSnapshots.Any(snapshot =>
                snapshot.DisplayStates.TryGetValue(serverDisplayId, out var serverState) &&
                string.Equals(serverState, DisplayStateServer, StringComparison.OrdinalIgnoreCase)) &&
                clientIds.All(clientId => handleSnapshots.Any(snapshot => snapshot.DisplayStates.TryGetValue(clientId, out var clientState) &&
                                          string.Equals(clientState, DisplayStateClient, StringComparison.OrdinalIgnoreCase)));

            // Without requireExternalSignal the house sync test passes; the genlock path always
            // sets it.
            var houseSyncObserved = !requireExternalSignal || handleSnapshots.Any(snapshot => snapshot.HouseSyncPresent);
            var signalObserved = handleSnapshots.Any(snapshot => snapshot.AnySyncSignal);
            var gpuLockObserved = handleSnapshots.Any(snapshot => snapshot.AnyGpuSynced);
            var hasNoErrors = handleSnapshots.All(snapshot => snapshot.Errors.Count == 0);

            var allSatisfied = sourceObserved && desiredObserved && houseSyncObserved && hasNoErrors;

            if (allSatisfied && gpuLockObserved)
            {
                return new NvapiSyncMutationResult(true, "Genlock lock confirmed.");
            }

            if (allSatisfied && signalObserved)
            {
                consecutiveExternalSignalMatches++;
                if (consecutiveExternalSignalMatches >= GenlockConfigurationConfirmationThreshold)
                {
                    return new NvapiSyncMutationResult(true, "Genlock configuration confirmed.");
                }
            }
            else
            {
                consecutiveExternalSignalMatches = 0;
            }
        }

        return new NvapiSyncMutationResult(false, "Genlock lock could not be confirmed after apply.");
    }

    /// <summary>
    /// Reads one board's control source, status parameters, topology and per-GPU status, and
    /// records each failed read as an error string; any entry in Errors makes that poll
    /// unsatisfied. A topology with neither GPUs nor displays is also recorded as an error, because
    /// that is the shape GetTopology returns on failure.
    /// </summary>
    private static SyncVerificationSnapshot CaptureVerificationSnapshot(IntPtr deviceHandle)
    {
        var errors = new List<string>();

        var controlStatus = TryGetControlSource(deviceHandle, out var controlSource);
        if (controlStatus != NvapiOk)
        {
            errors.Add("controls=" + DescribeStatus(controlStatus));
        }

        var statusParameters = NvGSyncStatusParameters.Create();
        var statusParametersStatus = _getStatusParametersDelegate is null
            ? NvapiError
            : _getStatusParametersDelegate(deviceHandle, ref statusParameters);
        if (statusParametersStatus != NvapiOk)
        {
            errors.Add("status=" + DescribeStatus(statusParametersStatus));
        }

        var topology = GetTopology(deviceHandle);
        if (topology.Gpus.Count == 0 && topology.Displays.Count == 0)
        {
            errors.Add("topology=empty");
        }

        var gpuStatuses = GetGpuStatuses(deviceHandle, topology.Gpus);
        foreach (var gpuStatus in gpuStatuses.Where(status => !string.IsNullOrWhiteSpace(status.Error)))
        {
            errors.Add("gpu=" + gpuStatus.Error);
        }

        // DisplayStates maps display IDs to the state codes produced by GetTopology, which
        // VerifyAppliedState compares with DisplayStateServer and DisplayStateClient.
        return new SyncVerificationSnapshot(
            ControlSource: controlStatus == NvapiOk ? controlSource : null,
            HouseSyncPresent: statusParametersStatus == NvapiOk && statusParameters.HouseSyncPresent,
            AnyGpuSynced: gpuStatuses.Any(status => status.IsSynced),
            AnySyncSignal: gpuStatuses.Any(status => status.IsSyncSignalAvailable),
            DisplayStates: topology.Displays.ToDictionary(
                display => display.DisplayId,
                display => display.SyncStateCode),
            Errors: errors);
    }

    /// <summary>
    /// Reports one entry per RJ45 connector with a 1-based PortIndex. Input and output map to their
    /// direction codes and any other value to unused; a nonzero Rj45Ethernet entry sets HasError.
    /// Null status parameters, meaning the read failed, give no ports.
    /// </summary>
    private static IReadOnlyList<NvapiSyncPortInfo> BuildPorts(NvGSyncStatusParameters? statusParameters)
    {
        if (statusParameters is null)
        {
            return Array.Empty<NvapiSyncPortInfo>();
        }

        var parameters = statusParameters.Value;
        var ports = new List<NvapiSyncPortInfo>(NvapiMaxRj45PerGsync);
        for (var index = 0; index < NvapiMaxRj45PerGsync; index++)
        {
            var direction = parameters.Rj45Io[index] switch
            {
                NvapiGSyncRj45Io.Input => PortDirectionInput,
                NvapiGSyncRj45Io.Output => PortDirectionOutput,
                _ => PortDirectionUnused,
            };

            ports.Add(new NvapiSyncPortInfo(
                PortIndex: index + 1,
                DirectionCode: direction,
                HasError: parameters.Rj45Ethernet[index] != 0));
        }

        return ports;
    }

    /// <summary>
    /// With no active display the mode is off regardless of source. Otherwise VSync means frame
    /// lock, house sync means genlock, and a null or unrecognized source gives the generic active
    /// code.
    /// </summary>
    private static string DeriveSyncModeCode(NvapiGSyncSyncSource? source, bool anyActiveDisplay)
    {
        if (!anyActiveDisplay)
        {
            return SyncModeOff;
        }

        return source switch
        {
            NvapiGSyncSyncSource.VSync => SyncModeFrameLock,
            NvapiGSyncSyncSource.HouseSync => SyncModeGenlock,
            _ => SyncModeActive,
        };
    }

    /// <summary>
    /// Unlike DeriveSyncModeCode, a null source yields the none code; only an unrecognized non-null
    /// source yields unknown.
    /// </summary>
    private static string DeriveSyncSourceCode(NvapiGSyncSyncSource? source, bool anyActiveDisplay)
    {
        if (!anyActiveDisplay || source is null)
        {
            return SyncSourceNone;
        }

        return source switch
        {
            NvapiGSyncSyncSource.VSync => SyncSourceVsync,
            NvapiGSyncSyncSource.HouseSync => SyncSourceHouseSync,
            _ => SyncSourceUnknown,
        };
    }

    /// <summary>
    /// Checked in order. A house sync present flag, or a nonzero incoming house sync rate, reports
    /// a house sync signal at the incoming rate. Failing that, a board with an RJ45 input, a GPU
    /// that sees a sync signal and a nonzero refresh rate reports a frame lock signal at the
    /// refresh rate. Otherwise, or when the status read failed, the result is null.
    /// </summary>
    private static NvapiSyncIncomingSignalInfo? BuildIncomingSignal(
        NvGSyncStatusParameters? statusParameters,
        IReadOnlyList<NvapiGpuSyncInfo> gpuStatuses)
    {
        // When the present flag is set but the incoming rate is 0, the signal is reported at 0 Hz.
        if (statusParameters is not null && statusParameters.Value.HouseSyncPresent)
        {
            return new NvapiSyncIncomingSignalInfo(
                SignalHouseSync,
                true,
                NormalizeReportedSyncFrequency(statusParameters.Value.HouseSyncIncoming));
        }

        if (statusParameters is not null && statusParameters.Value.HouseSyncIncoming > 0)
        {
            return new NvapiSyncIncomingSignalInfo(
                SignalHouseSync,
                true,
                NormalizeReportedSyncFrequency(statusParameters.Value.HouseSyncIncoming));
        }

        if (HasFrameLockInputPort(statusParameters) &&
            gpuStatuses.Any(status => status.IsSyncSignalAvailable) &&
            statusParameters is not null &&
            statusParameters.Value.RefreshRate > 0)
        {
            return new NvapiSyncIncomingSignalInfo(
                SignalFrameLock,
                true,
                NormalizeReportedSyncFrequency(statusParameters.Value.RefreshRate));
        }

        return null;
    }

    private static bool HasFrameLockInputPort(NvGSyncStatusParameters? statusParameters)
    {
        if (statusParameters is null)
        {
            return false;
        }

        return statusParameters.Value.Rj45Io.Any(direction => direction == NvapiGSyncRj45Io.Input);
    }

    /// <summary>
    /// Precedence: off without an active display; locked when any GPU reports sync; signal present
    /// in genlock mode with an incoming signal, or when any GPU sees a sync signal; unlocked
    /// otherwise.
    /// </summary>
    private static string DeriveLockStateCode(
        string syncModeCode,
        NvapiSyncIncomingSignalInfo? incomingSync,
        bool anyActiveDisplay,
        IReadOnlyList<NvapiGpuSyncInfo> gpuStatuses)
    {
        if (!anyActiveDisplay)
        {
            return LockStateOff;
        }

        if (gpuStatuses.Any(status => status.IsSynced))
        {
            return LockStateLocked;
        }

        if (string.Equals(syncModeCode, SyncModeGenlock, StringComparison.OrdinalIgnoreCase) && incomingSync?.IsPresent == true)
        {
            return LockStateSignalPresent;
        }

        if (gpuStatuses.Any(status => status.IsSyncSignalAvailable))
        {
            return LockStateSignalPresent;
        }

        return LockStateUnlocked;
    }

    /// <summary>
    /// Divides by 10 until the value is at most 240: 5994 becomes 599.4 and then 59.94, while 60
    /// stays 60 and 0 stays 0. A raw 240 and a raw 2400 both read as 240.
    /// </summary>
    private static double NormalizeReportedSyncFrequency(uint rawValue)
    {
        if (rawValue == 0)
        {
            return 0;
        }

        var normalized = (double)rawValue;
        while (normalized > 240.0)
        {
            normalized /= 10.0;
        }

        return normalized;
    }

    /// <summary>
    /// The input is trimmed and lowercased before matching the SyncMode constants, so surrounding
    /// spaces and letter case in the input are ignored. On failure the out values still hold the
    /// VSync/Framelock defaults, which ApplySync does not use.
    /// </summary>
    private static bool TryResolveSyncMode(
        string mode,
        out NvapiGSyncSyncSource syncSource,
        out string modeLabel)
    {
        syncSource = NvapiGSyncSyncSource.VSync;
        modeLabel = "Framelock";

        if (string.IsNullOrWhiteSpace(mode))
        {
            return false;
        }

        switch (mode.Trim().ToLowerInvariant())
        {
            case SyncModeFrameLock:
                syncSource = NvapiGSyncSyncSource.VSync;
                modeLabel = "Framelock";
                return true;
            case SyncModeGenlock:
                syncSource = NvapiGSyncSyncSource.HouseSync;
                modeLabel = "Genlock";
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Used only in messages; any value other than the two known sources prints Unknown.
    /// </summary>
    private static string DescribeSyncSource(NvapiGSyncSyncSource syncSource)
    {
        return syncSource switch
        {
            NvapiGSyncSyncSource.VSync => "VSync",
            NvapiGSyncSyncSource.HouseSync => "House sync",
            _ => "Unknown",
        };
    }

    /// <summary>
    /// Same enumeration as QueryStatus, but returns only the nonzero handles among the first
    /// deviceCount entries. DisableSync compares the no-device error text verbatim, so changing
    /// that text here changes DisableSync's result.
    /// </summary>
    private static EnumerateSyncDeviceHandlesResult EnumerateSyncDeviceHandles()
    {
        if (_enumSyncDevicesDelegate is null)
        {
            return new EnumerateSyncDeviceHandlesResult(
                Success: false,
                Handles: Array.Empty<IntPtr>(),
                Error: "NvAPI_GSync_EnumSyncDevices is not available.");
        }

        var deviceHandles = new IntPtr[NvapiMaxGsyncDevices];
        var deviceCount = (uint)deviceHandles.Length;
        var enumStatus = _enumSyncDevicesDelegate(deviceHandles, ref deviceCount);

        if (enumStatus == NvapiNvidiaDeviceNotFound || deviceCount == 0)
        {
            return new EnumerateSyncDeviceHandlesResult(
                Success: false,
                Handles: Array.Empty<IntPtr>(),
                Error: "No sync device was detected.");
        }

        if (enumStatus != NvapiOk)
        {
            return new EnumerateSyncDeviceHandlesResult(
                Success: false,
                Handles: Array.Empty<IntPtr>(),
                Error: "NvAPI_GSync_EnumSyncDevices failed: " + DescribeStatus(enumStatus) + ".");
        }

        return new EnumerateSyncDeviceHandlesResult(
            Success: true,
            Handles: deviceHandles.Take((int)deviceCount).Where(handle => handle != IntPtr.Zero).ToArray(),
            Error: null);
    }

    /// <summary>
    /// Returns the first non-blank argument, so in QueryStatus a capabilities error hides any later
    /// status or control error; all blank gives null.
    /// </summary>
    private static string? FirstError(params string?[] values)
    {
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
    }

    /// <summary>
    /// Uses double-checked initialization: the unlocked read returns quickly once initialized, and
    /// the locked re-check keeps two threads from both initializing. Delegates are resolved once. A
    /// failed or absent NvAPI_Initialize returns false with _initializationError set, and the next
    /// call tries NvAPI_Initialize again.
    /// </summary>
    private static bool EnsureInitialized()
    {
        if (_initialized)
        {
            return true;
        }

        lock (SyncRoot)
        {
            if (_initialized)
            {
                return true;
            }

            if (!_delegatesLoaded)
            {
                _initializeDelegate = GetDelegate<NvApiInitializeDelegate>(FunctionIdInitialize);
                _getErrorMessageDelegate = GetDelegate<NvApiGetErrorMessageDelegate>(FunctionIdGetErrorMessage);
                _enumSyncDevicesDelegate = GetDelegate<NvApiGSyncEnumSyncDevicesDelegate>(FunctionIdEnumSyncDevices);
                _queryCapabilitiesDelegate = GetDelegate<NvApiGSyncQueryCapabilitiesDelegate>(FunctionIdQueryCapabilities);
                _getTopologyDelegate = GetDelegate<NvApiGSyncGetTopologyDelegate>(FunctionIdGetTopology);
                _getStatusParametersDelegate = GetDelegate<NvApiGSyncGetStatusParametersDelegate>(FunctionIdGetStatusParameters);
                _getSyncStatusDelegate = GetDelegate<NvApiGSyncGetSyncStatusDelegate>(FunctionIdGetSyncStatus);
                _getControlParametersDelegate = GetDelegate<NvApiGSyncGetControlParametersDelegate>(FunctionIdGetControlParameters);
                // Same function ID as the V2 getter; the struct version the caller passes decides
                // the layout, and the V1 setter below pairs with the V2 setter the same way.
                _getControlParametersV1Delegate = GetDelegate<NvApiGSyncGetControlParametersV1Delegate>(FunctionIdGetControlParameters);
                _setControlParametersDelegate = GetDelegate<NvApiGSyncSetControlParametersDelegate>(FunctionIdSetControlParameters);
                _setControlParametersV1Delegate = GetDelegate<NvApiGSyncSetControlParametersV1Delegate>(FunctionIdSetControlParameters);
                _adjustSyncDelayDelegate = GetDelegate<NvApiGSyncAdjustSyncDelayDelegate>(FunctionIdAdjustSyncDelay);
                _setSyncStateSettingsDelegate = GetDelegate<NvApiGSyncSetSyncStateSettingsDelegate>(FunctionIdSetSyncStateSettings);
                _delegatesLoaded = true;
            }

            if (_initializeDelegate is null)
            {
                _initializationError = "NvAPI_Initialize is not available.";
                return false;
            }

            // Called on every EnsureInitialized call until it first succeeds.
            var initStatus = _initializeDelegate();
            if (initStatus != NvapiOk)
            {
                _initializationError = "NvAPI_Initialize failed: " + DescribeStatus(initStatus) + ".";
                return false;
            }

            _initializationError = null;
            _initialized = true;
            return true;
        }
    }

    /// <summary>
    /// A zero address, from an unknown ID or an absent DLL, becomes null, so the entry-point checks
    /// can treat the function as unavailable.
    /// </summary>
    private static TDelegate? GetDelegate<TDelegate>(uint functionId) where TDelegate : Delegate
    {
        var address = QueryInterface(functionId);
        return address == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<TDelegate>(address);
    }

    /// <summary>
    /// Builds the symbolic name, or NVAPI_STATUS_&lt;n&gt; for an unlisted code such as -104. When
    /// GetErrorMessage succeeds and returns non-blank text, that text is appended in parentheses.
    /// </summary>
    private static string DescribeStatus(int status)
    {
        var statusName = status switch
        {
            NvapiOk => "NVAPI_OK",
            NvapiError => "NVAPI_ERROR",
            NvapiLibraryNotFound => "NVAPI_LIBRARY_NOT_FOUND",
            NvapiInvalidArgument => "NVAPI_INVALID_ARGUMENT",
            NvapiNvidiaDeviceNotFound => "NVAPI_NVIDIA_DEVICE_NOT_FOUND",
            NvapiInvalidUserPrivilege => "NVAPI_INVALID_USER_PRIVILEGE",
            NvapiInsufficientBuffer => "NVAPI_INSUFFICIENT_BUFFER",
            NvapiInvalidSyncTopology => "NVAPI_INVALID_SYNC_TOPOLOGY",
            _ => $"NVAPI_STATUS_{status}",
        };

        if (_getErrorMessageDelegate is null)
        {
            return statusName;
        }

        // The buffer starts zeroed, so bytes the driver does not write are trimmed off along with
        // trailing spaces.
        var descriptionBytes = new byte[64];
        var messageStatus = _getErrorMessageDelegate(status, descriptionBytes);
        if (messageStatus != NvapiOk)
        {
            return statusName;
        }

        var description = System.Text.Encoding.ASCII.GetString(descriptionBytes).TrimEnd('\0', ' ');
        return string.IsNullOrWhiteSpace(description) ? statusName : statusName + " (" + description + ")";
    }

    private static IntPtr QueryInterface(uint functionId)
    {
        // The NVAPI DLL name depends on process bitness: nvapi64.dll for 64-bit processes and
        // nvapi.dll for 32-bit ones. Both export nvapi_QueryInterface.
        // Without the DLL (no NVIDIA driver) every function reads as missing: NVAPI unavailable.
        try
        {
            return Environment.Is64BitProcess
                ? NvApi64QueryInterface(functionId)
                : NvApi32QueryInterface(functionId);
        }
        catch (DllNotFoundException)
        {
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Packs the marshaled struct size into the low 16 bits and the layout version above them.
    /// NvGSyncDelay's five uints take 20 bytes, so version 1 yields 0x00010014. Because
    /// Marshal.SizeOf runs at run time, structs holding IntPtr report their size for the current
    /// process bitness.
    /// </summary>
    private static uint MakeVersion<T>(uint version) where T : struct
    {
        return (uint)Marshal.SizeOf<T>() | (version << 16);
    }

    /// <summary>
    /// Result of ResolveDisplaysToApply; Displays is empty whenever Success is false.
    /// </summary>
    private sealed record ResolvedDisplaysToApply(
        bool Success,
        string? Message,
        IReadOnlyList<NvGSyncDisplay> Displays);

    /// <summary>
    /// Field order and packing must match the native capabilities struct; Version must be set
    /// through Create before the query.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncCapabilities
    {
        public uint Version;
        public uint BoardId;
        public uint Revision;
        public uint CapabilityFlags;
        public uint ExtendedRevision;
        public uint BitFlags;
        public uint MaxMulDivValue;

        /// <summary>
        /// Bit 0 of BitFlags; TryResolveHouseSyncTuning requires it together with a nonzero
        /// MaxMulDivValue.
        /// </summary>
        public bool IsMultiplyDivideSupported => (BitFlags & 0x00000001u) != 0;

        public static NvGSyncCapabilities Create()
        {
            return new NvGSyncCapabilities { Version = MakeVersion() };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncCapabilities>(3u);
        }
    }

    /// <summary>
    /// Filled only by the topology reads. Its IntPtr fields make its size, and so its version
    /// value, differ between 32- and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncGpu
    {
        public uint Version;
        public IntPtr PhysicalGpuHandle;
        public NvapiGSyncGpuTopologyConnector Connector;
        public IntPtr ProxyPhysicalGpuHandle;
        public uint BitFlags;

        public bool IsSynced => (BitFlags & 0x00000001u) != 0;

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncGpu>(1u);
        }
    }

    /// <summary>
    /// Read from the topology and written back through SetSyncStateSettings. The mutation paths
    /// change only SyncState; every other field passes through as read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncDisplay
    {
        public uint Version;
        public uint DisplayId;
        public uint BitFlags;
        public NvapiGSyncDisplaySyncState SyncState;

        /// <summary>
        /// Bit 0 of BitFlags, carried into the QueryStatus topology entries.
        /// </summary>
        public bool IsMasterable => (BitFlags & 0x00000001u) != 0;

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncDisplay>(1u);
        }
    }

    /// <summary>
    /// Delay struct used both inside the control parameters and on its own with AdjustSyncDelay.
    /// Create sets only Version and leaves the line and pixel fields zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncDelay
    {
        public uint Version;
        public uint NumLines;
        public uint NumPixels;
        public uint MaxLines;
        public uint MinPixels;

        public static NvGSyncDelay Create()
        {
            return new NvGSyncDelay { Version = MakeVersion() };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncDelay>(1u);
        }
    }

    /// <summary>
    /// V1 layout of the control parameters. The V2 struct below repeats these fields in the same
    /// order and adds the multiply/divide mode and value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncControlParametersV1
    {
        public uint Version;
        public NvapiGSyncPolarity Polarity;
        public NvapiGSyncVideoMode VideoMode;
        public uint Interval;
        public NvapiGSyncSyncSource Source;
        public uint BitFlags;
        public NvGSyncDelay SyncSkew;
        public NvGSyncDelay StartupDelay;

        /// <summary>
        /// Bit 0x2 of BitFlags; the setter changes only that bit.
        /// </summary>
        public bool SyncSourceIsOutput
        {
            readonly get => (BitFlags & 0x00000002u) != 0;
            set => BitFlags = value ? (BitFlags | 0x00000002u) : (BitFlags & ~0x00000002u);
        }

        /// <summary>
        /// The nested delay structs are marshaled inline and carry their own Version, so they are
        /// versioned here too.
        /// </summary>
        public static NvGSyncControlParametersV1 Create()
        {
            return new NvGSyncControlParametersV1
            {
                Version = MakeVersion(),
                SyncSkew = NvGSyncDelay.Create(),
                StartupDelay = NvGSyncDelay.Create(),
            };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncControlParametersV1>(1u);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncControlParameters
    {
        public uint Version;
        public NvapiGSyncPolarity Polarity;
        public NvapiGSyncVideoMode VideoMode;
        public uint Interval;
        public NvapiGSyncSyncSource Source;
        public uint BitFlags;
        public NvGSyncDelay SyncSkew;
        public NvGSyncDelay StartupDelay;
        public NvapiGSyncMultiplyDivideMode MultiplyDivideMode;
        /// <summary>
        /// A byte after a uint-sized enum; Marshal.SizeOf includes any trailing padding, so the
        /// version value reflects the padded size.
        /// </summary>
        public byte MultiplyDivideValue;

        public bool SyncSourceIsOutput
        {
            readonly get => (BitFlags & 0x00000002u) != 0;
            set => BitFlags = value ? (BitFlags | 0x00000002u) : (BitFlags & ~0x00000002u);
        }

        public static NvGSyncControlParameters Create()
        {
            return new NvGSyncControlParameters
            {
                Version = MakeVersion(),
                SyncSkew = NvGSyncDelay.Create(),
                StartupDelay = NvGSyncDelay.Create(),
            };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncControlParameters>(2u);
        }
    }

    /// <summary>
    /// Per-GPU result of GetSyncStatus; the uint flags are exposed as booleans that treat any
    /// nonzero value as true.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncStatus
    {
        public uint Version;
        public uint IsSyncedValue;
        public uint IsStereoSyncedValue;
        public uint IsSyncSignalAvailableValue;

        public bool IsSynced => IsSyncedValue != 0;
        public bool IsSyncSignalAvailable => IsSyncSignalAvailableValue != 0;

        public static NvGSyncStatus Create()
        {
            return new NvGSyncStatus { Version = MakeVersion() };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncStatus>(1u);
        }
    }

    /// <summary>
    /// Read by QueryStatus, house sync tuning and verification; HouseSyncIncoming and RefreshRate
    /// feed both the tuning ratio and the reported frequency.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct NvGSyncStatusParameters
    {
        public uint Version;
        public uint RefreshRate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvapiMaxRj45PerGsync)]
        public NvapiGSyncRj45Io[] Rj45Io;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvapiMaxRj45PerGsync)]
        public uint[] Rj45Ethernet;
        public uint HouseSyncIncoming;
        public uint HouseSyncValue;
        public uint BitFlags;

        public bool HouseSyncPresent => HouseSyncValue != 0;

        /// <summary>
        /// Allocates both arrays with NvapiMaxRj45PerGsync entries, the length the ByValArray
        /// attributes declare, so the struct can be marshaled to the driver and BuildPorts can
        /// index each port.
        /// </summary>
        public static NvGSyncStatusParameters Create()
        {
            return new NvGSyncStatusParameters
            {
                Version = MakeVersion(),
                Rj45Io = new NvapiGSyncRj45Io[NvapiMaxRj45PerGsync],
                Rj45Ethernet = new uint[NvapiMaxRj45PerGsync],
            };
        }

        public static uint MakeVersion()
        {
            return MakeVersion<NvGSyncStatusParameters>(2u);
        }
    }

    /// <summary>
    /// One board's view at one verification poll; VerifyAppliedState combines the snapshots of all
    /// boards.
    /// </summary>
    private sealed record SyncVerificationSnapshot(
        NvapiGSyncSyncSource? ControlSource,
        bool HouseSyncPresent,
        bool AnyGpuSynced,
        bool AnySyncSignal,
        IReadOnlyDictionary<uint, string> DisplayStates,
        IReadOnlyList<string> Errors);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiInitializeDelegate();

    /// <summary>
    /// The driver writes into description; DescribeStatus passes a 64-byte array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGetErrorMessageDelegate(int status, [Out] byte[] description);

    /// <summary>
    /// count is in/out: the capacity on entry and the number of boards found on return.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncEnumSyncDevicesDelegate([Out] IntPtr[] handles, ref uint count);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncQueryCapabilitiesDelegate(IntPtr deviceHandle, ref NvGSyncCapabilities capabilities);

    /// <summary>
    /// Either array may be null to query counts only; both topology readers rely on that for their
    /// first call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncGetTopologyDelegate(
        IntPtr deviceHandle,
        ref uint gpuCount,
        [In, Out] NvGSyncGpu[]? gpus,
        ref uint displayCount,
        [In, Out] NvGSyncDisplay[]? displays);

    /// <summary>
    /// Accepts displays from any board in one call; ApplyTopology, ClearTopology and DisableSync
    /// all pass flags 0.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncSetSyncStateSettingsDelegate(
        uint displayCount,
        [In] NvGSyncDisplay[] displays,
        uint flags);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncGetStatusParametersDelegate(
        IntPtr deviceHandle,
        ref NvGSyncStatusParameters statusParameters);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncGetSyncStatusDelegate(
        IntPtr deviceHandle,
        IntPtr physicalGpuHandle,
        ref NvGSyncStatus syncStatus);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncGetControlParametersDelegate(
        IntPtr deviceHandle,
        ref NvGSyncControlParameters controlParameters);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncGetControlParametersV1Delegate(
        IntPtr deviceHandle,
        ref NvGSyncControlParametersV1 controlParameters);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncSetControlParametersDelegate(
        IntPtr deviceHandle,
        ref NvGSyncControlParameters controlParameters);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncSetControlParametersV1Delegate(
        IntPtr deviceHandle,
        ref NvGSyncControlParametersV1 controlParameters);

    /// <summary>
    /// AdjustSyncDelays passes a zeroed delay and zero steps for both delay types.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NvApiGSyncAdjustSyncDelayDelegate(
        IntPtr deviceHandle,
        NvapiGSyncDelayType delayType,
        ref NvGSyncDelay delay,
        ref uint syncSteps);

    private enum NvapiGSyncGpuTopologyConnector : uint
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
    }

    /// <summary>
    /// GetTopology reports Slave and Master as the client and server codes, and ApplySync writes
    /// them for its client and server displays.
    /// </summary>
    private enum NvapiGSyncDisplaySyncState : uint
    {
        Unsynced = 0,
        Slave = 1,
        Master = 2,
    }

    private enum NvapiGSyncPolarity : uint
    {
        RisingEdge = 0,
        FallingEdge = 1,
        BothEdges = 2,
    }

    private enum NvapiGSyncVideoMode : uint
    {
        None = 0,
        Ttl = 1,
        NtscPalSecam = 2,
        Hdtv = 3,
        Composite = 4,
    }

    /// <summary>
    /// VSync is used for frame lock and HouseSync for genlock throughout this class.
    /// </summary>
    private enum NvapiGSyncSyncSource : uint
    {
        VSync = 0,
        HouseSync = 1,
    }

    private enum NvapiGSyncRj45Io : uint
    {
        Output = 0,
        Input = 1,
        Unused = 2,
    }

    /// <summary>
    /// Undefined with value 0 is what TryResolveHouseSyncTuning returns for a 1:1 ratio.
    /// </summary>
    private enum NvapiGSyncMultiplyDivideMode : uint
    {
        Undefined = 0,
        Multiply = 1,
        Divide = 2,
    }

    private enum NvapiGSyncDelayType : uint
    {
        Unknown = 0,
        SyncSkew = 1,
        Startup = 2,
    }
}
