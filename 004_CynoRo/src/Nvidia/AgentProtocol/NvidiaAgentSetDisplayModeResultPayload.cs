namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// 设置子进程响应
/// </summary>
public sealed record NvidiaAgentSetDisplayModeResultPayload(string? Message);
