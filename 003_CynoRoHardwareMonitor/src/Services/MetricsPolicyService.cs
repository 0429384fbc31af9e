using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services;

/// <summary>
/// 하드웨어 메트릭 수집/전송 정책을 검증하는 서비스
/// </summary>
public class MetricsPolicyService
{
    private readonly SettingsService _settingsService;

    public MetricsPolicyService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// 수집된 스냅샷의 하드웨어 ID를 허용 설정에 등록한다.
    /// </summary>
    public void RegisterDiscoveredHardware(CollectedSnapshot snapshot)
    {
        // Newly discovered hardware ids are added to the allowed settings, so this must run before
        // filtering for them to pass.
        _settingsService.EnsureHardwareIdsAreAllowed(snapshot.GetHardwareIds());
    }

    /// <summary>
    /// 서버로 내보낼 스냅샷은 현재 허용된 하드웨어의 메트릭만 남긴다.
    /// </summary>
    public CollectedSnapshot FilterAllowedMetrics(CollectedSnapshot snapshot)
    {
        // Builds a new snapshot so the caller's original keeps every device unfiltered.
        var filtered = new CollectedSnapshot();
        filtered.Cpus.AddRange(snapshot.Cpus.Where(cpu => _settingsService.IsHardwareAllowed(cpu.HardwareId)));
        filtered.Rams.AddRange(snapshot.Rams.Where(ram => _settingsService.IsHardwareAllowed(ram.HardwareId)));
        filtered.Gpus.AddRange(snapshot.Gpus.Where(gpu => _settingsService.IsHardwareAllowed(gpu.HardwareId)));
        filtered.Disks.AddRange(snapshot.Disks.Where(disk => _settingsService.IsHardwareAllowed(disk.HardwareId)));
        filtered.Networks.AddRange(snapshot.Networks.Where(network => _settingsService.IsHardwareAllowed(network.HardwareId)));
        return filtered;
    }
}
