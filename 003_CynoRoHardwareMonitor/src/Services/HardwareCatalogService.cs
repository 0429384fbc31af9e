/*
 * Stores a collected snapshot's hardware catalog by passing the whole snapshot to the repository's
 * upsert and returning that task unchanged.
 */
using CynoRo.HardwareMonitor.Models.Snapshots;
using CynoRo.HardwareMonitor.Services.PrimaryDb;

namespace CynoRo.HardwareMonitor.Services;

public class HardwareCatalogService
{
    private readonly PrimaryHardwareRepository _catalogRepository;

    public HardwareCatalogService(PrimaryHardwareRepository catalogRepository)
    {
        _catalogRepository = catalogRepository;
    }

    public Task UpsertCatalogAsync(CollectedSnapshot snapshot)
    {
        return _catalogRepository.UpsertHardwareAsync(snapshot);
    }
}
