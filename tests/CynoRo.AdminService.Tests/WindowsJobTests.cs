/*
 * Calls the directory, scheduled task, service management, network and IPMI services and checks
 * what each answers on this machine. The directory test shows the folder is created before the
 * access step fails, and that a path outside the service's temp directory is refused without being
 * created. Task and service calls must answer false, empty or NotFound, network listing must match
 * this machine's adapters, and the IPMI output must equal that of the same command run directly.
 * The final theory sends requests missing a required field and expects InvalidArgument for each.
 */
using System.Net.NetworkInformation;
using CynoRo.AdminService.Grpc;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace CynoRo.AdminService.Tests;

/// <summary>
/// Directory, scheduled task, Windows service, network and IPMI jobs. What needs Windows (ACLs,
/// Task Scheduler, service control manager, NIC configuration) answers here with its own error.
/// </summary>
[Collection(AdminServiceCollection.Name)]
public sealed class WindowsJobTests(AdminServiceFixture service)
{
    [Fact]
    public async Task EnsureDirectoryAccessCreatesTheDirectoryThenAnswersTheAclError()
    {
        // Two levels below the fixture's temp directory, so the call must create both.
        var path = Path.Combine(service.TempDirectory, "shared", "data");
        var client = new DirectoryService.DirectoryServiceClient(service.Channel);

        var ex = await Assert.ThrowsAsync<RpcException>(() => client.EnsureDirectoryAccessAsync(new EnsureDirectoryAccessRequest { Path = path }).ResponseAsync);
        Assert.Equal(StatusCode.Internal, ex.StatusCode);
        Assert.StartsWith("Failed to ensure directory access:", ex.Status.Detail);
        // The directory exists although the call failed, so creation happens before the access
        // step that fails.
        Assert.True(Directory.Exists(path));

        // A sibling of the temp directory with a random name, outside the area the service
        // accepts.
        var outside = Path.Combine(Path.GetDirectoryName(service.TempDirectory)!, "cynoro-outside-" + Guid.NewGuid().ToString("N"));
        ex = await Assert.ThrowsAsync<RpcException>(() => client.EnsureDirectoryAccessAsync(new EnsureDirectoryAccessRequest { Path = outside }).ResponseAsync);
        Assert.Equal(StatusCode.PermissionDenied, ex.StatusCode);
        // The refused path is not created, so the check comes before any creation.
        Assert.False(Directory.Exists(outside));
    }

    [Fact]
    public async Task ScheduledTaskCallsAnswerFalseEmptyOrNotFoundWithoutTaskScheduler()
    {
        var client = new ScheduledTaskManagementService.ScheduledTaskManagementServiceClient(service.Channel);
        var create = new CreateTaskRequest { TaskName = "CynoRo/Test", Command = "/bin/true", Enabled = true, Triggers = { new ScheduledTaskTrigger { Type = "logon", Delay = "30s" } } };
        var name = new ScheduledTaskNameRequest { TaskName = "CynoRo/Test" };

        Assert.False((await client.CreateTaskAsync(create)).Success);
        // Reading a task that could not be created answers NotFound rather than an empty task.
        Assert.Equal(StatusCode.NotFound, (await Assert.ThrowsAsync<RpcException>(() => client.GetTaskAsync(name).ResponseAsync)).StatusCode);
        Assert.Empty((await client.GetTasksAsync(new GetTasksRequest { Path = "CynoRo" })).Tasks);
        Assert.False((await client.RunTaskAsync(name)).Success);
        Assert.False((await client.SetTaskStateAsync(new SetTaskStateRequest { TaskName = "CynoRo/Test", Enabled = false })).Success);
        Assert.False((await client.DeleteTaskAsync(name)).Success);
    }

