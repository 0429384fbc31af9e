/*
 * Request payload for a display mode: active resolution, interlacing and refresh rate in hertz.
 */
namespace CynoRo.Nvidia.AgentProtocol;

public sealed record NvidiaAgentSetDisplayModePayload(int HorizontalActive, int VerticalActive, bool IsInterlaced,
    double RefreshRateHz);
