namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// Response carrying a raw binary result as a Base64 string together with its text form.
/// </summary>
public sealed record NvidiaAgentPayload(string BinaryBase64, string Text);
