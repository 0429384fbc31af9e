/*
 * Holds the service's settings in one protobuf Settings object, which the constructor loads from a
 * settings.json file under the common application data folder and fills with defaults when that
 * file is missing. Each property setter acts only when the new value differs: it changes that
 * object, rewrites the file, raises SettingsChanged with the live object and logs the change.
 * MetricsTargets turns the configured gRPC target descriptions into IMetricsTarget instances and
 * caches them until the target list changes. IsHardwareAllowed and EnsureHardwareIdsAreAllowed
 * read and grow the allow list of hardware IDs.
 */
using Google.Protobuf.Collections;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Services.MetricsTargets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GrpcTarget = CynoRo.HardwareMonitor.Grpc.Gen.Target;

namespace CynoRo.HardwareMonitor.Services
{
    public class SettingsService
    {
        private readonly string _settingsFilePath;
        private readonly Settings _settings = new Settings();
        private readonly ILogger<SettingsService> _logger;
        private readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Clone of Targets taken at the last rebuild of _cachedMetricsTargets; comparing against
        /// it catches changes made through the setter and also in-place edits to the RepeatedField
        /// that Targets returns.
        /// </summary>
        private RepeatedField<GrpcTarget> _cachedTargets = new RepeatedField<GrpcTarget>();
        private IEnumerable<IMetricsTarget>? _cachedMetricsTargets;

        /// <summary>
        /// Handlers receive the live Settings object, not a copy, and run only after the file has
        /// been written.
        /// </summary>
        public event EventHandler<Settings> SettingsChanged;

        public Settings Settings => _settings;

