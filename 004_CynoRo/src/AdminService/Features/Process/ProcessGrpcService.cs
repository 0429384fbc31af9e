/*
 * Starts, waits for, kills and lists local processes over gRPC. Both launch calls take an argv
 * list. Its first entry is the executable, and each later entry is quoted with EscapeArgument and
 * joined into one command-line string. SpawnProcess hands the launch to the injected launcher and
 * returns the process id. RunProcessWait starts the process itself and maps its exit code and
 * failures to gRPC statuses. The kill calls report problems through the Success flag, while bad
 * input to the launch and query calls throws RpcException.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Grpc.Core;
using CynoRo.AdminService.Grpc;
using Microsoft.Extensions.Logging;

namespace CynoRo.AdminService.Features.Process;

public sealed class ProcessGrpcService(
    IProcessLauncher processLauncher,
    ILogger<ProcessGrpcService> logger) : Grpc.ProcessService.ProcessServiceBase
{
  private readonly IProcessLauncher _processLauncher = processLauncher ?? throw new ArgumentNullException(nameof(processLauncher));
  private readonly ILogger<ProcessGrpcService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

  public override async Task<SpawnProcessResponse> SpawnProcess(
      SpawnProcessRequest request,
      ServerCallContext context)
  {
    // An empty argv is rejected before anything runs, and a blank executable path is rejected just
    // after it.
    if (request.Argv.Count == 0)
      throw new RpcException(new Status(StatusCode.InvalidArgument, "argv must not be empty."));

    var executablePath = request.Argv[0];
    if (string.IsNullOrWhiteSpace(executablePath))
      throw new RpcException(new Status(StatusCode.InvalidArgument, "argv[0] (executable path) must not be empty."));

    // Each trailing argument is quoted on its own and joined with single spaces, so ["app.exe", "a
    // b", "c"] gives "a b" c. A lone executable passes null rather than an empty string.
    var arguments = request.Argv.Count > 1
        ? string.Join(' ', request.Argv.Skip(1).Select(EscapeArgument))
        : null;

    try
    {
      // The call's cancellation token is forwarded to the launcher, and the returned id is cast to
      // uint for the response.
      var pid = await _processLauncher.LaunchAsync(
          executablePath,
          arguments,
          request.Elevated,
          context.CancellationToken).ConfigureAwait(false);

      return new SpawnProcessResponse { ProcessId = (uint)pid };
    }
    catch (Exception ex) when (ex is not RpcException)
    {
      // RpcExceptions pass through unchanged because of the filter. Any other failure is logged
      // and reported as Internal with the exception message.
      _logger.LogError(ex, "Failed to spawn process {Exe}.", executablePath);
      throw new RpcException(new Status(StatusCode.Internal, $"Failed to spawn process: {ex.Message}"));
    }
  }

  public override async Task<RunProcessWaitResponse> RunProcessWait(
      RunProcessWaitRequest request,
      ServerCallContext context)
  {
    if (request.Argv.Count == 0)
      throw new RpcException(new Status(StatusCode.InvalidArgument, "argv must not be empty."));

    var executablePath = request.Argv[0];
    if (string.IsNullOrWhiteSpace(executablePath))
      throw new RpcException(new Status(StatusCode.InvalidArgument, "argv[0] (executable path) must not be empty."));

    var arguments = request.Argv.Count > 1
        ? string.Join(' ', request.Argv.Skip(1).Select(EscapeArgument))
        : null;

    try
    {
      // The process is started directly rather than through the launcher, with no shell and no
      // window. Its working directory is the executable's own folder, falling back to the current
      // directory when GetDirectoryName returns null.
      var startInfo = new ProcessStartInfo
      {
        FileName = executablePath,
        Arguments = arguments ?? string.Empty,
        WorkingDirectory = Path.GetDirectoryName(executablePath) ?? Environment.CurrentDirectory,
        UseShellExecute = false,
        CreateNoWindow = true,
      };

      using var process = new System.Diagnostics.Process { StartInfo = startInfo, EnableRaisingEvents = true };
      // A false return from Start becomes an Internal RpcException, which the outer filtered catch
      // lets through unchanged.
      if (!process.Start())
        throw new RpcException(new Status(StatusCode.Internal, "Process could not be started."));

      try
      {
        await process.WaitForExitAsync(context.CancellationToken).ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        // If the client cancels while waiting, the whole process tree is killed so no child keeps
        // running, and then the cancellation is rethrown.
        process.Kill(entireProcessTree: true);
        throw;
      }

      // A non-zero exit code is reported as FailedPrecondition instead of a response, so any
      // returned ExitCode is 0.
      if (process.ExitCode != 0)
        throw new RpcException(new Status(StatusCode.FailedPrecondition, $"Process exited with code {process.ExitCode}."));

      return new RunProcessWaitResponse { ExitCode = process.ExitCode };
    }
    catch (OperationCanceledException)
    {
      // Rethrown as is, so a cancellation is not wrapped into an Internal status by the catches
      // below.
      throw;
    }
    catch (Win32Exception ex)
    {
      _logger.LogError(ex, "Failed to run process {Exe}.", executablePath);
      // When the start fails with a Win32Exception, the error carries trailing metadata with the
      // native error code.
      throw CreateProcessStartFailedRpcException($"Failed to run process: {ex.Message}", ex);
    }
    catch (Exception ex) when (ex is not RpcException)
    {
      _logger.LogError(ex, "Failed to run process {Exe}.", executablePath);
      throw new RpcException(new Status(StatusCode.Internal, $"Failed to run process: {ex.Message}"));
    }
  }

  public override Task<KillProcessResponse> KillProcessByName(KillByNameRequest request, ServerCallContext context)
  {
    if (string.IsNullOrWhiteSpace(request.ImageName))
      throw new RpcException(new Status(StatusCode.InvalidArgument, "image_name must not be empty."));

    // GetProcessesByName matches names without an extension, so "notepad.exe" becomes "notepad".
    var processName = Path.GetFileNameWithoutExtension(request.ImageName);
    try
    {
      var processes = System.Diagnostics.Process.GetProcessesByName(processName);
      // Finding no matching process counts as success, so killing something already gone still
      // reports true.
      if (processes.Length == 0)
        return Task.FromResult(new KillProcessResponse { Success = true });

      var success = true;
      // Each Process handle is disposed after its kill attempt. One failed kill sets the result to
      // false, but the loop keeps trying the rest.
      foreach (var p in processes)
      {
        using (p)
        {
          try
          {
            p.Kill(entireProcessTree: true);
          }
          catch (Exception ex)
          {
            _logger.LogWarning(ex, "Failed to kill process {Name} (PID {Pid}).", processName, p.Id);
            success = false;
          }
        }
      }

      return Task.FromResult(new KillProcessResponse { Success = success });
    }
    catch (Exception ex)
    {
      // A failure while listing processes is reported as Success = false rather than as an
      // RpcException.
      _logger.LogError(ex, "Failed to kill processes by name {Name}.", processName);
      return Task.FromResult(new KillProcessResponse { Success = false });
    }
  }

  public override Task<KillProcessResponse> KillProcessByPid(KillByPidRequest request, ServerCallContext context)
  {
    try
    {
      using var process = System.Diagnostics.Process.GetProcessById((int)request.Pid);
      process.Kill(entireProcessTree: true);
      return Task.FromResult(new KillProcessResponse { Success = true });
    }
    catch (ArgumentException)
    {
      // Process already exited
      return Task.FromResult(new KillProcessResponse { Success = true });
    }
    catch (Exception ex)
    {
      // Any failure other than a missing process is logged and returned as Success = false.
      _logger.LogError(ex, "Failed to kill process with PID {Pid}.", request.Pid);
      return Task.FromResult(new KillProcessResponse { Success = false });
    }
  }

  public override Task<GetProcessesByNameResponse> GetProcessesByName(GetProcessesByNameRequest request, ServerCallContext context)
  {
    // Only a fully empty list is rejected. Blank entries are skipped, and a failure on one name or
    // one process is logged without stopping, so the response may be partial.
    if (request.ImageNames.Count == 0)
      throw new RpcException(new Status(StatusCode.InvalidArgument, "image_names must not be empty."));

    var response = new GetProcessesByNameResponse();
    foreach (var imageName in request.ImageNames)
    {
      if (string.IsNullOrWhiteSpace(imageName))
        continue;

      var processName = Path.GetFileNameWithoutExtension(imageName);
      try
      {
        var processes = System.Diagnostics.Process.GetProcessesByName(processName);
        foreach (var p in processes)
        {
          using (p)
          {
            try
            {
              // Name is rebuilt as ProcessName plus ".exe". If reading Id or MainModule throws,
              // that process is left out of the response.
              response.Processes.Add(new ProcessInfo
              {
                Pid = (uint)p.Id,
                Name = $"{p.ProcessName}.exe",
                ExecutablePath = p.MainModule?.FileName ?? string.Empty,
              });
            }
            catch (Exception ex)
            {
              _logger.LogWarning(ex, "Failed to read process info for {Name} (PID {Pid}).", processName, p.Id);
            }
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Failed to query processes by name {Name}.", processName);
      }
    }

    return Task.FromResult(response);
  }

  /// <summary>
  /// Adds the trailers error-kind = process-start-failed and win32-error-code, the latter as a
  /// decimal string, so clients can tell start failures apart from other Internal errors.
  /// </summary>
  private static RpcException CreateProcessStartFailedRpcException(
      string message,
      Win32Exception exception)
  {
    var metadata = new Metadata
    {
      { "error-kind", "process-start-failed" },
      { "win32-error-code", exception.NativeErrorCode.ToString() },
    };

    return new RpcException(new Status(StatusCode.Internal, message), metadata);
  }

  /// <summary>
  /// Quotes one argument by the Windows command-line rules, where backslashes are literal unless
  /// they come before a quote. Arguments with no space, tab or quote pass unchanged, and an empty
  /// argument becomes "".
  /// </summary>
  private static string EscapeArgument(string arg)
  {
    if (arg.Length > 0 && !arg.Contains(' ') && !arg.Contains('\t') && !arg.Contains('"'))
      return arg;

    var sb = new StringBuilder("\"");
    var backslashes = 0;
    // Backslashes are counted rather than written, because how many to emit depends on the
    // character that follows them.
    foreach (var c in arg)
    {
      if (c == '\\')
      {
        backslashes++;
        continue;
      }

      // Before a quote, the run of backslashes is doubled and one more is added to escape the
      // quote itself, so the input say "hi" becomes "say \"hi\"".
      sb.Append('\\', c == '"' ? (backslashes * 2) + 1 : backslashes);
      backslashes = 0;
      sb.Append(c);
    }
    // Trailing backslashes are doubled so they do not escape the closing quote, so the input a b\
    // becomes "a b\\".
    sb.Append('\\', backslashes * 2);
    sb.Append('"');
    return sb.ToString();
  }
}
