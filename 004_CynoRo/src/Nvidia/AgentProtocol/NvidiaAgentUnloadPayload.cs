namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// 卸载子进程响应
/// </summary>
public sealed record NvidiaAgentUnloadPayload();
