/*
 * Describes one incoming sync signal: its code, whether present, and its frequency.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public sealed record NvidiaAgentSyncIncomingSignal(string? SignalCode, bool IsPresent, double FrequencyHz);
