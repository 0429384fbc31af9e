/*
 * Contract for an asynchronous reset of the display configuration.
 */
namespace CynoRo.AdminService.Features.Nvidia;

public interface IDisplayConfigurationResetService
{
    Task ResetAsync(CancellationToken cancellationToken = default);
}
