/*
 * Drives the display calls of the admin service over its gRPC channel and checks what the agent it
 * launches reports for three displays with ids 80061001, 80061002 and 80061003. Two helpers wrap
 * the list and export calls, and most tests read state through them before and after a change.
 * Tests that apply an override or set a mode undo it, in a finally block where the test takes one,
 * because every class in the collection shares one running service and its agent. The class at the
 * end reads /proc to find agent processes whose parent is the service, and the manager test uses
 * it to end the agent and watch for the next launch.
 */
using CynoRo.AdminService.Grpc;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace CynoRo.AdminService.Tests;

/// <summary>
/// Job A2 through the running service and the agent stand-in it launches, which serves the displays
/// of stubs/CynoRo.NvidiaAgent/displays.json. Each test puts back what it changed.
/// </summary>
[Collection(AdminServiceCollection.Name)]
public sealed class NvidiaTests(AdminServiceFixture service)
{
    /// <summary>
    /// Built on the fixture's shared channel, so every call here reaches the same service instance
    /// as the other test classes in the collection.
    /// </summary>
    private readonly NvidiaService.NvidiaServiceClient _client = new(service.Channel);

    /// <summary>
    /// Keyed by display id so tests can pick a display directly; ToDictionary throws on a repeated
    /// id, so a list with a duplicate display fails the test here.
    /// </summary>
    private async Task<Dictionary<string, DisplayEdid>> ListAsync() =>
        (await _client.ListDisplaysAsync(new Empty())).Displays.ToDictionary(display => display.DisplayId);

    /// <summary>
    /// Returns only the raw bytes of one display's EDID, which tests keep to compare against or to
    /// feed back as an override.
    /// </summary>
    private async Task<ByteString> EdidOfAsync(string displayId) =>
        (await _client.ExportEdidAsync(new ExportEdidRequest { DisplayId = displayId })).RawEdid;

    [Fact]
    public async Task ListDisplaysShowsTheAgentsDisplays()
    {
        var displays = await ListAsync();

        // The keys are sorted first, so the check holds whatever order the service lists the
        // displays in.
        Assert.Equal(["80061001", "80061002", "80061003"], displays.Keys.Order());
        var dell = displays["80061001"];
        Assert.Equal(("DEL42A8", "NVIDIA RTX A6000/DP-1", "572.16", ""), (dell.DisplayName, dell.ConnectionDescription, dell.DriverVersion, dell.MosaicGroupId));
        Assert.Equal((true, true, EdidSourceType.EdidSourceHardware), (dell.Connection.IsConnected, dell.Connection.IsPrimary, dell.Connection.EdidSource));
        Assert.Equal(("DEL", "DELL U2723QE", "7H2LN12", "1.4", 2023, true), (dell.Metadata.ManufacturerCode, dell.Metadata.MonitorName,
            dell.Metadata.MonitorSerial, dell.Metadata.EdidVersion, dell.Metadata.ManufactureYear, dell.Metadata.IsDigitalDisplay));
        Assert.Equal((3840u, 2160u, 60.0), (dell.Metadata.PreferredTiming.HorizontalActive, dell.Metadata.PreferredTiming.VerticalActive, dell.Metadata.PreferredTiming.RefreshRateHz));
        Assert.Equal((3840u, 2160u, 60.0), (dell.CurrentTiming.HorizontalActive, dell.CurrentTiming.VerticalActive, dell.CurrentTiming.RefreshRateHz));
        Assert.Equal(5, dell.AvailableModes.Count);
        // 128 bytes is a single EDID block, the size the service's own check at the bottom of this
        // class requires a multiple of.
        Assert.Equal(128, dell.RawEdid.Length);
        // Both remaining displays must report the same group id, while the first display's group
        // id is checked above to be empty.
        Assert.Equal(["mosaic-1", "mosaic-1"], new[] { displays["80061002"].MosaicGroupId, displays["80061003"].MosaicGroupId });
    }

