/*
 * Launches a helper agent process and talks to it as the server end of a named pipe, sending one
 * JSON request and reading one response at a time. Each public operation builds a request and goes
 * through SendRequestAsync, which gets a live transport from EnsureConnectionAsync (starting the
 * agent and waiting for it to connect if needed), then writes and reads under the same semaphore
 * that guards the pipe, transport and process fields. Broken pipes, timeouts and closed
 * connections reset that state so the next call reconnects. A background watcher per launched
 * process counts non-zero exits toward a relaunch lock. Display lists are cached briefly and
 * reused when live queries fail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CynoRo.AdminService.Features.DisplaySync;
using CynoRo.Nvidia;
using CynoRo.Nvidia.AgentProtocol;
using System.Text.Json;

namespace CynoRo.AdminService.Features.Nvidia;

/// <summary>
/// Communicates with the NVIDIA agent over a named pipe.
/// </summary>
public sealed class NvidiaAgentClient : INvidiaProvider, IAsyncDisposable
{
    /// <summary>
    /// How long EnsureConnectionAsync waits for a freshly created pipe server to be connected
    /// before giving up; a still-running agent is kept for the next attempt.
    /// </summary>
    private static readonly TimeSpan AgentPipeConnectTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Budget for a whole request in SendRequestAsync: connect, lock wait, write and read all
    /// observe this token, not the caller's.
    /// </summary>
    private static readonly TimeSpan AgentCommandTimeout = TimeSpan.FromMinutes(2);
    /// <summary>
    /// A stored snapshot is served without a round-trip for this long; for example, one stored at
    /// 10.0 s is reused until 12.0 s.
    /// </summary>
    private static readonly TimeSpan DisplaySnapshotFreshness = TimeSpan.FromSeconds(2);
    private readonly ILogger<NvidiaAgentClient> _logger;
    private readonly INvidiaAgentLauncher _launcher;
    private readonly INvidiaAgentTransportFactory _transportFactory;
    private readonly string _pipeName;
    private const int MaxConsecutiveLaunchFailures = 5;
    private readonly System.Text.Json.JsonSerializerOptions _serializerOptions;
    /// <summary>
    /// Guards _pipeServer, _transport and _agentProcess and keeps one request on the pipe at a
    /// time; it is not reentrant, so the Core methods assume the caller already holds it.
    /// </summary>
    private readonly SemaphoreSlim _sync = new(1, 1);
    private NamedPipeServerStream? _pipeServer;
    private NvidiaAgentJsonTransport? _transport;
    private System.Diagnostics.Process? _agentProcess;
    /// <summary>
    /// Zero means no manager PID has been set, and the launcher then receives null.
    /// </summary>
    private int _managerPid;
    private int _consecutiveLaunchFailures;
    /// <summary>
    /// Set to 1 once by DisposeAsync through Interlocked; other methods read it through Volatile.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// Written from the exit watcher thread and read under the semaphore, hence volatile; once set,
    /// it is never cleared in this class.
    /// </summary>
    private volatile bool _agentLaunchLocked;
    /// <summary>
    /// Read and written without the semaphore; only non-empty lists are ever stored here.
    /// </summary>
    private IReadOnlyCollection<DisplayEdid>? _lastDisplaySnapshot;
    /// <summary>
    /// MinValue makes the first check stale; SendRequestAsync also writes MinValue after
    /// display-changing commands so the next list call goes to the agent.
    /// </summary>
    private DateTime _lastDisplaySnapshotTime = DateTime.MinValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="NvidiaAgentClient"/> class.
    /// </summary>
    /// <param name="logger">Logger used to surface agent-related diagnostics.</param>
    /// <param name="launcher">Launcher responsible for bringing the agent executable online.</param>
    /// <param name="transportFactory">Factory used to create the transport for agent communication.</param>
    /// <param name="pipeName">Optional pipe name override.</param>
    public NvidiaAgentClient(ILogger<NvidiaAgentClient> logger, INvidiaAgentLauncher launcher, INvidiaAgentTransportFactory transportFactory, string? pipeName = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
        _transportFactory = transportFactory ?? throw new ArgumentNullException(nameof(transportFactory));
        // A null, empty or whitespace override falls back to the default pipe name.
        _pipeName = string.IsNullOrWhiteSpace(pipeName) ? NvidiaAgentConstants.DefaultPipeName : pipeName;
        _serializerOptions = NvidiaAgentSerialization.CreateSerializerOptions();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<DisplayEdid>> GetDisplayEdidsAsync(CancellationToken cancellationToken)
    {
        // Cache hit: skip agent round-trip if we have a recent snapshot.
        var cached = _lastDisplaySnapshot;
        // Both conditions are needed: an empty list is never treated as a hit, and an old snapshot
        // is skipped here but may still be returned as the fallback below.
        if (cached != null && cached.Count > 0
            && (DateTime.UtcNow - _lastDisplaySnapshotTime) < DisplaySnapshotFreshness)
        {
            return cached;
        }

        // Two tries: a null response, missing payload or undeserializable payload moves straight
        // to the next try, while an exception first resets the connection; cancellation is not
        // caught and reaches the caller.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                // A non-ok agent status throws InvalidOperationException from SendRequestAsync,
                // which lands in the catch below and is logged as a warning.
                var response = await SendRequestAsync(new NvidiaAgentRequest("list"), cancellationToken).ConfigureAwait(false);
                if (response == null)
                {
                    continue;
                }

                if (response.Payload is not JsonElement payloadElement)
                {
                    _logger.LogWarning("NVIDIA agent response did not contain a payload.");
                    continue;
                }

                var payload = JsonSerializer.Deserialize<NvidiaAgentListPayload>(payloadElement, _serializerOptions);
                if (payload == null)
                {
                    continue;
                }

                var displays = DisplayMapper.MapDisplays(payload);
                // An empty result is returned but not stored, so it cannot replace an earlier
                // non-empty snapshot.
                if (displays.Count > 0)
                {
                    _lastDisplaySnapshot = displays;
                    _lastDisplaySnapshotTime = DateTime.UtcNow;
                }

                return displays;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Broken-pipe style failures are expected when the agent restarts, so they are
                // logged at debug level only.
                if (IsConnectionFailure(ex))
                {
                    _logger.LogDebug(ex, "NVIDIA agent connection failed while retrieving display information.");
                }
                else
                {
                    _logger.LogWarning(ex, "Failed to retrieve NVIDIA display information from agent.");
                }

                // Drops the transport so the second try reconnects, and relaunches the agent if it
                // has exited.
                await ResetConnectionAsync().ConfigureAwait(false);
            }
        }

        // All live attempts failed; return the last known snapshot if available.
        var snapshot = _lastDisplaySnapshot;
        // The fallback ignores the freshness window, so it may be arbitrarily old.
        if (snapshot is { Count: > 0 })
        {
            _logger.LogDebug("Returning cached NVIDIA display snapshot with {DisplayCount} displays after agent query failed.", snapshot.Count);
            return snapshot;
        }

        return Array.Empty<DisplayEdid>();
    }

    /// <inheritdoc />
    public async Task ApplyEdidAsync(byte[] edid, string displayId, CancellationToken cancellationToken)
    {
        // Rejects both null and zero-length arrays.
        if (edid is not { Length: > 0 })
        {
            throw new ArgumentException("EDID payload must not be empty.", nameof(edid));
        }

        // The raw EDID bytes travel as Base64 text inside the request payload.
        var payload = new NvidiaAgentPayload(Convert.ToBase64String(edid));
        // Throws if the agent is unavailable or answers with a non-ok status.
        await SendCommandAsync(new NvidiaAgentRequest("apply", displayId, payload), cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task UnloadEdidAsync(string displayId, CancellationToken cancellationToken)
    {
        // The display ID is passed as given, without trimming or validation.
        await SendCommandAsync(new NvidiaAgentRequest("unload", displayId), cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<string> SetDisplayModeAsync(string displayId, DisplayModeInfo mode, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(displayId))
        {
            throw new ArgumentException("A display ID must be specified.", nameof(displayId));
        }

        ArgumentNullException.ThrowIfNull(mode);

        // The mode is serialized to a JSON string and that string goes into the Mode field, so the
        // agent receives JSON nested inside a string.
        var payload = JsonSerializer.Serialize(new NvidiaAgentSetDisplayModePayload(
            mode.HorizontalActivePixels,
            mode.VerticalActivePixels,
            mode.IsInterlaced,
            mode.RefreshRateHz), _serializerOptions);
        // The display ID is trimmed here, after the whitespace check above.
        var request = new NvidiaAgentRequest("set-display-mode", displayId.Trim(), new NvidiaAgentPayload(Mode: payload));
        var response = await SendRequestAsync(request, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("NVIDIA agent is not available.");

        // A non-empty message from the agent wins over the fixed success text.
        if (response.Payload is JsonElement payloadElement)
        {
            var result = JsonSerializer.Deserialize<NvidiaAgentSetDisplayModeResultPayload>(payloadElement, _serializerOptions);
            if (!string.IsNullOrWhiteSpace(result?.Message))
            {
                return result.Message;
            }
        }

        return "Display mode applied.";
    }

    /// <inheritdoc />
    public async Task<string> ApplySyncAsync(
        string mode,
        uint? serverDisplayId,
        IReadOnlyCollection<uint> clientDisplayIds,
        CancellationToken cancellationToken)
    {
        // A null mode becomes empty and is rejected by the check below.
        mode = mode?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(mode))
        {
            throw new ArgumentException("A sync mode must be specified.", nameof(mode));
        }

        // Every mode other than frame lock needs a non-zero server display; zero is rejected like
        // null.
        var requiresServer = !string.Equals(mode, NvapiSyncCodes.SyncModeFrameLock, StringComparison.OrdinalIgnoreCase);
        if (requiresServer)
        {
            if (serverDisplayId is null or 0)
            {
                throw new ArgumentOutOfRangeException(nameof(serverDisplayId));
            }
        }

        // A null server only reaches this point in frame-lock mode, so such a request with no
        // client displays is rejected here unless the mode also matches the genlock code.
        if (serverDisplayId is null
            && !string.Equals(mode, NvapiSyncCodes.SyncModeGenlock, StringComparison.OrdinalIgnoreCase)
            && clientDisplayIds.Count == 0)
        {
            throw new ArgumentException("At least one client display must be specified.", nameof(clientDisplayIds));
        }

        // Display IDs are sent as 8-digit uppercase hex using the invariant culture; for example,
        // 0x1A2B becomes "00001A2B". The server ID goes in the display slot and the client IDs go
        // in the fourth argument.
        var request = new NvidiaAgentRequest(
            "sync-apply",
            serverDisplayId?.ToString("X8", System.Globalization.CultureInfo.InvariantCulture),
            new NvidiaAgentPayload(Mode: mode),
            clientDisplayIds.Select(displayId => displayId.ToString("X8", System.Globalization.CultureInfo.InvariantCulture)).ToArray()
        );

        var response = await SendRequestAsync(request, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("NVIDIA agent is not available.");

        if (response.Payload is JsonElement payloadElement)
        {
            var result = JsonSerializer.Deserialize<NvidiaAgentSyncOperationPayload>(payloadElement, _serializerOptions);
            if (!string.IsNullOrWhiteSpace(result?.Message))
            {
                return result.Message;
            }
        }

        // FormatSyncModeLabel turns any mode other than genlock into "Frame lock".
        return FormatSyncModeLabel(mode) + " configuration applied.";
    }

    /// <inheritdoc />
    public async Task<string> DisableSyncAsync(CancellationToken cancellationToken)
    {
        // Disabling takes no display or payload; the agent receives only the command name.
        var request = new NvidiaAgentRequest(
            "sync-disable",
            null,
            null,
            null
        );

        var response = await SendRequestAsync(request, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("NVIDIA agent is not available.");

        if (response.Payload is JsonElement payloadElement)
        {
            var result = JsonSerializer.Deserialize<NvidiaAgentSyncOperationPayload>(payloadElement, _serializerOptions);
            if (!string.IsNullOrWhiteSpace(result?.Message))
            {
                return result.Message;
            }
        }

        return "Sync disabled.";
    }

    /// <summary>
    /// Returns null rather than throwing when the agent is unavailable or the payload is unusable;
    /// a non-ok status still throws from SendRequestAsync.
    /// </summary>
    internal async Task<NvapiSyncQueryResult?> GetSyncStatusAsync(CancellationToken cancellationToken)
    {
        var response = await SendRequestAsync(new NvidiaAgentRequest("sync-status"), cancellationToken).ConfigureAwait(false);
        if (response == null)
        {
            return null;
        }

        if (response.Payload is not JsonElement payloadElement)
        {
            _logger.LogWarning("NVIDIA agent sync-status response did not contain a payload.");
            return null;
        }

        var payload = JsonSerializer.Deserialize<NvidiaAgentSyncStatusPayload>(payloadElement, _serializerOptions);
        if (payload == null)
        {
            _logger.LogWarning("NVIDIA agent sync-status payload could not be deserialized.");
            return null;
        }

        // Copies the agent's transfer objects into NvapiSync records; a missing incoming signal
        // code becomes SignalNone, and a missing incoming-sync block stays null.
        return new NvapiSyncQueryResult(
            payload.NvapiAvailable,
            payload.Error,
            payload.Devices
                .Select(device => new NvapiSyncDeviceInfo(
                    device.DeviceId,
                    device.DeviceIndex,
                    device.BoardId,
                    device.SyncModeCode,
                    device.SyncSourceCode,
                    device.LockStateCode,
                    device.IncomingSync is null
                        ? null
                        : new NvapiSyncIncomingSignalInfo(
                            device.IncomingSync.SignalCode ?? NvapiSyncCodes.SignalNone,
                            device.IncomingSync.IsPresent,
                            device.IncomingSync.FrequencyHz),
                    device.Ports
                        .Select(port => new NvapiSyncPortInfo(port.PortIndex, port.DirectionCode, port.HasError))
                        .ToArray(),
                    device.FirmwareVersion,
                    device.Error))
                .ToArray(),
            payload.Displays
                .GroupBy(display => display.DisplayId)
                .ToDictionary(
                    group => group.Key,
                    group =>
                    {
                        // Grouping before ToDictionary avoids a duplicate-key exception; for a
                        // display ID listed twice, the later entry is kept.
                        var display = group.Last();
                        return new NvapiSyncDisplayInfo(display.DisplayId, display.SyncRoleCode, display.SyncStateCode, display.DeviceId);
                    }));
    }

    /// <summary>
    /// Updates the manager process ID that the agent should monitor.
    /// </summary>
    /// <param name="managerPid">Windows process ID of the elevated manager.</param>
    public void UpdateManagerPid(int managerPid)
    {
        // Zero and negative values are rejected, so zero stays the unset marker.
        if (managerPid <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(managerPid), "Manager PID must be greater than zero.");
        }

        // The new PID is only read when EnsureAgentProcess next launches an agent; an agent
        // already running is not told about it.
        Volatile.Write(ref _managerPid, managerPid);
    }

    /// <summary>
    /// Must be called without holding _sync; it takes and releases the semaphore itself and returns
    /// null rather than throwing when no connection can be made.
    /// </summary>
    private async Task<NvidiaAgentJsonTransport?> EnsureConnectionAsync(CancellationToken cancellationToken)
    {
        // The token here is the command-timeout token from SendRequestAsync, so a stuck lock wait
        // also ends after the command budget.
        await _sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (Volatile.Read(ref _disposed) != 0)
            {
                return null;
            }

            if (_transport != null)
            {
                // An existing transport is reused unless its tracked process has exited; in that
                // case the state is torn down and a relaunch is tried within the same call.
                if (_agentProcess is { } trackedProcess && HasAgentProcessExited(trackedProcess))
                {
                    await ResetConnectionCoreAsync().ConfigureAwait(false);
                }
                else
                {
                    return _transport;
                }
            }

            // Returns null without creating a pipe when the launch fails or relaunching is locked.
            if (!EnsureAgentProcess())
            {
                return null;
            }

            // A new pipe server is created for each connection attempt and stored so resets can
            // dispose it.
            _pipeServer = _transportFactory.CreateServer(_pipeName);
            var connectTask = _pipeServer.WaitForConnectionAsync(cancellationToken);
            // The delay observes the same token, so IsCanceled below tells cancellation apart from
            // a plain timeout.
            var timeoutTask = Task.Delay(AgentPipeConnectTimeout, cancellationToken);
            var completed = await Task.WhenAny(connectTask, timeoutTask).ConfigureAwait(false);
            if (completed != connectTask)
            {
                if (timeoutTask.IsCanceled)
                {
                    _logger.LogDebug("NVIDIA agent connection attempt cancelled.");
                    _pipeServer.Dispose();
                    _pipeServer = null;
                    return null;
                }

                _logger.LogWarning("Timed out waiting for NVIDIA agent to connect to pipe. {AgentState}", DescribeAgentProcessState());
                _pipeServer.Dispose();
                _pipeServer = null;
                // An agent that died before connecting is released (its exit watcher disposes it) so
                // the next call relaunches it; one still running is kept and may connect later.
                if (_agentProcess is { } timedOutProcess && HasAgentProcessExited(timedOutProcess))
                {
                    _agentProcess = null;
                }

                return null;
            }

            try
            {
                // Surfaces any fault or cancellation from the connect task, which is then handled
                // as a failed connection.
                await connectTask.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _pipeServer.Dispose();
                _pipeServer = null;
                _logger.LogWarning(ex, "NVIDIA agent failed to establish pipe connection.");
                return null;
            }

            _logger.LogInformation("NVIDIA agent connected to pipe.");
            // The transport wraps the pipe server; both are kept so a reset disposes them
            // together.
            _transport = _transportFactory.CreateTransport(_pipeServer, _serializerOptions);
            return _transport;
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// Runs under _sync from EnsureConnectionAsync; returns true when a tracked process is still
    /// running, without launching another.
    /// </summary>
    private bool EnsureAgentProcess()
    {
        if (_agentProcess is { } runningProcess && !HasAgentProcessExited(runningProcess))
        {
            return true;
        }

        // While locked, every call logs an error and fails without trying a launch.
        if (_agentLaunchLocked)
        {
            _logger.LogError("NVIDIA agent relaunch blocked after {FailureCount} consecutive failures. Restart CynoRo Admin Service once the issue is resolved.", MaxConsecutiveLaunchFailures);
            return false;
        }

        // An exited process is only released here; its exit watcher disposes it.
        _agentProcess = null;

        var pid = Volatile.Read(ref _managerPid);
        int? managerPid = pid > 0 ? pid : null;
        // A false return or a null result both count toward the relaunch lock.
        if (!_launcher.TryLaunch(_pipeName, managerPid, out var result) || result == null)
        {
            RecordAgentLaunchFailure("NVIDIA agent launch attempt failed.");
            return false;
        }

        var process = result.Process;
        _agentProcess = process;

        // The watcher blocks a thread-pool thread in WaitForExit for the agent's whole lifetime.
        _ = Task.Run(() =>
        {
            try
            {
                // If the process cannot be waited on, the watcher returns without counting a
                // failure, resetting the connection or disposing the process.
                process.WaitForExit();
            }
            catch
            {
                // ignored - the process could not be waited on.
                return;
            }

            // A non-zero exit counts toward the lock, while a zero exit clears the count but does
            // not lift an existing lock.
            if (process.ExitCode != 0)
            {
                RecordAgentLaunchFailure($"NVIDIA agent process exited unexpectedly with code {process.ExitCode}.");
            }
            else
            {
                ResetAgentLaunchFailures();
            }

            _logger.LogInformation("NVIDIA agent process exited (PID {Pid}).", process.Id);
            // Not awaited: the reset waits for _sync, so it runs after any request already holding
            // the lock.
            _ = ResetConnectionAsync();
            process.Dispose();
        });

        if (result.LaunchedViaUserSession)
        {
            _logger.LogInformation("NVIDIA agent started in user session with PID {Pid}.", process.Id);
        }
        else
        {
            _logger.LogInformation("NVIDIA agent started directly in current user context with PID {Pid}.", process.Id);
        }

        // Only a clean exit clears the count, so five failed launches or crashes without a clean
        // exit between them lock the relaunch.
        return true;
    }

    /// <summary>
    /// Locked wrapper over ResetConnectionCoreAsync for callers that do not hold _sync; the
    /// disposed flag is checked before and after waiting so no state is touched once DisposeAsync
    /// has begun.
    /// </summary>
    private async Task ResetConnectionAsync()
    {
        if (Volatile.Read(ref _disposed) != 0)
        {
            return;
        }

        await _sync.WaitAsync().ConfigureAwait(false);
        try
        {
            if (Volatile.Read(ref _disposed) != 0)
            {
                return;
            }

            await ResetConnectionCoreAsync().ConfigureAwait(false);
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// Caller must hold _sync. The transport is disposed before the pipe server it wraps.
    /// </summary>
    private async Task ResetConnectionCoreAsync()
    {
        if (_transport != null)
        {
            await _transport.DisposeAsync().ConfigureAwait(false);
            _transport = null;
        }

        // The process is left tracked when it is still running, so the next connection reuses it
        // instead of launching a second agent.
        _pipeServer?.Dispose();
        _pipeServer = null;

        // The exit watcher disposes the process; a disposed one reads as exited.
        if (_agentProcess is { } exitedProcess && HasAgentProcessExited(exitedProcess))
        {
            _agentProcess = null;
        }
    }

    /// <summary>
    /// Used only in the connect-timeout warning; query failures become text so logging cannot
    /// throw.
    /// </summary>
    private string DescribeAgentProcessState()
    {
        if (_agentProcess == null)
        {
            return "No agent process is tracked.";
        }

        try
        {
            if (_agentProcess.HasExited)
            {
                return $"Agent process exited with code {_agentProcess.ExitCode}.";
            }

            return $"Agent process is still running with PID {_agentProcess.Id}.";
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return $"Agent process state could not be queried: {ex.Message}";
        }
    }

    /// <summary>
    /// Process.HasExited throws when no process is associated, for example after Dispose; such a
    /// process is reported as exited so callers release it.
    /// </summary>
    private static bool HasAgentProcessExited(System.Diagnostics.Process process)
    {
        try
        {
            return process.HasExited;
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return true;
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // The exchange makes a second or concurrent call return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // Waits for any in-flight request to finish before tearing down. Only the pipe and
        // transport are released; the agent process is not stopped here.
        await _sync.WaitAsync().ConfigureAwait(false);
        try
        {
            await ResetConnectionCoreAsync().ConfigureAwait(false);
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// Returns null when no connection could be made, the transport changed before sending, the
    /// command timed out or the agent closed the pipe; it throws on connection failures and on a
    /// non-ok status.
    /// </summary>
    private async Task<NvidiaAgentResponse?> SendRequestAsync(NvidiaAgentRequest request, CancellationToken cancellationToken)
    {
        // The caller's token is not passed to the agent calls, so a request once written is always
        // read back and the pipe stays in step.
        using var commandTimeoutSource = new CancellationTokenSource(AgentCommandTimeout);
        var agentCancellationToken = commandTimeoutSource.Token;
        // EnsureConnectionAsync releases _sync before returning, so the lock is taken again below
        // and the transport may have been reset in between.
        var connection = await EnsureConnectionAsync(agentCancellationToken).ConfigureAwait(false);
        if (connection == null)
        {
            return null;
        }

        // This wait is outside the try, so a timeout here reaches the caller as
        // OperationCanceledException without any reset.
        await _sync.WaitAsync(agentCancellationToken).ConfigureAwait(false);
        NvidiaAgentResponse? response;
        try
        {
            if (Volatile.Read(ref _disposed) != 0)
            {
                return null;
            }

            // A reset in the gap above replaced or cleared the transport, so this request is
            // dropped instead of being written to a disposed stream.
            if (!ReferenceEquals(connection, _transport))
            {
                _logger.LogDebug("NVIDIA agent connection was reset before command {Command} could be sent.", request.Command);
                return null;
            }

            // Caller cancellation is only logged; the request still goes out and its response is
            // read.
            if (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("Caller cancelled NVIDIA agent command {Command}; completing the in-flight agent command to keep the pipe usable.", request.Command);
            }

            await connection.WriteAsync(request, agentCancellationToken).ConfigureAwait(false);
            response = await connection.ReadAsync<NvidiaAgentResponse>(agentCancellationToken).ConfigureAwait(false);
            // These commands can change display EDIDs or modes, so the snapshot timestamp is
            // expired and the next list call queries the agent.
            if (request.Command is "apply" or "unload" or "set-display-mode")
            {
                _lastDisplaySnapshotTime = DateTime.MinValue;
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("NVIDIA agent command {Command} timed out after {TimeoutSeconds} seconds; resetting pipe state.", request.Command, AgentCommandTimeout.TotalSeconds);
            await ResetConnectionCoreAsync().ConfigureAwait(false);
            return null;
        }
        catch (Exception ex) when (IsConnectionFailure(ex))
        {
            _logger.LogDebug(ex, "NVIDIA agent connection failed while handling command {Command}.", request.Command);
            await ResetConnectionCoreAsync().ConfigureAwait(false);
            throw;
        }
        finally
        {
            _sync.Release();
        }

        // A null read means the agent closed the pipe; the reset uses the locked wrapper because
        // _sync has already been released.
        if (response == null)
        {
            _logger.LogDebug("NVIDIA agent closed the connection while handling command {Command}.", request.Command);
            await ResetConnectionAsync().ConfigureAwait(false);
        }

        // Any non-null response whose status is not "ok" throws, including a null status; for
        // example, status "error" with a blank message throws "NVIDIA agent returned an unknown
        // error."
        if (response is { Status: var status } && !string.Equals(status, "ok", StringComparison.OrdinalIgnoreCase))
        {
            var message = string.IsNullOrWhiteSpace(response.Message)
                ? "NVIDIA agent returned an unknown error."
                : response.Message;
            throw new InvalidOperationException(message);
        }

        return response;
    }

    /// <summary>
    /// Turns an unavailable agent into an exception for commands whose only result is success.
    /// </summary>
    private async Task SendCommandAsync(NvidiaAgentRequest request, CancellationToken cancellationToken)
    {
        var response = await SendRequestAsync(request, cancellationToken).ConfigureAwait(false);
        if (response == null)
        {
            throw new InvalidOperationException("NVIDIA agent is not available.");
        }
    }

    /// <summary>
    /// These exception types are treated as a broken pipe: logged at debug level and followed by a
    /// connection reset.
    /// </summary>
    private static bool IsConnectionFailure(Exception ex)
    {
        return ex is IOException or ObjectDisposedException or InvalidDataException;
    }

    /// <summary>
    /// Called both from the launch path under _sync and from exit watcher threads, so the count
    /// uses Interlocked.
    /// </summary>
    private void RecordAgentLaunchFailure(string reason)
    {
        if (_agentLaunchLocked)
        {
            return;
        }

        var attempt = Interlocked.Increment(ref _consecutiveLaunchFailures);
        _logger.LogWarning("{Reason} (attempt {Attempt}/{MaxAttempts}).", reason, attempt, MaxConsecutiveLaunchFailures);

        // The comparison uses >=, so a count that reaches or passes the limit locks relaunching;
        // after that, further failures are no longer counted.
        if (attempt >= MaxConsecutiveLaunchFailures)
        {
            _agentLaunchLocked = true;
            _logger.LogError("NVIDIA agent disabled after {FailureCount} consecutive failures. Restart CynoRo Admin Service to retry once the root cause has been fixed.", attempt);
        }
    }

    /// <summary>
    /// Clears only the counter; an existing lock stays in place until the service restarts.
    /// </summary>
    private void ResetAgentLaunchFailures()
    {
        Interlocked.Exchange(ref _consecutiveLaunchFailures, 0);
    }

    private static string FormatSyncModeLabel(string mode) =>
        string.Equals(mode, NvapiSyncCodes.SyncModeGenlock, StringComparison.OrdinalIgnoreCase) ? "Genlock" : "Frame lock";

    /// <summary>
    /// Converts each agent display with NvidiaAgentConversions and silently drops entries that
    /// fail; for example, three listed displays with one failed conversion yield two.
    /// </summary>
    private static class DisplayMapper
    {
        public static IReadOnlyCollection<DisplayEdid> MapDisplays(NvidiaAgentListPayload payload)
        {
            if (payload.Displays.Count == 0)
            {
                return Array.Empty<DisplayEdid>();
            }

            var result = new List<DisplayEdid>(payload.Displays.Count);
            foreach (var display in payload.Displays)
            {
                if (NvidiaAgentConversions.TryFromAgentDisplay(display, out var converted))
                {
                    result.Add(converted);
                }
            }

            return result;
        }
    }
}
