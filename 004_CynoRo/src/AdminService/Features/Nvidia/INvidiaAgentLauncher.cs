/*
 * Tries to start the agent on a named pipe, with an optional manager process id.
 */
namespace CynoRo.AdminService.Features.Nvidia;

public interface INvidiaAgentLauncher
{
    bool TryLaunch(string pipeName, int? managerPid, out NvidiaAgentLaunchResult result);
}