    [Fact]
    public async Task ExportEdidReturnsTheRawEdidAndNameOfOneDisplay()
    {
        var listed = (await ListAsync())["80061002"];

        // The id is sent with spaces on both sides, and the answer below must carry it trimmed to
        // "80061002".
        var export = await _client.ExportEdidAsync(new ExportEdidRequest { DisplayId = " 80061002 " });

        Assert.Equal(("80061002", listed.DisplayName), (export.DisplayId, export.DisplayName));
        Assert.Equal(listed.RawEdid, export.RawEdid);
    }

    [Fact]
    public async Task ApplyEdidOverrideByFileAndByTextShowsInTheNextList()
    {
        // Each display's EDID is read before the change, so the checks after the finally block can
        // compare against it.
        var own = await EdidOfAsync("80061001");
        var second = await EdidOfAsync("80061002");
        var third = await EdidOfAsync("80061003");
        try
        {
            // Listed just before the change: the list after it must not be the cached one.
            await ListAsync();
            // Applies the second display's bytes to the first display as a file override.
            var applied = await _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { DisplayId = "80061001", EdidFile = second });
            Assert.True(applied.Success);

            var displays = await ListAsync();
            // The first display must now report a file source and carry exactly the applied bytes,
            // not its own.
            Assert.Equal((EdidSourceType.EdidSourceFile, second), (displays["80061001"].Connection.EdidSource, displays["80061001"].RawEdid));
            // The metadata is parsed again from the applied bytes, so the monitor name is the
            // second display's.
            Assert.Equal("S24R350 FHD", displays["80061001"].Metadata.MonitorName);
            // Only the targeted display changes; the second display keeps its hardware source.
            Assert.Equal(EdidSourceType.EdidSourceHardware, displays["80061002"].Connection.EdidSource);

            // Builds the text form as space-separated 0x-prefixed hex, so bytes 0 and 255 become
            // "0x00 0xFF".
            var text = string.Join(" ", third.ToByteArray().Select(value => $"0x{value:X2}"));
            Assert.True((await _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { AllDisplays = true, EdidText = text })).Success);
            Assert.All((await ListAsync()).Values, display => Assert.Equal((EdidSourceType.EdidSourceFile, third), (display.Connection.EdidSource, display.RawEdid)));
        }
        finally
        {
            // Unloads from every display even when an assertion fails, so later tests see hardware
            // EDIDs again.
            await _client.UnloadEdidOverrideAsync(new UnloadEdidRequest { AllDisplays = true });
        }

        // Checked after the unload, so it shows the first display has its own bytes back, not the
        // second or third display's.
        Assert.Equal(own, await EdidOfAsync("80061001"));
    }

    [Fact]
    public async Task UnloadEdidOverrideReturnsDisplaysToTheirOwnEdid()
    {
        // Keeps each display's own bytes by id, to compare with after each unload.
        var own = (await ListAsync()).ToDictionary(pair => pair.Key, pair => pair.Value.RawEdid);
        // Puts the first display's EDID on all three displays, so each starts with a file
        // override.
        await _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { AllDisplays = true, EdidFile = own["80061001"] });

        Assert.True((await _client.UnloadEdidOverrideAsync(new UnloadEdidRequest { DisplayId = "80061002" })).Success);
        var displays = await ListAsync();
        Assert.Equal((EdidSourceType.EdidSourceHardware, own["80061002"]), (displays["80061002"].Connection.EdidSource, displays["80061002"].RawEdid));
        // Unloading one display leaves the override on the others, seen here on the third display.
        Assert.Equal(EdidSourceType.EdidSourceFile, displays["80061003"].Connection.EdidSource);

        Assert.True((await _client.UnloadEdidOverrideAsync(new UnloadEdidRequest { AllDisplays = true })).Success);
        // After unloading all, each display must be back to a hardware source and its own bytes as
        // kept at the start.
        Assert.All(await ListAsync(), pair => Assert.Equal((EdidSourceType.EdidSourceHardware, own[pair.Key]), (pair.Value.Connection.EdidSource, pair.Value.RawEdid)));
    }

    [Fact]
    public async Task SetDisplayModeMakesAListedModeTheCurrentTiming()
    {
        // 1280 x 720 at 60 Hz must be one of the display's listed modes; the refused case at the
        // bottom of the class shows an unlisted mode answers FailedPrecondition.
        var mode = new SetDisplayModeRequest { DisplayId = "80061002", HorizontalActive = 1280, VerticalActive = 720, RefreshRateHz = 60 };
        // Listed before the change, as in the override test, so the list after it cannot be the
        // cached one.
        await ListAsync();
        try
        {
            Assert.True((await _client.SetDisplayModeAsync(mode)).Success);

            var timing = (await ListAsync())["80061002"].CurrentTiming;
            Assert.Equal((1280u, 720u, 60.0), (timing.HorizontalActive, timing.VerticalActive, timing.RefreshRateHz));
        }
        finally
        {
            // Sets 1920 x 1080 at 60 Hz back even when an assertion fails, so the display is left
            // in that mode for later tests.
            await _client.SetDisplayModeAsync(new SetDisplayModeRequest { DisplayId = "80061002", HorizontalActive = 1920, VerticalActive = 1080, RefreshRateHz = 60 });
        }
    }

    /// <summary>The manager id reaches the command line of the agent launched next (here after the running one is ended).</summary>
    [Fact]
    public async Task RegisterManagerPassesTheIdToTheNextAgentLaunch()
    {
        // A list call first, so an agent launched by the service is running when it is searched
        // for below.
        await ListAsync();
        await _client.RegisterManagerAsync(new RegisterManagerRequest { ManagerPid = Environment.ProcessId });

        // Exactly one agent child of the service must exist; only its pid is kept.
        var (running, _) = Assert.Single(AgentProcesses.LaunchedBy(service.ServiceProcessId));
        using (var process = System.Diagnostics.Process.GetProcessById(running))
        {
            // The whole tree is killed and waited for, so no part of the old agent remains when
            // the loop looks for a new launch.
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync();
        }

        string[] launched = [];
        // Polls once a second for up to 60 tries until an agent child of the service appears
        // again.
        for (var attempt = 0; attempt < 60 && launched.Length == 0; attempt++)
        {
            await Task.Delay(1000);
            // Each pass also requires the list to still answer with all three displays while the
            // agent is replaced.
            Assert.Equal(3, (await ListAsync()).Count);
            launched = AgentProcesses.LaunchedBy(service.ServiceProcessId).Select(agent => agent.CommandLine).ToArray();
        }

        var commandLine = Assert.Single(launched);
        // The new agent's command line must carry this test process's pid after the flag, as
        // registered above.
        Assert.Contains($"--manager-pid {Environment.ProcessId}", commandLine);
    }

    [Fact]
    public async Task ResetDisplayConfigurationAnswersUnimplementedHere()
    {
        // The call is expected to fail here with an RpcException rather than answer.
        var ex = await Assert.ThrowsAsync<RpcException>(() => _client.ResetDisplayConfigurationAsync(new Empty()).ResponseAsync);
        Assert.Equal(StatusCode.Unimplemented, ex.StatusCode);
    }

    [Theory]
    [InlineData("apply", "", StatusCode.InvalidArgument, "EDID payload must not be empty.")]
    [InlineData("apply", "00 FF zz", StatusCode.InvalidArgument, "EDID text must be hexadecimal bytes.")]
    [InlineData("apply", "00 FF FF FF", StatusCode.InvalidArgument, "EDID payload must be a multiple of 128 bytes.")]
    [InlineData("apply-to-nothing", "", StatusCode.InvalidArgument, "Must specify a target (display_id or all_displays).")]
    [InlineData("apply-bad-checksum", "", StatusCode.Internal, "EDID header or checksum is invalid.")]
    [InlineData("export", "80061009", StatusCode.NotFound, "Display '80061009' not found.")]
    [InlineData("export", " ", StatusCode.InvalidArgument, "display_id must not be empty.")]
    [InlineData("mode", "1024", StatusCode.FailedPrecondition, "Mode 1024 x 768 @ 60 Hz is not available on display 80061002.")]
    [InlineData("mode", "0", StatusCode.InvalidArgument, "A valid resolution must be specified.")]
    [InlineData("manager", "0", StatusCode.InvalidArgument, "manager_pid must be greater than zero.")]
    public async Task BadEdidsUnknownIdsUnlistedModesAndNonPositiveManagersAreRefused(string call, string argument, StatusCode status, string detail)
    {
        // Taken from the first display so the bytes have a valid header; the next line then breaks
        // only the last byte.
        var edid = (await EdidOfAsync("80061001")).ToByteArray();
        // XOR with a nonzero value always changes the last byte, so the 128 bytes no longer sum to
        // zero modulo 256 as the EDID checksum requires.
        edid[^1] ^= 0x55;
        // Picks the request by the case name; every case not named above is the manager
        // registration.
        Task request = call switch
        {
            "apply" => _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { DisplayId = "80061001", EdidText = argument }).ResponseAsync,
            "apply-to-nothing" => _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { EdidFile = ByteString.CopyFrom(edid) }).ResponseAsync,
            "apply-bad-checksum" => _client.ApplyEdidOverrideAsync(new ApplyEdidRequest { DisplayId = "80061001", EdidFile = ByteString.CopyFrom(edid) }).ResponseAsync,
            "export" => _client.ExportEdidAsync(new ExportEdidRequest { DisplayId = argument }).ResponseAsync,
            "mode" => _client.SetDisplayModeAsync(new SetDisplayModeRequest { DisplayId = "80061002", HorizontalActive = uint.Parse(argument), VerticalActive = 768, RefreshRateHz = 60 }).ResponseAsync,
            _ => _client.RegisterManagerAsync(new RegisterManagerRequest { ManagerPid = int.Parse(argument) }).ResponseAsync,
        };

        // The request task was started above, so ThrowsAsync only awaits it and catches its
        // failure.
        var ex = await Assert.ThrowsAsync<RpcException>(() => request);
        // Both the status code and the exact detail text must match the case's row.
        Assert.Equal((status, detail), (ex.StatusCode, ex.Status.Detail));
        // After every refusal the first display must still show its hardware source, so no refused
        // call applied anything.
        Assert.Equal(EdidSourceType.EdidSourceHardware, (await ListAsync())["80061001"].Connection.EdidSource);
    }
}

