/*
 * Persists the last applied sync configuration and the restore flag as indented JSON with web
 * (camelCase) naming. The file path comes from the DisplaySync:SettingsFile setting, or else a
 * default path under CommonApplicationData. One SemaphoreSlim serializes every read and write on
 * this instance. The public methods take it once, and the private Core methods assume it is
 * already held, because SemaphoreSlim is not reentrant and a nested wait would never return.
 */
using System.Text.Json;

namespace CynoRo.AdminService.Features.DisplaySync;

/// <summary>
/// The sync configuration last applied, and whether the service re-applies it at start.
/// </summary>
public sealed record StoredSyncConfiguration(
    string? Mode,
    string? ServerDisplayId,
    IReadOnlyList<string> ClientDisplayIds,
    bool RestoreOnStartup)
{
    /// <summary>
    /// What a missing, unreadable or cleared file reads as: no mode, no displays and restore off.
    /// </summary>
    public static StoredSyncConfiguration Empty { get; } = new(null, null, [], false);
}

/// <summary>
/// Keeps the stored sync configuration as a JSON file under CommonApplicationData
/// (AV Daldetor/Hub/CynoRo.AdminService/display-sync.json), or where the setting
/// DisplaySync:SettingsFile points.
/// </summary>
public sealed class DisplaySyncSettingsStore(IConfiguration configuration, ILogger<DisplaySyncSettingsStore> logger) : IDisplaySyncSettingsStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// An empty setting counts as unset and falls back to the default path.
    /// </summary>
    private readonly string _filePath = configuration["DisplaySync:SettingsFile"] is { Length: > 0 } configured
        ? configured
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AV Daldetor", "Hub", "CynoRo.AdminService", "display-sync.json");

    public async Task<StoredSyncConfiguration> ReadAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadCoreAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task SaveAsync(SyncConfigurationRequest request, string normalizedMode, CancellationToken cancellationToken = default)
    {
        // Stores the normalized mode the provider applied, not request.Mode, and copies the client
        // ids into a new array.
        return WriteAsync(new StoredSyncConfiguration(normalizedMode, request.ServerDisplayId, request.ClientDisplayIds.ToArray(), request.RestoreOnStartup), cancellationToken);
    }

    public async Task<DisplaySyncMutationResult> SetStartupRestoreAsync(bool restoreOnStartup, CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The read and the write happen under one hold of the lock, so no save can land
            // between them and then be overwritten with old values.
            var stored = await ReadCoreAsync(cancellationToken).ConfigureAwait(false);
            // Turning restore on needs a stored mode; turning it off always succeeds, even with
            // nothing stored.
            if (restoreOnStartup && string.IsNullOrWhiteSpace(stored.Mode))
            {
                return new DisplaySyncMutationResult(false, "No sync configuration has been applied to restore.");
            }

            await WriteCoreAsync(stored with { RestoreOnStartup = restoreOnStartup }, cancellationToken).ConfigureAwait(false);
            return new DisplaySyncMutationResult(true, restoreOnStartup ? "Sync configuration will be restored at startup." : "Sync configuration will not be restored at startup.");
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        return WriteAsync(StoredSyncConfiguration.Empty, cancellationToken);
    }

    private async Task WriteAsync(StoredSyncConfiguration configuration, CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await WriteCoreAsync(configuration, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<StoredSyncConfiguration> ReadCoreAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(_filePath))
        {
            return StoredSyncConfiguration.Empty;
        }

        try
        {
            await using var stream = File.OpenRead(_filePath);
            var stored = await JsonSerializer.DeserializeAsync<StoredSyncConfiguration>(stream, SerializerOptions, cancellationToken).ConfigureAwait(false);
            // A file holding JSON null reads as empty, and a missing client id list becomes an
            // empty one so callers can enumerate it.
            return stored is null ? StoredSyncConfiguration.Empty : stored with { ClientDisplayIds = stored.ClientDisplayIds ?? [] };
        }
        catch (JsonException ex)
        {
            // Only malformed JSON is ignored; I/O errors, such as a file held open elsewhere,
            // reach the caller.
            logger.LogWarning(ex, "Ignoring unreadable display sync settings in {Path}.", _filePath);
            return StoredSyncConfiguration.Empty;
        }
    }

    private async Task WriteCoreAsync(StoredSyncConfiguration configuration, CancellationToken cancellationToken)
    {
        // Creates the folder on the first write and does nothing when it already exists. Each
        // write replaces the whole file.
        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        await File.WriteAllTextAsync(_filePath, JsonSerializer.Serialize(configuration, SerializerOptions), cancellationToken).ConfigureAwait(false);
    }
}
