namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// Request payload: an EDID as Base64 or as text, or a Mode (a sync mode, or a display mode as JSON).
/// </summary>
public sealed record NvidiaAgentPayload(string? BinaryBase64 = null, string? Text = null, string? Mode = null);
