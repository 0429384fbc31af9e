using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// A timing mismatch found when checking the upstream sync signal, pairing the expected timing with
/// the one actually observed under a single code.
/// </summary>
public sealed record NvidiaAgentSyncValidationIssue(
    string Code,
    NvidiaAgentSyncTiming ExpectedTiming,
    NvidiaAgentSyncTiming ActualTiming);

public sealed record NvidiaAgentSyncUpstream(
    string SignalCode,
    bool IsPresent,
    string StatusCode,
    string ComparisonCode,
    double MeasuredFrequencyHz,
    double TargetFrequencyHz);

/// <summary>
/// Error holds the agent-level failure, while each device carries its own Error, so one board can
/// fail without failing the whole report.
/// </summary>
public sealed record NvidiaAgentSyncStatusPayload(
    bool NvapiAvailable,
    string Error,
    IReadOnlyCollection<NvidiaAgentSyncDevice> Devices,
    IReadOnlyCollection<NvidiaAgentSyncDisplay> Displays);

public sealed record NvidiaAgentSyncDevice(
    string DeviceId,
    int DeviceIndex,
    uint BoardId,
    string SyncModeCode,
    string SyncSourceCode,
    string LockStateCode,
    NvidiaAgentSyncIncomingSignal IncomingSync,
    IReadOnlyCollection<NvidiaAgentSyncPort> Ports,
    string FirmwareVersion,
    string Error);

/// <summary>
/// HasError is per port; a device can hold ports both with and without errors.
/// </summary>
public sealed record NvidiaAgentSyncPort(
    int PortIndex,
    string DirectionCode,
    bool HasError);

/// <summary>
/// The JSON options both ends of the agent pipe use. Members typed object (the response payload)
/// are read back as JsonElement.
/// </summary>
public static class NvidiaAgentSerialization
{
    public static JsonSerializerOptions CreateSerializerOptions() =>
        new(JsonSerializerDefaults.Web)
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            UnknownTypeHandling = System.Text.Json.Serialization.JsonUnknownTypeHandling.JsonElement
        };
}

/// <summary>
/// The service's end of the agent pipe: an asynchronous byte-mode server stream with a single
/// instance. On Windows authenticated users (the agent runs in the console user's session) may
/// read and write it; elsewhere the pipe is a Unix domain socket.
/// </summary>
public sealed class NvidiaAgentNamedPipeFactory : INvidiaAgentTransportFactory
{
    public NamedPipeServerStream CreateServer(string pipeName)
    {
        if (OperatingSystem.IsWindows())
        {
            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow));
            return NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous, 0, 0, security);
        }

        return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    public NvidiaAgentJsonTransport CreateTransport(Stream stream, JsonSerializerOptions serializerOptions) =>
        new(stream, serializerOptions);
}
