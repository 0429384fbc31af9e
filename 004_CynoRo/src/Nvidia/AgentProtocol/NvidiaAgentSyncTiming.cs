/*
 * A sync timing: width and height, refresh rate in hertz, and whether interlaced.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public sealed record NvidiaAgentSyncTiming(int Width, int Height, double RefreshRateHz, bool IsInterlaced);
