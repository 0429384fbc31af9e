using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Grpc.Net.Client;

namespace CynoRo.AdminService.Tests;

/// <summary>
/// Starts the built admin service once for all tests (it is single-instance) on a free loopback
/// port, in Development, from its project folder as `dotnet run` does, and ends it afterwards.
/// </summary>
public sealed class AdminServiceFixture : IAsyncLifetime
{
    public static readonly string ServiceDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../004_CynoRo"));

    /// <summary>The service's build output, in this test build's configuration.</summary>
    public static readonly string BuildDirectory = Path.Combine(ServiceDirectory, "bin",
        Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!, "net10.0");

    private readonly StringBuilder _output = new();
    private Process? _service;

    public string TempDirectory { get; } = Directory.CreateTempSubdirectory("cynoro-admin-tests-").FullName;

    public int Port { get; } = FreePort();

    public GrpcChannel Channel { get; private set; } = null!;

    public static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Starts a copy of the service (from <paramref name="binDirectory"/>, else its build output); its standard output and error go to <paramref name="output"/>.</summary>
    public Process StartService(int port, StringBuilder output, string? binDirectory = null)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = ServiceDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        startInfo.ArgumentList.Add(Path.Combine(binDirectory ?? BuildDirectory, "CynoRo.AdminService.dll"));
        startInfo.ArgumentList.Add($"--Kestrel:Endpoints:Http:Url=http://127.0.0.1:{port}");
        startInfo.ArgumentList.Add($"--DisplaySync:SettingsFile={Path.Combine(TempDirectory, "display-sync.json")}");
        startInfo.ArgumentList.Add($"--Directory:Root={TempDirectory}");
        startInfo.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";

        var process = Process.Start(startInfo)!;
        DataReceivedEventHandler append = (_, e) => { if (e.Data is not null) lock (output) output.AppendLine(e.Data); };
        process.OutputDataReceived += append;
        process.ErrorDataReceived += append;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public static HttpClient CreateHttp2Client(int port) => new()
    {
        BaseAddress = new Uri($"http://127.0.0.1:{port}"),
        DefaultRequestVersion = HttpVersion.Version20,
        DefaultVersionPolicy = HttpVersionPolicy.RequestVersionExact,
    };

    public async Task InitializeAsync()
    {
        _service = StartService(Port, _output);
        await WaitUntilServingAsync(_service, Port, _output);
        Channel ??= GrpcChannel.ForAddress($"http://127.0.0.1:{Port}");
    }

    public static async Task WaitUntilServingAsync(Process service, int port, StringBuilder output)
    {
        using var http = CreateHttp2Client(port);
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try
            {
                (await http.GetAsync("/")).EnsureSuccessStatusCode();
                break;
            }
            catch (HttpRequestException) when (DateTime.UtcNow < deadline && !service.HasExited)
            {
                await Task.Delay(250);
            }
            catch (HttpRequestException ex)
            {
                lock (output)
                    throw new InvalidOperationException("The admin service did not start:\n" + output, ex);
            }
        }
    }

    public int ServiceProcessId => _service!.Id;

    /// <summary>Ends the service with the agent it launched (the service is single-instance).</summary>
    public async Task StopAsync()
    {
        _service!.Kill(entireProcessTree: true);
        await _service.WaitForExitAsync();
        _service.Dispose();
    }

    /// <summary>Ends the service with the agent it launched and starts it again on the same port.</summary>
    public async Task RestartAsync()
    {
        await StopAsync();
        await InitializeAsync();
    }

    public async Task DisposeAsync()
    {
        Channel?.Dispose();
        if (_service is { HasExited: false })
        {
            _service.Kill(entireProcessTree: true);
            await _service.WaitForExitAsync();
        }

        _service?.Dispose();
        Directory.Delete(TempDirectory, recursive: true);
        // The agent pipe's socket, which the killed service could not remove.
        File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_cynoro-nvidia"));
    }
}

[CollectionDefinition(Name)]
public sealed class AdminServiceCollection : ICollectionFixture<AdminServiceFixture>
{
    public const string Name = "Admin service";
}
