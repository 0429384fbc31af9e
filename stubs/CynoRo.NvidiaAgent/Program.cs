// Stand-in for the NVIDIA agent program (CynoRo.NvidiaAgent) and the GPU behind it, which this source
// does not hold. It speaks the agent protocol (CynoRo.Nvidia.AgentProtocol) as a client of the pipe
// named by --pipe/-p, answers one response per request, and serves a simulated GPU whose displays
// and sync board are read from the JSON file that agentsettings.json ("displaysFile") or the
// CYNORO_NVIDIA_AGENT_DISPLAYS environment variable names (relative paths from the binary folder).
// It exits when the --manager-pid process ends.
using System.IO.Pipes;
using System.Text.Json;
using CynoRo.Nvidia.AgentProtocol;
using CynoRo.NvidiaAgent;
using LibCommon;

var pipeName = ReadPipeName(args);
ParentAttacher.CloseWithParent();

var options = NvidiaAgentSerialization.CreateSerializerOptions();
var displaysFile = ResolveDisplaysFile(options);
var gpu = SimulatedGpu.Load(displaysFile, options);
Console.WriteLine($"NVIDIA agent stand-in: displays from {displaysFile}, pipe '{pipeName}'.");

while (true)
{
    await using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
    try
    {
        await pipe.ConnectAsync(1000);
    }
    catch (Exception ex) when (ex is TimeoutException or IOException)
    {
        // The service creates its pipe server only when it needs the agent; keep trying.
        await Task.Delay(500);
        continue;
    }

    Console.WriteLine("Connected to the service.");
    await using var transport = new NvidiaAgentJsonTransport(pipe, options);
    try
    {
        while (await transport.ReadAsync<NvidiaAgentRequest>() is { } request)
        {
            var response = gpu.Handle(request);
            Console.WriteLine($"{request.Command} {request.DisplayId} -> {response.Status} {response.Message}");
            await transport.WriteAsync(response);
        }
    }
    catch (Exception ex) when (ex is IOException or InvalidDataException)
    {
        Console.Error.WriteLine($"Pipe connection lost: {ex.Message}");
    }

    Console.WriteLine("Disconnected; waiting for the service.");
}

static string ReadPipeName(string[] args)
{
    for (var index = 0; index < args.Length - 1; index++)
    {
        if (args[index] is NvidiaAgentConstants.PipeArgument or NvidiaAgentConstants.PipeArgumentShort)
        {
            return args[index + 1];
        }
    }

    return NvidiaAgentConstants.DefaultPipeName;
}

static string ResolveDisplaysFile(JsonSerializerOptions options)
{
    var file = Environment.GetEnvironmentVariable("CYNORO_NVIDIA_AGENT_DISPLAYS");
    if (string.IsNullOrWhiteSpace(file))
    {
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "agentsettings.json")));
        file = settings.RootElement.GetProperty("displaysFile").GetString()
            ?? throw new InvalidDataException("agentsettings.json names no displaysFile.");
    }

    return Path.GetFullPath(file, AppContext.BaseDirectory);
}
