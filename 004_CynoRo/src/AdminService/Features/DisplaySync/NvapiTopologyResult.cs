/*
 * Immutable result that holds read-only lists of topology GPUs and displays.
 */
using System.Collections.Generic;

namespace CynoRo.AdminService.Features.DisplaySync;

internal sealed record NvapiTopologyResult(
    IReadOnlyList<NvapiTopologyGpu> Gpus,
    IReadOnlyList<NvapiTopologyDisplay> Displays);
