namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// One command to the agent. DisplayId is null for commands on every display; ClientDisplayIds is
/// used by sync-apply only.
/// </summary>
public sealed record NvidiaAgentRequest(
    string Command,
    string? DisplayId = null,
    NvidiaAgentPayload? Payload = null,
    IReadOnlyCollection<string>? ClientDisplayIds = null);
