/*
 * InitializeAsync saves any existing settings file, writes test settings and starts the service
 * through StartServiceAsync. That method waits until the CPU list is non-empty and sets the
 * Monitor, Settings and Runs clients that the tests read through their properties. RestartAsync
 * replaces the process, port and clients, so tests pick up new clients just by reading the
 * properties again. DisposeAsync kills the process, deletes the temporary folder and puts the
 * settings file back the way it was. Start is public so a test can launch a second copy, and
 * _output collects the process output for error messages.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CynoRo.HardwareMonitor.Grpc.Gen;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using MonitorClient = CynoRo.HardwareMonitor.Grpc.Gen.HardwareMonitor.HardwareMonitorClient;

namespace CynoRo.HardwareMonitor.Tests;

/// <summary>
/// Starts one real hardware monitor for the whole collection (the program is single-instance) on a
/// free loopback port with a temporary database, and a settings file with a short interval. The
/// settings file lives at the program's fixed machine-wide path, so whatever was there is put back.
/// </summary>
public sealed class MonitorFixture : IAsyncLifetime
{
    /// <summary>
    /// Written into the settings file and used by the tests to time their waits.
    /// </summary>
    public const int IntervalMs = 500;

    private static readonly string SettingsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AV Daldetor", "Hub", "CynoRo.HardwareMonitor");
    private static readonly string SettingsFile = Path.Combine(SettingsDir, "settings.json");

    /// <summary>
    /// Appended to from the process's output threads and read by Output; every access locks on it.
    /// </summary>
    private readonly StringBuilder _output = new();
    private string? _savedSettings;
    /// <summary>
    /// The topmost settings folder this fixture created, or null if the settings folder already
    /// existed.
    /// </summary>
    private string? _createdDir;
    private Process? _service;
    private GrpcChannel? _channel;

    public string TempDir { get; } = Directory.CreateTempSubdirectory("hm-tests-").FullName;
    public string DatabasePath => Path.Combine(TempDir, "data", "hm.db");
    public MonitorClient Monitor { get; private set; } = null!;
    public HardwareMonitorSettings.HardwareMonitorSettingsClient Settings { get; private set; } = null!;
    public HardwareMonitoringRuns.HardwareMonitoringRunsClient Runs { get; private set; } = null!;
    public string Output { get { lock (_output) return _output.ToString(); } }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back and released.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Runs the built service (dotnet CynoRo.HardwareMonitor.dll) with port and database overrides.</summary>
    public static Process Start(int port, string databasePath, StringBuilder output)
    {
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        // The test's bin path ends in <configuration>/<framework>, so the parent folder's name is
        // the configuration.
        var configuration = testDir.Parent!.Name;
        var root = testDir;
        // Climbs to the folder that holds the solution file and throws at the filesystem root.
        while (!File.Exists(Path.Combine(root.FullName, "CynoRo.slnx")))
            root = root.Parent ?? throw new InvalidOperationException("Repository root not found");
        var dll = Path.Combine(root.FullName, "003_CynoRoHardwareMonitor", "bin", configuration, testDir.Name, "CynoRo.HardwareMonitor.dll");

        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.GetDirectoryName(dll)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(dll);
        // Command-line arguments in configuration-key form that set the service's port and
        // database.
        info.ArgumentList.Add($"--AppSettings:port={port}");
        info.ArgumentList.Add($"--ConnectionStrings:Database=Data Source={databasePath}");
        var process = new Process { StartInfo = info };
        // Null Data marks the end of a stream and is skipped.
        DataReceivedEventHandler append = (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.OutputDataReceived += append;
        process.ErrorDataReceived += append;
        // Asynchronous reading can begin only after Start.
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public async Task InitializeAsync()
    {
        if (File.Exists(SettingsFile))
            _savedSettings = await File.ReadAllTextAsync(SettingsFile);
        else
        {
            // Climbs from the settings folder while folders are missing. It leaves _createdDir at
            // the highest missing one, which is the first folder CreateDirectory will make.
            for (var dir = new DirectoryInfo(SettingsDir); dir is { Exists: false }; dir = dir.Parent)
                _createdDir = dir.FullName;
            Directory.CreateDirectory(SettingsDir);
        }
        // Overwrites any existing settings: monitoring on, a 500 ms interval and 172800 s (two
        // days) of retention.
        await File.WriteAllTextAsync(SettingsFile,
            $$"""{ "monitoringEnabled": true, "monitoringIntervalMs": {{IntervalMs}}, "primaryDbRetentionSeconds": 172800 }""");
        await StartServiceAsync(DatabasePath);
    }

    /// <summary>Kills the service and starts it again (new port) on the same settings file and database, or the one given.</summary>
    public async Task RestartAsync(string? databasePath = null)
    {
        // The old channel is disposed and the whole process tree killed and awaited before the new
        // copy starts, since only one copy may run.
        _channel!.Dispose();
        _service!.Kill(entireProcessTree: true);
        await _service.WaitForExitAsync();
        _service.Dispose();
        await StartServiceAsync(databasePath ?? DatabasePath);
    }

    private async Task StartServiceAsync(string databasePath)
    {
        var port = FreePort();
        _service = Start(port, databasePath, _output);
        _channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
        Monitor = new MonitorClient(_channel);
        Settings = new HardwareMonitorSettings.HardwareMonitorSettingsClient(_channel);
        Runs = new HardwareMonitoringRuns.HardwareMonitoringRunsClient(_channel);

        // Ready once the first timed collection has reached the catalogue.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            // A service that exits early, for example because another copy is running, fails at
            // once with its captured output.
            if (_service.HasExited)
                throw new InvalidOperationException("The hardware monitor exited:\n" + Output);
            try
            {
                // Ready once the first collection has put a CPU in the catalogue.
                if ((await Monitor.GetCpuListAsync(new Empty())).Cpus.Count > 0)
                    return;
            }
            catch (RpcException) when (DateTime.UtcNow < deadline) { }
            // Before the deadline, an RpcException is swallowed and the loop tries again; after
            // it, the exception propagates. This check handles calls that succeed but still list
            // no CPU.
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The hardware monitor listed no CPU:\n" + Output);
            await Task.Delay(200);
        }
    }

    public async Task DisposeAsync()
    {
        _channel?.Dispose();
        if (_service != null)
        {
            if (!_service.HasExited)
                _service.Kill(entireProcessTree: true);
            await _service.WaitForExitAsync();
            _service.Dispose();
        }
        // Deleted only after the process has exited, so the database files are no longer in use.
        Directory.Delete(TempDir, recursive: true);
        // Restores the earlier settings file if there was one, or deletes the file if only it was
        // new, or removes the folders made for it.
        if (_savedSettings != null)
            await File.WriteAllTextAsync(SettingsFile, _savedSettings);
        else if (_createdDir == null)
            File.Delete(SettingsFile);
        else
        {
            // Only the folders this fixture made, and of those only what no one else has filled.
            Directory.Delete(SettingsDir, recursive: true);
            // Deletes empty folders upward from the settings folder's parent. It stops at the
            // first folder above _createdDir, whose path is shorter, or at any folder that holds
            // something.
            for (var dir = Directory.GetParent(SettingsDir); dir != null && _createdDir.Length <= dir.FullName.Length
                     && !dir.EnumerateFileSystemInfos().Any(); dir = dir.Parent)
                dir.Delete();
        }
    }
}

/// <summary>
/// Both test classes name this collection, so they share one fixture instance and their tests do
/// not run in parallel against the single service.
/// </summary>
[CollectionDefinition("HardwareMonitor")]
public sealed class MonitorCollection : ICollectionFixture<MonitorFixture>;
