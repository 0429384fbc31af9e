/*
 * Declares the kinds of EDID source and a provider that lists display EDIDs asynchronously.
 */
namespace CynoRo.Nvidia;

public enum EdidSourceType
{
    Unknown,
    Hardware,
    File,
    Inf
}

public interface INvidiaProvider
{
    Task<IReadOnlyCollection<DisplayEdid>> GetDisplayEdidsAsync(CancellationToken cancellationToken = default);
}
