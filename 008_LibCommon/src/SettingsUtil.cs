/*
 * Stores one TSettings object as camel-case JSON in settings.json, inside a folder for each tool
 * under the common application data directory. Reading, writing and watching each first make sure
 * the file exists, creating it from a default-constructed instance. Watch passes file-change
 * events through a ThrottledActionInvoker, so a burst of writes leads to a single reload, and that
 * reload's result goes to the callback.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;

namespace LibCommon;

public class SettingsUtil<TSettings> where TSettings : class, new()
{
    /// <summary>
    /// The same options are used to serialize and to deserialize, so property names round-trip in
    /// camel case.
    /// </summary>
    private readonly JsonSerializerOptions _serializeOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private ThrottledActionInvoker? _throttler;
    private FileSystemWatcher? _watcher;

    public SettingsUtil(string toolName)
    {
        if (string.IsNullOrEmpty(toolName)) throw new ArgumentException("toolName is null or empty", nameof(toolName));
        SettingsFile = CreateAndGetSettingsFilePath(toolName);
    }
    
    private string SettingsFile { get; }

    private async Task EnsureSettingsFileExists()
    {
        // Only a newly created file gets the default content and the extra permission below; an
        // existing file is left as it is, even when it is empty or invalid.
        if (File.Exists(SettingsFile)) return;
        var settings = new TSettings();
        var jsonSettings = JsonSerializer.Serialize(settings, _serializeOptions);
        await File.WriteAllTextAsync(SettingsFile, jsonSettings);
        Logger.LogInfo($"Settings file created at {SettingsFile} with default settings. ({jsonSettings})");
        
        // allow to write for all
        var fileInfo = new FileInfo(SettingsFile);
        var fileSecurity = fileInfo.GetAccessControl();
        // Grants full control to the world SID so that processes running under other accounts can
        // also rewrite the shared file.
        var accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
        fileSecurity.AddAccessRule(accessRule);
        fileInfo.SetAccessControl(fileSecurity);
    }

    public async Task WriteSettingsAsync(TSettings settings)
    {
        await EnsureSettingsFileExists();
        var dirName = Path.GetDirectoryName(SettingsFile);
        if (dirName == null)
        {
            Logger.LogError("dirName is null for " + SettingsFile);
            throw new Exception("dirName is null");
        }

        Directory.CreateDirectory(dirName);
        var jsonSettings = JsonSerializer.Serialize(settings, _serializeOptions);
        await File.WriteAllTextAsync(SettingsFile, jsonSettings);
    }

    public async Task<TSettings?> ReadSettingsAsync()
    {
        await EnsureSettingsFileExists();
        try
        {
            var json = await File.ReadAllTextAsync(SettingsFile);
            Logger.LogInfo($"Reading settings from {SettingsFile}: {json.Trim()}");
            // May also return null when the file holds the JSON literal null.
            return JsonSerializer.Deserialize<TSettings>(json, _serializeOptions);
        }
        catch (Exception ex)
        {
            Logger.LogError($"Unable to read or parse settings file {SettingsFile}", ex);
        }

        return null;
    }

    public void Watch(Func<TSettings, Task> onChangedCallback, int invocationDelay = 300)
    {
        // Blocks synchronously so the file exists before the watcher is attached to it.
        EnsureSettingsFileExists().Wait();
        _throttler = new ThrottledActionInvoker();
        _watcher = FileWatcher.WatchFile(SettingsFile, () =>
        {
            // One save can raise several change events close together; each one reschedules, so
            // only the last runs, invocationDelay milliseconds after the final event.
            _throttler.ScheduleActionAsync(async () =>
            {
                Logger.LogInfo($"Settings {SettingsFile} changed.");
                var settings = await ReadSettingsAsync();
                // A failed read skips the callback, so the caller keeps its previous settings.
                if (settings == null)
                {
                    Logger.LogError("Settings are null");
                    return;
                }

                await onChangedCallback(settings);
            }, invocationDelay);
        });
    }

    private static string GetProgramDataFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    }
    
    private static string CreateAndGetSettingsFilePath(string toolName)
    {
        var dirName = Path.Combine(GetProgramDataFolder(), "AV Daldetor", "Hub", toolName);
        Directory.CreateDirectory(dirName);
        Logger.LogInfo($"Settings directory is located at {dirName}");
        return Path.Combine(dirName, "settings.json");
    }
}
