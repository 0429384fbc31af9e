namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// 应用子进程响应负载
/// </summary>
public sealed record NvidiaAgentApplyPayload(string DisplayId);
