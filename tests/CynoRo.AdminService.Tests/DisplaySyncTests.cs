/*
 * Each test reaches the one service process the collection fixture started, through a new
 * DisplaySyncService client on the fixture's channel, and checks what GetSyncStatus reports after
 * ApplySync, DisableSync, SetStartupRestore or a restart. The service and its agent outlive every
 * test, so sync state carries over between tests. DisposeAsync therefore turns sync off after each
 * one, and tests that stop, restart or re-point the service bring it back in a finally block.
 * Roles reduces each display to one "role/state" string so a whole topology can be asserted at
 * once.
 */
using CynoRo.AdminService.Grpc;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;

namespace CynoRo.AdminService.Tests;

/// <summary>
/// Job A3 through the running service and the agent stand-in's sync board (all three sample displays
/// on board 0x1234, house sync present at 60 Hz). Each test ends with sync disabled.
/// </summary>
[Collection(AdminServiceCollection.Name)]
public sealed class DisplaySyncTests(AdminServiceFixture service) : IAsyncLifetime
{
    /// <summary>
    /// A new client is cheap, and it wraps the fixture's channel, which RestartAsync keeps (Channel
    /// ??=), so it still reaches a restarted service on the same port.
    /// </summary>
    private DisplaySyncService.DisplaySyncServiceClient Sync => new(service.Channel);

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// xUnit runs this after each test, even a failing one, so the next test starts with sync off
    /// and its role checks hold.
    /// </summary>
    public async Task DisposeAsync() => await Sync.DisableSyncAsync(new Empty());

    /// <summary>
    /// 80061001 as server with 80061002 and 80061003 as clients; left at false, the request keeps
    /// restore on startup on, which later status checks expect.
    /// </summary>
    private static ApplySyncRequest Framelock(bool disableRestore = false) =>
        new() { Mode = "framelock", ServerDisplayId = "80061001", ClientDisplayIds = { "80061002", "80061003" }, DisableRestoreOnStartup = disableRestore };

    /// <summary>
    /// For example "server/server" for the framelock server and "none/unsynced" while sync is off;
    /// ToDictionary throws if a display id were listed twice.
    /// </summary>
    private Dictionary<string, string> Roles(SyncSystemStatus status) =>
        status.Displays.ToDictionary(display => display.DisplayId, display => display.SyncRoleCode + "/" + display.SyncStateCode);

    [Fact]
    public async Task GetSyncStatusReportsTheBoardAndTheListedDisplays()
    {
        // Starts from sync off whatever ran before, so the "off" and "none" checks below do not
        // depend on test order.
        await Sync.DisableSyncAsync(new Empty());
        var listed = (await new NvidiaService.NvidiaServiceClient(service.Channel).ListDisplaysAsync(new Empty())).Displays.Select(display => display.DisplayId);

        var status = await Sync.GetSyncStatusAsync(new Empty());

        Assert.Equal((true, "off", "none", false), (status.NvapiAvailable, status.ActiveSyncModeCode, status.SyncSourceCode, status.RestoreOnStartup));
        Assert.Equal(("house_sync", true, 60.0), (status.IncomingSync.SignalCode, status.IncomingSync.IsPresent, status.IncomingSync.FrequencyHz));
        var device = Assert.Single(status.Devices);
        // 4660u is 0x1234, the same board number that ends the device id "gsync:1:1234".
        Assert.Equal(("gsync:1:1234", 4660u, "2.5", "off"), (device.DeviceId, device.BoardId, device.FirmwareVersion, device.LockStateCode));
        Assert.Equal(["1:input", "2:output"], device.Ports.Select(port => $"{port.PortIndex}:{port.DirectionCode}"));
        // Both lists are sorted first, so only the set of display ids is compared, not their
        // order.
        Assert.Equal(listed.Order(), status.Displays.Select(display => display.DisplayId).Order());
        var dell = status.Displays.Single(display => display.DisplayId == "80061001");
        Assert.Equal(("NVIDIA RTX A6000", "DP-1", true, "gsync:1:1234", 3840), (dell.GpuLabel, dell.PortLabel, dell.IsConnected, dell.SyncDeviceId, dell.Timing.Width));
        Assert.All(Roles(status).Values, role => Assert.Equal("none/unsynced", role));
        Assert.Empty(status.Warnings);
    }

