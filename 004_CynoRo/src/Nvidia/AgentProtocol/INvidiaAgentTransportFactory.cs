/*
 * Creates named-pipe server streams by name and wraps any stream in a JSON transport that uses the
 * given options.
 */
using System.IO.Pipes;
using System.Text.Json;

namespace CynoRo.Nvidia.AgentProtocol;

public interface INvidiaAgentTransportFactory
{
    NamedPipeServerStream CreateServer(string pipeName);

    NvidiaAgentJsonTransport CreateTransport(Stream stream, JsonSerializerOptions serializerOptions);
}