        public MapField<string, bool> AllowedHardwareIds
        {
            get => _settings.AllowedHardwareIds;
            set
            {
                // MapField pairs are compared in enumeration order, so identical content skips the
                // save, event and log entirely.
                if (!_settings.AllowedHardwareIds.SequenceEqual(value))
                {
                    _settings.AllowedHardwareIds.Clear();
                    _settings.AllowedHardwareIds.Add(value.Where(kvp => !string.IsNullOrWhiteSpace(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
                    // The in-memory value is already replaced at this point; if the write throws,
                    // the exception reaches the caller and SettingsChanged is not raised.
                    SaveSettings(_settings);
                    SettingsChanged?.Invoke(this, _settings);
                    _logger.LogInformation("Settings updated: AllowedHardwareIds={AllowedHardwareIds}",
                    string.Join(", ", _settings.AllowedHardwareIds.Select(kvp => $"{kvp.Key}={kvp.Value}")));
                }
            }
        }

        public bool MonitoringEnabled
        {
            get => _settings.MonitoringEnabled;
            set
            {
                if (_settings.MonitoringEnabled != value)
                {
                    _settings.MonitoringEnabled = value;
                    SaveSettings(_settings);
                    SettingsChanged?.Invoke(this, _settings);
                    _logger.LogInformation("Settings updated: EnableMonitoring={Interval}", value);
                }
            }
        }

        public uint MonitoringIntervalMs
        {
            get => _settings.MonitoringIntervalMs;
            set
            {
                if (_settings.MonitoringIntervalMs != value)
                {
                    _settings.MonitoringIntervalMs = value;
                    SaveSettings(_settings);
                    SettingsChanged?.Invoke(this, _settings);
                    _logger.LogInformation("Settings updated: MonitoringIntervalMs={Interval}ms", value);
                }
            }
        }

        public uint PrimaryDbRetentionSeconds
        {
            get => _settings.PrimaryDbRetentionSeconds;
            set
            {
                if (_settings.PrimaryDbRetentionSeconds != value)
                {
                    _settings.PrimaryDbRetentionSeconds = value;
                    SaveSettings(_settings);
                    SettingsChanged?.Invoke(this, _settings);
                    _logger.LogInformation("Settings updated: PrimaryDbRetentionSeconds={RetentionSeconds}s", value);
                }
            }
        }

        public RepeatedField<GrpcTarget> Targets
        {
            get => _settings.Targets;
            set
            {
                if (!_settings.Targets.SequenceEqual(value))
                {
                    _settings.Targets.Clear();
                    _settings.Targets.AddRange(value);
                    SaveSettings(_settings);
                    SettingsChanged?.Invoke(this, _settings);
                    _logger.LogInformation("Settings updated: Targets={Targets}",
                        string.Join(", ", value.Select(t => t.TargetTypeCase)));
                    // Clearing the cache forces the next MetricsTargets read to rebuild, even
                    // though the snapshot comparison there would also notice the new list.
                    _cachedMetricsTargets = null;
                }
            }
        }

        public IEnumerable<IMetricsTarget> MetricsTargets
        {
            get
            {
                // Rebuilds when nothing is cached yet or when the current Targets no longer match
                // the clone taken at the last rebuild.
                var resetCache = (_cachedMetricsTargets is null || !_cachedTargets.SequenceEqual(Targets));
                if (resetCache)
                {
                    _logger.LogInformation("Cache miss for MetricsTargets, rebuilding cache...");
                    // Cloning decouples the snapshot from the live list, so later in-place edits
                    // to Targets show up as a mismatch on the next read.
                    _cachedTargets = Targets.Clone();
                    // ToList builds each target object once per rebuild rather than on every
                    // enumeration; each target gets its Always flag, and an unrecognised target
                    // type throws NotImplementedException from this getter.
                    _cachedMetricsTargets = _cachedTargets.Select(t => t.TargetTypeCase switch
                    {
                        GrpcTarget.TargetTypeOneofCase.Sqlite => (IMetricsTarget)new SqliteTarget(t.Sqlite, t.Always),
                        GrpcTarget.TargetTypeOneofCase.InfluxDb => new InfluxDbTarget(t.InfluxDb, t.Always),
                        _ => throw new NotImplementedException($"TargetType {t.TargetTypeCase} is not implemented")
                    }).ToList();
                }
                return _cachedMetricsTargets ?? [];
            }
        }

        /// <summary>
        /// Blank IDs pass; a listed ID returns its stored flag; any ID not in the map is rejected,
        /// so new hardware is blocked until EnsureHardwareIdsAreAllowed or the AllowedHardwareIds
        /// setter adds it.
        /// </summary>
        public bool IsHardwareAllowed(string hardwareId)
        {
            if (string.IsNullOrWhiteSpace(hardwareId))
            {
                return true;
            }

            // Check if hardware ID is explicitly allowed
            if (_settings.AllowedHardwareIds.TryGetValue(hardwareId, out var allowed))
            {
                return allowed;
            }

            // If hardware ID is not found in the list, it's not allowed
            return false;
        }

        /// <summary>
        /// Example: input ["a", "a", "b", ""] with "a" already mapped to false yields discovered
        /// ["a", "b"] and new ["b"]; only "b" is added as true, and the file is saved once.
        /// </summary>
        public void EnsureHardwareIdsAreAllowed(IEnumerable<string> hardwareIds)
        {
            var discoveredHardwareIds = hardwareIds
                .Where(hardwareId => !string.IsNullOrWhiteSpace(hardwareId))
                .Distinct(StringComparer.Ordinal)
                .ToList();

            if (discoveredHardwareIds.Count == 0)
            {
                return;
            }

            var newHardwareIds = discoveredHardwareIds
                .Where(hardwareId => !_settings.AllowedHardwareIds.ContainsKey(hardwareId))
                .ToList();

            // Nothing is saved and no event is raised when every ID is already known, so repeated
            // discovery calls with the same hardware do not touch the file.
            if (newHardwareIds.Count == 0)
            {
                return;
            }

            foreach (var hardwareId in newHardwareIds)
            {
                // Only missing keys are written; existing entries, including ones set to false,
                // keep their value.
                _settings.AllowedHardwareIds[hardwareId] = true;
            }

            SaveSettings(_settings);
            SettingsChanged?.Invoke(this, _settings);
            _logger.LogInformation(
                "Discovered new hardware IDs and added them to the allow list: {AllowedHardwareIds}",
                string.Join(", ", newHardwareIds));
        }

        public SettingsService(ILogger<SettingsService> logger)
        {
            _logger = logger;
            // The directory is created on first run so that SaveSettings can write the file
            // without checking for it.
            string settingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AV Daldetor", "Hub", "CynoRo.HardwareMonitor");
            if (!Directory.Exists(settingsDir))
            {
                Directory.CreateDirectory(settingsDir);
                _logger.LogInformation("Created settings directory: {SettingsDir}", settingsDir);
            }

            _settingsFilePath = Path.Combine(settingsDir, "settings.json");
            _logger.LogInformation("Settings file path: {SettingsFilePath}", _settingsFilePath);

            // These options shape the JSON that SaveSettings writes and the settings log line; the
            // file is read back through the protobuf JSON parser instead.
            _jsonOptions = new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                IgnoreReadOnlyProperties = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            };

            // Passing the readonly field by ref, which the constructor may do, replaces the empty
            // Settings from its initializer with the loaded or default object.
            InitSettings(ref _settings);
        }


        private void InitSettings(ref Settings settings)
        {
            try
            {
                Settings? initialSettings = null;
                if (File.Exists(_settingsFilePath))
                {
                    string json = File.ReadAllText(_settingsFilePath);
                    _logger.LogInformation("Read settings file content: {JsonContent}", json);
                    // A file that exists but fails to parse throws here and lands in the catch
                    // below.
                    initialSettings = Settings.Parser.ParseJson(json);
                    _logger.LogInformation("Loaded settings from file: {SettingsFilePath}", _settingsFilePath);
                }


                if (initialSettings == null)
                {
                    // Defaults: a 5000 ms interval, monitoring on, and a retention of 48 * 60 * 60
                    // = 172800 seconds; they are saved at once so the file exists from then on.
                    initialSettings = new Settings
                    {
                        MonitoringIntervalMs = 5000,
                        MonitoringEnabled = true,
                        PrimaryDbRetentionSeconds = 48 * 60 * 60
                    };
                    SaveSettings(initialSettings);
                    _logger.LogInformation("Created default settings file at: {SettingsFilePath}", _settingsFilePath);
                }
                else if (initialSettings.PrimaryDbRetentionSeconds == 0)
                {
                    // A stored retention of 0 is treated as unset and replaced by the
                    // 172800-second default, then persisted.
                    initialSettings.PrimaryDbRetentionSeconds = 48 * 60 * 60;
                    SaveSettings(initialSettings);
                    _logger.LogInformation("Updated settings with default primary DB retention at: {SettingsFilePath}", _settingsFilePath);
                }
                _logger.LogInformation("Settings Configuration used: {settings}", JsonSerializer.Serialize(initialSettings, _jsonOptions));

                settings = initialSettings;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error initializing settings");
                // Rethrowing means a missing or unreadable settings file lets the constructor fail
                // instead of running with the empty initial Settings.
                throw;
            }
        }
        private void SaveSettings(Settings settings)
        {
            try
            {
                // StreamWriter truncates and overwrites the whole file; errors are logged and
                // rethrown to the setter or initializer that called this.
                using (var writer = new StreamWriter(_settingsFilePath))
                {
                    string jsonContent = JsonSerializer.Serialize(settings, _jsonOptions);
                    writer.Write(jsonContent);
                    _logger.LogInformation("Settings saved successfully: {settings}", jsonContent);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings file");
                throw;
            }
        }

    }
}
