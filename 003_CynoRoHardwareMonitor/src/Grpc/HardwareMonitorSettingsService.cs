/*
 * Serves the gRPC settings calls by reading and writing the injected SettingsService. GetSettings
 * returns that service's current Settings. UpdateSettings first checks the request, then walks the
 * field mask path by path, validating each named field and copying it from the request's Settings
 * into the service. It then returns the Settings read back from the service.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Services;

namespace CynoRo.HardwareMonitor.Grpc;

public class HardwareMonitorSettingsService : Gen.HardwareMonitorSettings.HardwareMonitorSettingsBase
{
    private readonly SettingsService _settingsService;
    private readonly ILogger<HardwareMonitorSettingsService> _logger;

    public HardwareMonitorSettingsService(SettingsService settingsService,
        ILogger<HardwareMonitorSettingsService> logger)
    {
        _settingsService = settingsService;
        _logger = logger;
    }

    /// <summary>
    /// Hands back the service's Settings as they are, with no checks, since the empty request
    /// carries nothing to read.
    /// </summary>
    public override Task<Settings> GetSettings(Empty request, ServerCallContext context)
    {
        _logger.LogInformation("GetSettings called");
        return Task.FromResult(_settingsService.Settings);
    }

    public override Task<Settings> UpdateSettings(UpdateSettingsRequest request, ServerCallContext context)
    {
        _logger.LogInformation("UpdateSettings called with request: {Request}", request);
        // A missing or empty mask is rejected before any field is touched, so a request naming no
        // fields gets InvalidArgument instead of an echo of the current settings.
        if (request.UpdateMask == null || request.UpdateMask.Paths.Count == 0)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument,
                "UpdateMask is required and must specify at least one field to update."));
        }

        if (request.Settings == null)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "Settings is required."));
        }

        // Paths are applied in mask order and each write lands at once. If a later path fails,
        // earlier ones stay written: a mask of monitoring_enabled then monitoring_interval_ms with
        // an interval of 0 sets the flag, then throws. Paths matching no case are skipped without
        // error, and a repeated path is applied again.
        foreach (var path in request.UpdateMask.Paths)
        {
            switch (path)
            {
                case "monitoring_enabled":
                    _settingsService.MonitoringEnabled = request.Settings.MonitoringEnabled;
                    _logger.LogInformation("Monitoring enabled set to {Enabled}", request.Settings.MonitoringEnabled);
                    break;

                case "monitoring_interval_ms":
                    if (request.Settings.MonitoringIntervalMs > uint.MaxValue)
                    {
                        throw new RpcException(new Status(StatusCode.InvalidArgument,
                            $"Monitoring interval exceeds maximum value of {uint.MaxValue}"));
                    }

                    // The interval must be positive; 0 is turned away with InvalidArgument and the
                    // stored value is kept.
                    if (request.Settings.MonitoringIntervalMs <= 0)
                    {
                        throw new RpcException(new Status(StatusCode.InvalidArgument,
                            "Monitoring interval must be greater than 0"));
                    }

                    _settingsService.MonitoringIntervalMs = request.Settings.MonitoringIntervalMs;
                    _logger.LogInformation("Monitoring interval updated to {Interval} ms",
                        request.Settings.MonitoringIntervalMs);
                    break;

                case "targets":
                    _settingsService.Targets = request.Settings.Targets;
                    _logger.LogInformation("Monitoring targets updated");
                    break;

                case "allowed_hardware_ids":
                    _settingsService.AllowedHardwareIds = request.Settings.AllowedHardwareIds;
                    _logger.LogInformation("Allowed hardware IDs updated");
                    break;

                case "primary_db_retention_seconds":
                    // Retention must be positive; a value at or below 0 is rejected before the
                    // service is written.
                    if (request.Settings.PrimaryDbRetentionSeconds <= 0)
                    {
                        throw new RpcException(new Status(StatusCode.InvalidArgument,
                            "Primary DB retention must be greater than 0"));
                    }

                    _settingsService.PrimaryDbRetentionSeconds = request.Settings.PrimaryDbRetentionSeconds;
                    _logger.LogInformation("Primary DB retention updated to {RetentionSeconds} seconds",
                        request.Settings.PrimaryDbRetentionSeconds);
                    break;
            }
        }

        // Read back after all writes, so the reply shows the stored state, including fields the
        // mask left alone.
        return Task.FromResult(_settingsService.Settings);
    }
}
