// Part of the stand-in for the NVIDIA agent program (see Program.cs): the simulated GPU, its displays
// and sync board, loaded from the displays file.
using System.Globalization;
using System.Text.Json;
using CynoRo.Nvidia;
using CynoRo.Nvidia.AgentProtocol;

namespace CynoRo.NvidiaAgent;

internal sealed record GpuFile(string GpuName, string? DriverVersion, List<DisplayFile> Displays, SyncBoardFile? SyncBoard);

internal sealed record DisplayFile(
    string DisplayId,
    string Connector,
    bool PhysicallyConnected,
    bool Active,
    bool Primary,
    string? Edid,
    EdidTimingInfo? CurrentTiming,
    List<EdidTimingInfo>? Modes,
    string? MosaicGroupId);

internal sealed record SyncBoardFile(
    uint BoardId,
    string? FirmwareVersion,
    List<string> DisplayIds,
    List<SyncPortFile> Ports,
    bool HouseSyncPresent,
    double HouseSyncFrequencyHz);

internal sealed record SyncPortFile(string DirectionCode, bool HasError);

/// <summary>
/// The GPU, its displays and its sync board as the driver would hold them. EDID overrides, display
/// modes and the sync topology change only in memory; the file is the state at start.
/// </summary>
internal sealed class SimulatedGpu
{
    private sealed class DisplayState(DisplayFile file)
    {
        public uint Id { get; } = ParseId(file.DisplayId) ?? throw new InvalidDataException($"Display id '{file.DisplayId}' is not 8 hex digits.");
        public DisplayFile File { get; } = file;
        public byte[] HardwareEdid { get; } = Convert.FromBase64String(file.Edid ?? string.Empty);
        public byte[]? OverrideEdid { get; set; }
        public EdidTimingInfo? CurrentTiming { get; set; } = file.CurrentTiming;
    }

    private readonly GpuFile _file;
    private readonly List<DisplayState> _displays;
    private readonly JsonSerializerOptions _options;
    private string? _syncMode;
    private uint? _syncServer;
    private HashSet<uint> _syncClients = [];

    private SimulatedGpu(GpuFile file, JsonSerializerOptions options)
    {
        _file = file;
        _options = options;
        _displays = file.Displays.Select(display => new DisplayState(display)).ToList();
    }

    public static SimulatedGpu Load(string path, JsonSerializerOptions options) =>
        new(JsonSerializer.Deserialize<GpuFile>(System.IO.File.ReadAllText(path), options)
            ?? throw new InvalidDataException($"{path} holds no GPU."), options);