    /// <summary>
    /// Framelock needs clients and locks to the server's vsync; genlock takes no clients and locks
    /// to the house sync signal.
    /// </summary>
    [Theory]
    [InlineData("framelock", "80061002|80061003", "vsync")]
    [InlineData("genlock", "", "house_sync")]
    public async Task ApplySyncShowsInTheNextStatus(string mode, string clients, string source)
    {
        // RemoveEmptyEntries turns "" into no client ids and "80061002|80061003" into two.
        var request = new ApplySyncRequest { Mode = mode, ServerDisplayId = "80061001", ClientDisplayIds = { clients.Split('|', StringSplitOptions.RemoveEmptyEntries) } };

        var response = await Sync.ApplySyncAsync(request);

        Assert.True(response.Success, response.Message);
        var status = await Sync.GetSyncStatusAsync(new Empty());
        // Restore reads true because the request leaves DisableRestoreOnStartup false.
        Assert.Equal((mode, source, true, "locked"), (status.ActiveSyncModeCode, status.SyncSourceCode, status.RestoreOnStartup, status.Devices[0].LockStateCode));
        var roles = Roles(status);
        Assert.Equal("server/server", roles["80061001"]);
        // For genlock the client list is empty, so this check passes without testing anything.
        Assert.All(request.ClientDisplayIds, id => Assert.Equal("client/client", roles[id]));
        var upstream = status.Displays.Single(display => display.DisplayId == "80061001").Upstream;
        Assert.Equal(("locked", "match"), (upstream.StatusCode, upstream.ComparisonCode));
        Assert.Empty(status.Warnings);
    }

    [Fact]
    public async Task SyncedDisplaysWithAnotherRefreshRateThanTheSignalAreWarnedOf()
    {
        var nvidia = new NvidiaService.NvidiaServiceClient(service.Channel);
        // Puts one client at 50 Hz while the house signal runs at 60 Hz, so the synced displays no
        // longer share one timing.
        var mode = new SetDisplayModeRequest { DisplayId = "80061002", HorizontalActive = 1920, VerticalActive = 1080, RefreshRateHz = 50 };
        await nvidia.SetDisplayModeAsync(mode);
        try
        {
            await Sync.ApplySyncAsync(Framelock());

            // ToDictionary also proves each warning code appears only once.
            var warnings = (await Sync.GetSyncStatusAsync(new Empty())).Warnings.ToDictionary(warning => warning.Code);
            Assert.Equal(["timing_mismatch", "upstream_mismatch"], warnings.Keys.Order());
            // The timing warning names every synced display and both rates, 50 and 60; the
            // upstream warning names only the display that differs from the 60 Hz signal.
            Assert.Equal(["80061001", "80061002", "80061003"], warnings["timing_mismatch"].DisplayIds.Order());
            Assert.Equal([50.0, 60.0], warnings["timing_mismatch"].Timings.Select(timing => timing.RefreshRateHz).Order());
            Assert.Equal(["80061002"], warnings["upstream_mismatch"].DisplayIds);
        }
        finally
        {
            // Restores the sample 60 Hz mode even if an assert failed, since other tests expect
            // matching timings.
            mode.RefreshRateHz = 60;
            await nvidia.SetDisplayModeAsync(mode);
        }
    }

