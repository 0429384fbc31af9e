/*
 * Shared pipe name, command-line switches and message size cap for the agent.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public static class NvidiaAgentConstants
{
    public const string DefaultPipeName = "cynoro-nvidia";
    public const string PipeArgument = "--pipe";
    public const string PipeArgumentShort = "-p";
    public const string ManagerPidArgument = "--manager-pid";
    /// <summary>
    /// 16 × 1024 × 1024 = 16,777,216 bytes.
    /// </summary>
    public const int MaxMessageBytes = 16 * 1024 * 1024;
}