    public NvidiaAgentResponse Handle(NvidiaAgentRequest request)
    {
        try
        {
            return request.Command switch
            {
                "list" => NvidiaAgentResponse.Success(new NvidiaAgentListPayload(
                    _displays.Select(display => NvidiaAgentConversions.ToAgentDisplay(ToDisplayEdid(display))).ToArray())),
                "apply" => Apply(request),
                "unload" => Unload(request),
                "set-display-mode" => SetDisplayMode(request),
                "sync-apply" => ApplySync(request),
                "sync-disable" => DisableSync(),
                "sync-status" => NvidiaAgentResponse.Success(GetSyncStatus()),
                _ => NvidiaAgentResponse.Error($"Unknown command '{request.Command}'.")
            };
        }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentException)
        {
            return NvidiaAgentResponse.Error(ex.Message);
        }
    }

    private NvidiaAgentResponse Apply(NvidiaAgentRequest request)
    {
        var edid = NvidiaAgentPayloadHelper.ResolvePayload(request.Payload!);
        NvidiaAgentPayloadHelper.ValidateEdid(edid);
        if (!EdidReader.Read(edid).IsValid)
        {
            return NvidiaAgentResponse.Error("EDID header or checksum is invalid.");
        }

        var targets = FindTargets(request.DisplayId);
        foreach (var display in targets)
        {
            display.OverrideEdid = edid;
        }

        return NvidiaAgentResponse.Success(new NvidiaAgentApplyPayload(string.Join(",", targets.Select(display => display.File.DisplayId))));
    }

    private NvidiaAgentResponse Unload(NvidiaAgentRequest request)
    {
        foreach (var display in FindTargets(request.DisplayId))
        {
            display.OverrideEdid = null;
        }

        return NvidiaAgentResponse.Success(new NvidiaAgentUnloadPayload());
    }

    private NvidiaAgentResponse SetDisplayMode(NvidiaAgentRequest request)
    {
        var display = FindTargets(request.DisplayId ?? throw new ArgumentException("A display id is required.")).Single();
        var mode = JsonSerializer.Deserialize<NvidiaAgentSetDisplayModePayload>(request.Payload?.Mode ?? "null", _options)
            ?? throw new ArgumentException("A display mode is required.");
        var timing = display.File.Modes?.FirstOrDefault(candidate =>
            candidate.HorizontalActivePixels == mode.HorizontalActive &&
            candidate.VerticalActivePixels == mode.VerticalActive &&
            candidate.IsInterlaced == mode.IsInterlaced &&
            Math.Abs(candidate.RefreshRateHz - mode.RefreshRateHz) < 0.01);
        if (timing is null)
        {
            return NvidiaAgentResponse.Error($"Mode {FormatMode(mode.HorizontalActive, mode.VerticalActive, mode.IsInterlaced, mode.RefreshRateHz)} is not available on display {display.File.DisplayId}.");
        }

        display.CurrentTiming = timing;
        return NvidiaAgentResponse.Success(new NvidiaAgentSetDisplayModeResultPayload(
            $"Display {display.File.DisplayId} set to {FormatMode(timing.HorizontalActivePixels, timing.VerticalActivePixels, timing.IsInterlaced, timing.RefreshRateHz)}."));
    }

    private NvidiaAgentResponse ApplySync(NvidiaAgentRequest request)
    {
        var board = _file.SyncBoard;
        if (board is null)
        {
            return NvidiaAgentResponse.Error("No sync device was detected.");
        }

        var mode = request.Payload?.Mode?.Trim().ToLowerInvariant();
        if (mode is not ("framelock" or "genlock"))
        {
            return NvidiaAgentResponse.Error($"Unsupported sync mode '{request.Payload?.Mode}'.");
        }

        var server = request.DisplayId is null ? (uint?)null : ParseId(request.DisplayId) ?? throw new ArgumentException($"Display id '{request.DisplayId}' is not 8 hex digits.");
        var clients = (request.ClientDisplayIds ?? [])
            .Select(id => ParseId(id) ?? throw new ArgumentException($"Display id '{id}' is not 8 hex digits."))
            .Where(id => id != 0 && id != server)
            .ToHashSet();
        if (mode == "genlock" && server is null or 0)
        {
            return NvidiaAgentResponse.Error("A server display must be specified.");
        }

        if (server is null or 0 && clients.Count == 0)
        {
            return NvidiaAgentResponse.Error("At least one client display must be specified.");
        }

        var topology = board.DisplayIds.Select(id => ParseId(id)).ToHashSet();
        if (server is > 0 && !topology.Contains(server) || clients.Any(id => !topology.Contains(id)))
        {
            return NvidiaAgentResponse.Error("A selected display is not present in the current sync topology.");
        }

        if (mode == "genlock" && !board.HouseSyncPresent)
        {
            return NvidiaAgentResponse.Error("Genlock lock could not be confirmed after apply.");
        }

        (_syncMode, _syncServer, _syncClients) = (mode, server is > 0 ? server : null, clients);
        return NvidiaAgentResponse.Success(new NvidiaAgentSyncOperationPayload(
            (mode == "genlock" ? "Genlock" : "Framelock") + " configuration applied."));
    }

    private NvidiaAgentResponse DisableSync()
    {
        (_syncMode, _syncServer, _syncClients) = (null, null, []);
        return NvidiaAgentResponse.Success(new NvidiaAgentSyncOperationPayload("Sync disabled."));
    }

    /// <summary>
    /// Codes as NvapiSyncCodes names them: a board with no server or client display is off.
    /// </summary>
    private NvidiaAgentSyncStatusPayload GetSyncStatus()
    {
        var board = _file.SyncBoard;
        if (board is null)
        {
            return new NvidiaAgentSyncStatusPayload(true, null!, [], []);
        }

        var deviceId = $"gsync:1:{board.BoardId:X}";
        var active = _syncMode is not null;
        var genlock = _syncMode == "genlock";
        // Without house sync the board reports a signal with no code, as the protocol allows.
        var incoming = board.HouseSyncPresent
            ? new NvidiaAgentSyncIncomingSignal("house_sync", true, board.HouseSyncFrequencyHz)
            : new NvidiaAgentSyncIncomingSignal(null, false, 0);
        var device = new NvidiaAgentSyncDevice(
            deviceId,
            1,
            board.BoardId,
            active ? _syncMode! : "off",
            !active ? "none" : genlock ? "house_sync" : "vsync",
            active ? "locked" : "off",
            incoming,
            board.Ports.Select((port, index) => new NvidiaAgentSyncPort(index + 1, port.DirectionCode, port.HasError)).ToArray(),
            board.FirmwareVersion!,
            null!);

        var serverTiming = _displays.FirstOrDefault(display => display.Id == _syncServer)?.CurrentTiming;
        var displays = _displays
            .Where(display => board.DisplayIds.Any(id => ParseId(id) == display.Id))
            .Select(display =>
            {
                var role = display.Id == _syncServer ? "server" : _syncClients.Contains(display.Id) ? "client" : "none";
                var timing = display.CurrentTiming;
                var targetHz = timing?.RefreshRateHz ?? 0;
                var measuredHz = genlock ? board.HouseSyncFrequencyHz : serverTiming?.RefreshRateHz ?? 0;
                var upstream = role == "none"
                    ? new NvidiaAgentSyncUpstream("none", false, "unavailable", "not_applicable", 0, targetHz)
                    : new NvidiaAgentSyncUpstream(
                        genlock ? "house_sync" : "framelock",
                        true,
                        timing is null ? "no_timing" : "locked",
                        Math.Abs(measuredHz - targetHz) < 0.01 ? "match" : "mismatch",
                        measuredHz,
                        targetHz);
                return new NvidiaAgentSyncDisplay(
                    display.Id,
                    role,
                    role == "none" ? "unsynced" : role,
                    new NvidiaAgentSyncTiming(timing?.HorizontalActivePixels ?? 0, timing?.VerticalActivePixels ?? 0, targetHz, timing?.IsInterlaced ?? false),
                    [],
                    upstream,
                    deviceId);
            })
            .ToArray();
        return new NvidiaAgentSyncStatusPayload(true, null!, [device], displays);
    }

    private DisplayEdid ToDisplayEdid(DisplayState display)
    {
        var rawEdid = display.OverrideEdid ?? display.HardwareEdid;
        var (metadata, isValid, name) = EdidReader.Read(rawEdid);
        var file = display.File;
        var source = display.OverrideEdid is not null ? EdidSourceType.File
            : rawEdid.Length > 0 ? EdidSourceType.Hardware
            : EdidSourceType.Unknown;
        return new DisplayEdid(
            display.Id.ToString("X8", CultureInfo.InvariantCulture),
            name ?? file.Connector,
            $"{_file.GpuName}/{file.Connector}",
            rawEdid,
            new DisplayConnectionState(file.Active, file.PhysicallyConnected || display.OverrideEdid is not null,
                file.PhysicallyConnected, file.Active, false, source, file.Primary),
            metadata,
            isValid,
            file.Active ? display.CurrentTiming : null,
            file.Modes?.Select(mode => new DisplayModeInfo(mode.HorizontalActivePixels, mode.VerticalActivePixels, mode.IsInterlaced, mode.RefreshRateHz)).ToArray(),
            _file.DriverVersion,
            file.MosaicGroupId);
    }

    /// <summary>
    /// A null id means every display; otherwise the one display with that id.
    /// </summary>
    private List<DisplayState> FindTargets(string? displayId)
    {
        if (displayId is null)
        {
            return _displays;
        }

        var id = ParseId(displayId);
        return [_displays.FirstOrDefault(display => display.Id == id)
            ?? throw new ArgumentException($"Display '{displayId}' not found.")];
    }

    private static uint? ParseId(string displayId) =>
        uint.TryParse(displayId.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id) ? id : null;

    private static string FormatMode(int width, int height, bool interlaced, double refreshRateHz) =>
        string.Create(CultureInfo.InvariantCulture, $"{width} x {height}{(interlaced ? "i" : "")} @ {refreshRateHz:0.###} Hz");
}
