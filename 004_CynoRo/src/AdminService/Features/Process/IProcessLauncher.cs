/*
 * Contract for starting an executable with arguments, optionally elevated, returning an integer.
 */
namespace CynoRo.AdminService.Features.Process;

public interface IProcessLauncher
{
    Task<int> LaunchAsync(string executablePath, string arguments, bool elevated, CancellationToken cancellationToken = default);
}