    [Fact]
    public async Task WindowsServiceCallsAnswerFalseEmptyOrNotFoundWithoutServiceControlManager()
    {
        var client = new WindowsServiceManagementService.WindowsServiceManagementServiceClient(service.Channel);

        Assert.Empty((await client.QueryAllServicesAsync(new Empty())).Services);
        // Querying a named service's start type answers NotFound, while the other calls answer
        // false or empty.
        var ex = await Assert.ThrowsAsync<RpcException>(() => client.QueryServiceStartTypeAsync(new QueryServiceStartTypeRequest { ServiceName = "Spooler" }).ResponseAsync);
        Assert.Equal(StatusCode.NotFound, ex.StatusCode);
        Assert.False((await client.ConfigureServiceStartTypeAsync(new ConfigureServiceStartTypeRequest { ServiceName = "Spooler", StartMode = ServiceStartMode.Manual })).Success);
        Assert.False((await client.StartServiceAsync(new StartServiceRequest { ServiceName = "Spooler", StartMode = ServiceStartMode.AutoDelayed })).Success);
        Assert.False((await client.StopServiceAsync(new StopServiceRequest { ServiceName = "Spooler", Disable = true })).Success);
    }

    [Fact]
    public async Task GetNicInfoListsThisMachinesAdapters()
    {
        var response = await new NetworkConfigurationService.NetworkConfigurationServiceClient(service.Channel).GetNicInfoAsync(new Empty());

        // The adapter names reported by the service must be the same set that .NET lists on this
        // machine, compared sorted.
        Assert.Equal(NetworkInterface.GetAllNetworkInterfaces().Select(nic => nic.Name).Order(), response.NetworkInterfaces.Select(nic => nic.Name).Order());
        var loopback = Assert.Single(response.NetworkInterfaces, nic => nic.IpAddress == "127.0.0.1");
        Assert.Equal(("255.0.0.0", true), (loopback.SubnetMask, loopback.IsUp));
    }

    [Fact]
    public async Task ConfigureNicAnswersUnimplementedHere()
    {
        var client = new NetworkConfigurationService.NetworkConfigurationServiceClient(service.Channel);
        var request = new ConfigureNicRequest { InterfaceName = "lo", IpAddress = "127.0.0.1", SubnetMask = "255.0.0.0" };

        var ex = await Assert.ThrowsAsync<RpcException>(() => client.ConfigureNicAsync(request).ResponseAsync);
        Assert.Equal(StatusCode.Unimplemented, ex.StatusCode);
    }

    /// <summary>Jobs A9 and L4: the output is ipmiutil's own answer (here: no BMC to talk to).</summary>
    [Fact]
    public async Task IpmiRawCommandReturnsIpmiutilsOutput()
    {
        // The hex bytes are passed through as written; the output is compared with the same bytes
        // run directly below.
        var response = await new IpmiService.IpmiServiceClient(service.Channel).ExecuteRawAsync(new IpmiRawRequest { HexValue = "00 20 18 01" });

        // Needs the program installed on the test machine; output is redirected so it can be read.
        using var ipmiutil = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ipmiutil", "cmd -q 00 20 18 01") { RedirectStandardOutput = true })!;
        // Output is read to the end before waiting for exit, so a full pipe cannot block the
        // child.
        var expected = await ipmiutil.StandardOutput.ReadToEndAsync();
        await ipmiutil.WaitForExitAsync();
        // Empty output would make the equality check meaningless, so it is ruled out first.
        Assert.NotEmpty(response.Output);
        Assert.Equal(expected, response.Output);
    }

    [Theory]
    [InlineData("spawn")]
    [InlineData("run")]
    [InlineData("kill-by-name")]
    [InlineData("processes-by-name")]
    [InlineData("directory")]
    public async Task EmptyRequiredFieldsAreRefused(string call)
    {
        var channel = service.Channel;
        var processes = new ProcessService.ProcessServiceClient(channel);
        // Each case sends a request missing its required field; the run case has one argument made
        // only of a space.
        Task request = call switch
        {
            "spawn" => processes.SpawnProcessAsync(new SpawnProcessRequest()).ResponseAsync,
            "run" => processes.RunProcessWaitAsync(new RunProcessWaitRequest { Argv = { " " } }).ResponseAsync,
            "kill-by-name" => processes.KillProcessByNameAsync(new KillByNameRequest()).ResponseAsync,
            "processes-by-name" => processes.GetProcessesByNameAsync(new GetProcessesByNameRequest()).ResponseAsync,
            _ => new DirectoryService.DirectoryServiceClient(channel).EnsureDirectoryAccessAsync(new EnsureDirectoryAccessRequest()).ResponseAsync,
        };

        var ex = await Assert.ThrowsAsync<RpcException>(() => request);
        Assert.Equal(StatusCode.InvalidArgument, ex.StatusCode);
    }
}