    [Fact]
    public async Task DisableSyncClearsTheSyncAndTheSavedConfiguration()
    {
        await Sync.ApplySyncAsync(Framelock());

        Assert.True((await Sync.DisableSyncAsync(new Empty())).Success);

        var status = await Sync.GetSyncStatusAsync(new Empty());
        Assert.Equal(("off", false), (status.ActiveSyncModeCode, status.RestoreOnStartup));
        Assert.All(Roles(status).Values, role => Assert.Equal("none/unsynced", role));
        // Refused because disabling removed the saved configuration, so there is nothing to
        // restore.
        Assert.False((await Sync.SetStartupRestoreAsync(new StartupRestoreRequest { RestoreOnStartup = true })).Success);
    }

    [Fact]
    public async Task SetStartupRestoreTurnsTheSavedConfigurationsRestoreOnAndOff()
    {
        await Sync.DisableSyncAsync(new Empty());
        // An apply with disable_restore_on_startup saves with restore off; the plain apply below
        // switches it on again before SetStartupRestore toggles it.
        await Sync.ApplySyncAsync(Framelock(disableRestore: true));
        Assert.False((await Sync.GetSyncStatusAsync(new Empty())).RestoreOnStartup);

        await Sync.ApplySyncAsync(Framelock());
        Assert.True((await Sync.SetStartupRestoreAsync(new StartupRestoreRequest { RestoreOnStartup = false })).Success);
        Assert.False((await Sync.GetSyncStatusAsync(new Empty())).RestoreOnStartup);
        Assert.True((await Sync.SetStartupRestoreAsync(new StartupRestoreRequest { RestoreOnStartup = true })).Success);
        Assert.True((await Sync.GetSyncStatusAsync(new Empty())).RestoreOnStartup);
    }

    /// <summary>
    /// The restarted service launches a fresh agent (sync off): only the restore turns it on again.
    /// Restore is turned off by SetStartupRestore, or by a later ApplySync with disable_restore_on_startup.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, false)]
    [InlineData(false, true)]
    public async Task RestartedServiceReappliesTheSavedSyncOnlyWithRestoreOn(bool restore, bool offByApply)
    {
        await Sync.ApplySyncAsync(Framelock());
        // The genlock apply replaces the saved framelock and turns restore off, so after the
        // restart 80061001 is expected unsynced.
        if (offByApply)
            await Sync.ApplySyncAsync(new ApplySyncRequest { Mode = "genlock", ServerDisplayId = "80061002", DisableRestoreOnStartup = true });
        else
            await Sync.SetStartupRestoreAsync(new StartupRestoreRequest { RestoreOnStartup = restore });

        // Kills the service with its agent and starts both again, so only a restore can bring sync
        // back.
        await service.RestartAsync();

        var status = await Sync.GetSyncStatusAsync(new Empty());
        // Only when restore is expected, polls once a second for up to about a minute until the
        // reapplied sync shows; with restore off the first status is checked at once.
        for (var attempt = 0; restore && attempt < 60 && status.ActiveSyncModeCode == "off"; attempt++)
        {
            await Task.Delay(1000);
            status = await Sync.GetSyncStatusAsync(new Empty());
        }

        Assert.Equal((restore ? "framelock" : "off", restore), (status.ActiveSyncModeCode, status.RestoreOnStartup));
        Assert.Equal(restore ? "server/server" : "none/unsynced", Roles(status)["80061001"]);
    }

