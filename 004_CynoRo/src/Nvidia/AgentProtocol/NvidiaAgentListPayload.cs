namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// 查询所有显示器的子进程响应负载。
/// </summary>
public sealed record NvidiaAgentListPayload(
    IReadOnlyCollection<NvidiaAgentDisplay> Displays
);
