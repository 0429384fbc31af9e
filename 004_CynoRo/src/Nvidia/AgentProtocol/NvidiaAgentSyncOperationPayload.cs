/*
 * Response payload for a sync operation, carrying an optional message that may be null.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public sealed record NvidiaAgentSyncOperationPayload(string? Message);