    /// <summary>
    /// A copy of the service that finds no agent project beside it gets no answer from the agent, so
    /// status and changes go to NVAPI directly, which reports itself unavailable here (no nvapi64.dll).
    /// </summary>
    [Fact]
    public async Task WithoutAnAgentNvapiIsAskedAndReportsItselfUnavailable()
    {
        // The copy lies under the fixture's temp folder, which the fixture deletes, and has no
        // agent project beside it.
        var copy = Directory.CreateDirectory(Path.Combine(service.TempDirectory, "service-copy")).FullName;
        foreach (var file in Directory.GetFiles(AdminServiceFixture.BuildDirectory))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), overwrite: true);
        // The service is single-instance, so the fixture's copy must end before this one starts.
        await service.StopAsync();
        var output = new System.Text.StringBuilder();
        var port = AdminServiceFixture.FreePort();
        // The using disposes the process only after the finally block has killed it and restarted
        // the fixture service.
        using var alone = service.StartService(port, output, copy);
        try
        {
            await AdminServiceFixture.WaitUntilServingAsync(alone, port, output);
            using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
            var sync = new DisplaySyncService.DisplaySyncServiceClient(channel);

            var status = await sync.GetSyncStatusAsync(new Empty());
            Assert.Equal((false, "off"), (status.NvapiAvailable, status.ActiveSyncModeCode));
            Assert.Empty(status.Devices);
            Assert.Equal("nvapi_unavailable", Assert.Single(status.Warnings).Code);
            var applied = await sync.ApplySyncAsync(Framelock());
            Assert.Equal((false, "NvAPI_Initialize is not available."), (applied.Success, applied.Message));
        }
        finally
        {
            alone.Kill(entireProcessTree: true);
            await alone.WaitForExitAsync();
            // Brings the fixture's service back on its original port, where the shared channel
            // still points.
            await service.InitializeAsync();
        }
    }

    [Fact]
    public async Task ABoardWithoutHouseSyncReportsNoIncomingSignal()
    {
        var displays = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(
            Path.Combine(AdminServiceFixture.ServiceDirectory, "../stubs/CynoRo.NvidiaAgent/displays.json")))!;
        // The only change to the sample file: the board reports no house sync signal.
        displays["syncBoard"]!["houseSyncPresent"] = false;
        var displaysFile = Path.Combine(service.TempDirectory, "no-house-sync.json");
        File.WriteAllText(displaysFile, displays.ToJsonString());
        // The service hands its environment on to the agent it launches.
        Environment.SetEnvironmentVariable("CYNORO_NVIDIA_AGENT_DISPLAYS", displaysFile);
        try
        {
            // A fresh service launches a fresh agent, which reads the edited file.
            await service.RestartAsync();
            var status = await Sync.GetSyncStatusAsync(new Empty());

            Assert.Equal(("none", false), (status.IncomingSync.SignalCode, status.IncomingSync.IsPresent));
            Assert.Equal("none", Assert.Single(status.Devices).IncomingSync.SignalCode);
        }
        finally
        {
            // Cleared before the restart so the new agent goes back to the default sample board
            // for later tests.
            Environment.SetEnvironmentVariable("CYNORO_NVIDIA_AGENT_DISPLAYS", null);
            await service.RestartAsync();
        }
    }

    [Theory]
    [InlineData("", "80061001", "80061002", StatusCode.InvalidArgument, "A sync mode must be specified.")]
    [InlineData("genlock", "", "80061002", StatusCode.InvalidArgument, "Specified argument was out of the range")]
    [InlineData("framelock", "", "", StatusCode.InvalidArgument, "At least one client display must be specified.")]
    [InlineData("framelock", "80061001", "DP-2", StatusCode.InvalidArgument, "Display id 'DP-2' is not a display id ListDisplays gives.")]
    [InlineData("framelock", "80061001", "80061009", StatusCode.FailedPrecondition, "A selected display is not present in the current sync topology.")]
    public async Task ApplySyncRefusesInvalidConfigurations(string mode, string server, string client, StatusCode status, string detail)
    {
        var request = new ApplySyncRequest { Mode = mode, ServerDisplayId = server, ClientDisplayIds = { client.Split('|', StringSplitOptions.RemoveEmptyEntries) } };

        // ResponseAsync gives the Task that ThrowsAsync needs and that faults with the
        // RpcException.
        var ex = await Assert.ThrowsAsync<RpcException>(() => Sync.ApplySyncAsync(request).ResponseAsync);

        Assert.Equal(status, ex.StatusCode);
        // StartsWith lets the detail carry further text, such as the parameter name .NET appends
        // to an out-of-range message.
        Assert.StartsWith(detail, ex.Status.Detail);
        // A refused request leaves sync off.
        Assert.Equal("off", (await Sync.GetSyncStatusAsync(new Empty())).ActiveSyncModeCode);
    }
}
