/*
 * Checks the process calls of the service by spawning, finding, running and killing copies of
 * sleep stored in the fixture's temp directory under a per-instance name. The constructor makes
 * the copy and Dispose kills anything still running by that name and deletes it, so each test
 * starts and ends with no such process. Lookups and kills by name pass the name with ".exe" added,
 * and the service reports that form back. Because ending a process is not instant, tests that kill
 * poll the name lookup until it is empty.
 */
using System.Diagnostics;
using CynoRo.AdminService.Grpc;
using Grpc.Core;

namespace CynoRo.AdminService.Tests;

/// <summary>
/// Processes are copies of sleep under a name only this test instance uses, so killing by name
/// can end nothing else.
/// </summary>
[Collection(AdminServiceCollection.Name)]
public sealed class ProcessTests : IDisposable
{
    private readonly ProcessService.ProcessServiceClient _client;
    /// <summary>
    /// "cyt" plus ten hex characters from a new Guid, for example "cyt3f9a0c2b7d", so no other
    /// process on the machine has this image name.
    /// </summary>
    private readonly string _name = "cyt" + Guid.NewGuid().ToString("N")[..10];
    private readonly string _binary;

    public ProcessTests(AdminServiceFixture service)
    {
        _client = new ProcessService.ProcessServiceClient(service.Channel);
        _binary = Path.Combine(service.TempDirectory, _name);
        // The copied binary runs as sleep but shows up under the test's own name.
        File.Copy("/bin/sleep", _binary);
    }

    public void Dispose()
    {
        foreach (var process in Process.GetProcessesByName(_name))
        {
            // Each Process object is disposed after its kill; a process that had already ended by
            // then would make Kill throw.
            using (process)
                process.Kill();
        }

        File.Delete(_binary);
    }

    private async Task<uint> SpawnAsync(string seconds = "60") =>
        (await _client.SpawnProcessAsync(new SpawnProcessRequest { Argv = { _binary, seconds } })).ProcessId;

    /// <summary>
    /// Returns the pids found under the name, sorted, so they compare directly with a sorted list
    /// of spawned ids.
    /// </summary>
    private async Task<uint[]> FindAsync() =>
        (await _client.GetProcessesByNameAsync(new GetProcessesByNameRequest { ImageNames = { _name + ".exe" } })).Processes.Select(p => p.Pid).Order().ToArray();

    private async Task WaitUntilNoneFoundAsync()
    {
        // Up to 50 tries at 100 ms, about five seconds, before the final check that nothing
        // remains.
        for (var attempt = 0; attempt < 50 && (await FindAsync()).Length > 0; attempt++)
            await Task.Delay(100);
        Assert.Empty(await FindAsync());
    }

    [Fact]
    public async Task SpawnedProcessesAreFoundAndKilledByName()
    {
        uint[] spawned = [await SpawnAsync(), await SpawnAsync()];

        var found = await _client.GetProcessesByNameAsync(new GetProcessesByNameRequest { ImageNames = { _name + ".exe" } });
        Assert.Equal(spawned.Order(), found.Processes.Select(p => p.Pid).Order());
        // Each found process must report the ".exe" form of the name and the full path of the
        // copied binary.
        Assert.All(found.Processes, p => Assert.Equal((_name + ".exe", _binary), (p.Name, p.ExecutablePath)));

        Assert.True((await _client.KillProcessByNameAsync(new KillByNameRequest { ImageName = _name + ".exe" })).Success);
        await WaitUntilNoneFoundAsync();
    }

    [Fact]
    public async Task KillByPidEndsThatProcessAndAnEndedOneCountsAsKilled()
    {
        var pid = await SpawnAsync();
        Assert.Equal([pid], await FindAsync());

        Assert.True((await _client.KillProcessByPidAsync(new KillByPidRequest { Pid = pid })).Success);
        await WaitUntilNoneFoundAsync();
        // Killing a pid whose process has already ended still answers success.
        Assert.True((await _client.KillProcessByPidAsync(new KillByPidRequest { Pid = pid })).Success);
    }

    [Fact]
    public async Task RunProcessWaitReturnsAfterTheProgramEnds()
    {
        var watch = Stopwatch.StartNew();
        var response = await _client.RunProcessWaitAsync(new RunProcessWaitRequest { Argv = { _binary, "1" } });
        Assert.Equal(0, response.ExitCode);
        // The elapsed time of at least one second shows the call waited for the one-second sleep
        // to end.
        Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1));
    }

    [Theory]
    [InlineData("/bin/sh|-c|exit 3", StatusCode.FailedPrecondition, "Process exited with code 3.", null)]
    [InlineData("/nonexistent/cynoro-missing-program", StatusCode.Internal, null, "process-start-failed")]
    public async Task RunProcessWaitAnswersAFailedRunAsItsCodeDefines(string argv, StatusCode status, string? detail, string? errorKind)
    {
        // The '|' separates argv entries, so "/bin/sh|-c|exit 3" becomes three arguments and the
        // shell exits with code 3.
        var request = new RunProcessWaitRequest { Argv = { argv.Split('|') } };
        var ex = await Assert.ThrowsAsync<RpcException>(() => _client.RunProcessWaitAsync(request).ResponseAsync);
        Assert.Equal(status, ex.StatusCode);
        if (detail is not null)
            Assert.Equal(detail, ex.Status.Detail);
        if (errorKind is not null)
            Assert.Equal(errorKind, ex.Trailers.GetValue("error-kind"));
    }
}
