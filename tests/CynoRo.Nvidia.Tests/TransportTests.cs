/*
 * Tests the length-prefixed JSON transport between the service and the agent over a real pipe.
 * Each test gets a fresh pipe name, a server end made by the factory and a client end, which are
 * connected in InitializeAsync and disposed afterwards. A frame is a 4-byte little-endian length
 * followed by UTF-8 JSON. The tests check that messages keep their order and their boundaries,
 * that a close between frames reads as null, and that bad lengths or cut-off data throw.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text.Json;
using CynoRo.Nvidia.AgentProtocol;

namespace CynoRo.Nvidia.Tests;

/// <summary>
/// The agent transport over a real pipe made by the service's own factory (a Unix domain socket
/// here), the agent end connecting as a client.
/// </summary>
public sealed class TransportTests : IAsyncLifetime
{
    private readonly NvidiaAgentNamedPipeFactory _factory = new();
    private readonly JsonSerializerOptions _options = NvidiaAgentSerialization.CreateSerializerOptions();
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own pipe name.
    /// </summary>
    private readonly string _pipeName = "cynoro-nvidia-test-" + Guid.NewGuid().ToString("N");
    private NamedPipeServerStream _server = null!;
    private NamedPipeClientStream _client = null!;

    public async Task InitializeAsync()
    {
        _server = _factory.CreateServer(_pipeName);
        _client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // The accept is started before the client connects and is awaited afterwards, so neither
        // side waits on the other. The client gives up after 5000 ms.
        var accept = _server.WaitForConnectionAsync();
        await _client.ConnectAsync(5000);
        await accept;
    }

    public async Task DisposeAsync()
    {
        await _client.DisposeAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task RequestAndResponseCrossThePipeFrameByFrame()
    {
        await using var service = _factory.CreateTransport(_server, _options);
        await using var agent = new NvidiaAgentJsonTransport(_client, _options);

        // Two requests are written before any read, so reading them one at a time shows that frame
        // boundaries are kept.
        await service.WriteAsync(new NvidiaAgentRequest("sync-apply", "80061001", new NvidiaAgentPayload(Mode: "genlock"), ["80061002"]));
        await service.WriteAsync(new NvidiaAgentRequest("list"));
        var first = await agent.ReadAsync<NvidiaAgentRequest>();
        var second = await agent.ReadAsync<NvidiaAgentRequest>();
        Assert.Equal(("sync-apply", "80061001", "genlock"), (first!.Command, first.DisplayId, first.Payload!.Mode));
        Assert.Equal(["80061002"], first.ClientDisplayIds!);
        // Fields the second request left out must come back null.
        Assert.Equal(("list", null, null), (second!.Command, second.DisplayId, second.Payload));

        // The non-ASCII character checks that text survives the UTF-8 encoding inside a frame.
        await agent.WriteAsync(NvidiaAgentResponse.Success(new NvidiaAgentApplyPayload("DP-1 ü")));
        var response = await service.ReadAsync<NvidiaAgentResponse>();
        // Read through the response type, the payload arrives as a JsonElement. It is then turned
        // into the concrete type with the same options.
        var payload = Assert.IsType<JsonElement>(response!.Payload);
        Assert.Equal("ok", response.Status);
        Assert.Equal("DP-1 ü", payload.Deserialize<NvidiaAgentApplyPayload>(_options)!.DisplayId);
    }

    [Fact]
    public async Task ReadReturnsNullWhenThePeerClosesBetweenFrames()
    {
        await using var service = _factory.CreateTransport(_server, _options);
        // Disposing the agent closes its end right after one complete frame.
        await using (var agent = new NvidiaAgentJsonTransport(_client, _options))
        {
            await agent.WriteAsync(NvidiaAgentResponse.Error("no GPU"));
        }

        Assert.Equal("no GPU", (await service.ReadAsync<NvidiaAgentResponse>())!.Message);
        // The close happened exactly at a frame boundary, so the read answers null instead of
        // throwing.
        Assert.Null(await service.ReadAsync<NvidiaAgentResponse>());
    }

    /// <summary>
    /// One over MaxMessageBytes and zero are rejected as lengths. Five bytes of JSON that stop
    /// midway are present but unparsable. A frame that declares 100 bytes but sends 9 ends early.
    /// Two bytes cannot even hold the 4-byte prefix, which throws, unlike a close before any byte.
    /// </summary>
    public static TheoryData<byte[], Type> BrokenFrames => new()
    {
        { Frame(NvidiaAgentConstants.MaxMessageBytes + 1, ""), typeof(InvalidDataException) },
        { Frame(0, ""), typeof(InvalidDataException) },
        { Frame(5, "{\"sta"), typeof(InvalidDataException) },
        { Frame(100, "{\"status\""), typeof(EndOfStreamException) },
        { [7, 0], typeof(EndOfStreamException) },
    };

    [Theory]
    [MemberData(nameof(BrokenFrames))]
    public async Task BrokenOrOversizedFramesThrow(byte[] raw, Type expected)
    {
        await using var service = _factory.CreateTransport(_server, _options);
        // Disposing the client right after the raw bytes means any read past them meets the end of
        // the stream instead of waiting.
        await _client.WriteAsync(raw);
        await _client.DisposeAsync();

        var error = await Assert.ThrowsAnyAsync<Exception>(() => service.ReadAsync<NvidiaAgentResponse>());
        // IsType demands the exact exception type, not a subclass.
        Assert.IsType(expected, error);
    }

    /// <summary>
    /// The declared length is written on its own, apart from the body, so a frame can claim more or
    /// fewer bytes than it carries.
    /// </summary>
    private static byte[] Frame(int declaredLength, string body)
    {
        var frame = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(frame, declaredLength);
        return [.. frame, .. System.Text.Encoding.UTF8.GetBytes(body)];
    }
}