/// <summary>The agent processes a service launched (its direct children naming the agent project), read from /proc.</summary>
internal static class AgentProcesses
{
    /// <summary>
    /// Lists numeric /proc entries (names such as self parse to 0 and drop out), keeps those whose
    /// parent is the given pid, and reads each command line, whose NUL separators become spaces.
    /// The parent comes from the stat file: for "1234 (agent x) S 567 ...", the text two characters
    /// past the last ')' is "S 567 ...", and its second field gives 567; searching for the last ')'
    /// keeps spaces or brackets inside the command name from shifting fields.
    /// </summary>
    public static (int Pid, string CommandLine)[] LaunchedBy(int parent) =>
        System.IO.Directory.GetDirectories("/proc")
            .Select(path => int.TryParse(System.IO.Path.GetFileName(path), out var pid) ? pid : 0)
            .Where(pid => pid > 0 && ParentOf(pid) == parent)
            .Select(pid => (pid, Read($"/proc/{pid}/cmdline").Replace('\0', ' ').Trim()))
            .Where(agent => agent.Item2.Contains("CynoRo.NvidiaAgent"))
            .ToArray();

    // The fields after the parenthesised command name are the state, then the parent id.
    private static int ParentOf(int pid) =>
        Read($"/proc/{pid}/stat") is { Length: > 0 } stat ? int.Parse(stat[(stat.LastIndexOf(')') + 2)..].Split(' ')[1]) : 0;

    /// <summary>
    /// A process can end between listing and reading, so an IOException gives an empty string,
    /// which makes the parent 0 and the command line match nothing.
    /// </summary>
    private static string Read(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (IOException)
        {
            return string.Empty;
        }
    }
}
