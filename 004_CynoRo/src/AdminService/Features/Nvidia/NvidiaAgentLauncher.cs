/*
 * Starts a helper agent process and hands back its Process, reporting which route was used.
 * Development hosts run the agent project under dotnet watch. Other hosts resolve an executable
 * from an environment override or a fixed list of candidate paths. That executable is then started
 * in the active console session, using a duplicate of the current process token whose session id
 * has been rewritten. Both routes pass the same arguments, a pipe name and a manager pid, and
 * launch failures are logged and returned as false.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CynoRo.Nvidia.AgentProtocol;
using Vanara.PInvoke;

namespace CynoRo.AdminService.Features.Nvidia;

/// <summary>
/// Launches the NVIDIA agent process into the active console session using a duplicate of the service process token.
/// </summary>
public sealed class NvidiaAgentLauncher : INvidiaAgentLauncher
{
    private readonly ILogger<NvidiaAgentLauncher> _logger;
    private readonly IHostEnvironment _hostEnvironment;

    /// <summary>
    /// Initializes a launcher that resolves and starts the NVIDIA agent executable.
    /// </summary>
    /// <param name="logger">Logger used to trace launch decisions and failures.</param>
    /// <param name="hostEnvironment">Host environment used to decide development launch strategy.</param>
    public NvidiaAgentLauncher(ILogger<NvidiaAgentLauncher> logger, IHostEnvironment hostEnvironment)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _hostEnvironment = hostEnvironment ?? throw new ArgumentNullException(nameof(hostEnvironment));
    }

    /// <summary>
    /// Launches the NVIDIA agent process with the provided pipe name.
    /// </summary>
    /// <param name="pipeName">
    /// Pipe name used by the NVIDIA agent when creating its named pipe server.
    /// This value is passed to the agent via its command-line arguments.
    /// </param>
    /// <param name="managerPid">Optional manager process id passed in <c>--manager-pid</c>.</param>
    /// <param name="result">Returns the launched process when launch succeeds.</param>
    /// <returns><see langword="true"/> when the NVIDIA agent process was started; otherwise <see langword="false"/>.</returns>
    public bool TryLaunch(string pipeName, int? managerPid, out NvidiaAgentLaunchResult? result)
    {
        // The development check runs before any executable lookup, so development launches never
        // need a built agent executable and always report LaunchedViaUserSession as false.
        if (_hostEnvironment.IsDevelopment())
        {
            return TryLaunchWithDotnetWatch(pipeName, managerPid, out result);
        }

        // Throws FileNotFoundException when no candidate exists; it is not caught here, so this
        // path can throw instead of returning false.
        var executablePath = ResolveAgentExecutable();
        result = null;

        if (!UserSessionProcessLauncher.TryLaunch(
                executablePath,
                CreateAgentArguments(pipeName, managerPid),
                out var process,
                out var failureReason))
        {
            if (!string.IsNullOrWhiteSpace(failureReason))
            {
                _logger.LogWarning("NVIDIA agent launch failed: {Reason}", failureReason);
            }
            else
            {
                _logger.LogWarning("NVIDIA agent launch failed: no interactive session available.");
            }

            process?.Dispose();
            return false;
        }

        // Makes a true return guarantee a non-null result carrying a live Process.
        if (process is null)
        {
            _logger.LogWarning("NVIDIA agent launch reported success but no process was returned.");
            return false;
        }

        result = new NvidiaAgentLaunchResult(process, LaunchedViaUserSession: true);
        return true;
    }

    private bool TryLaunchWithDotnetWatch(
        string pipeName,
        int? managerPid,
        out NvidiaAgentLaunchResult? result)
    {
        // AppContext.BaseDirectory ends with a separator, so from
        // src/AdminService/bin/Debug/net8.0/ the four ".." steps reach src/ and the path becomes
        // src/CynoRo.NvidiaAgent/CynoRo.NvidiaAgent.csproj; this only resolves when running from a
        // source-tree build layout.
        var projectPath = Path.GetFullPath(
            Path.Combine(
                AppContext.BaseDirectory,
                "../../../../CynoRo.NvidiaAgent/CynoRo.NvidiaAgent.csproj"));
        result = null;

        if (string.IsNullOrWhiteSpace(projectPath) || !File.Exists(projectPath))
        {
            _logger.LogWarning("NVIDIA agent project file not found at: {Path}", projectPath);
            return false;
        }

        try
        {
            // Agent arguments follow "--" so dotnet watch forwards them to the agent instead of
            // parsing them itself; the child runs in this process's own session with a visible
            // console.
            var startInfo = new ProcessStartInfo
            {
                FileName = "dotnet",
                Arguments = $"watch run --project \"{projectPath}\" -- {CreateAgentArguments(pipeName, managerPid)}",
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(projectPath) ?? Environment.CurrentDirectory,
                CreateNoWindow = false
            };

            // Start failures such as dotnet not being on PATH surface as exceptions, which the
            // catch below turns into a logged false with only the message kept.
            var process = System.Diagnostics.Process.Start(startInfo);
            if (process is null)
            {
                _logger.LogWarning("Failed to start NVIDIA agent with dotnet watch.");
                return false;
            }

            result = new NvidiaAgentLaunchResult(process, LaunchedViaUserSession: false);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Failed to start NVIDIA agent with dotnet watch: {Reason}", ex.Message);
            return false;
        }
    }

    private static string ResolveAgentExecutable()
    {
        // The second variable is read only when the first is unset; if the first is set but names
        // a missing file, the second is not tried and the candidate list is used instead.
        var overridePath =
            Environment.GetEnvironmentVariable("BRASARIX_NVIDIA_AGENT_PATH") ??
            Environment.GetEnvironmentVariable("BRASARIX_EDID_AGENT_PATH");
        if (!string.IsNullOrWhiteSpace(overridePath) && File.Exists(overridePath))
        {
            return Path.GetFullPath(overridePath);
        }

        var baseDir = AppContext.BaseDirectory;
        // Candidates are checked in order, beside the service, in a NvidiaAgent subfolder, in a
        // sibling NvidiaAgent folder, then the source-tree Debug and Release outputs, so a Debug
        // build wins over a Release build.
        var candidates = new[]
        {
            Path.Combine(baseDir, "CynoRo.NvidiaAgent.exe"),
            Path.Combine(baseDir, "NvidiaAgent", "CynoRo.NvidiaAgent.exe"),
            Path.Combine(baseDir, "..", "NvidiaAgent", "CynoRo.NvidiaAgent.exe"),
            Path.GetFullPath(Path.Combine(baseDir, "../../../../CynoRo.NvidiaAgent/bin/Debug/net8.0/CynoRo.NvidiaAgent.exe")),
            Path.GetFullPath(Path.Combine(baseDir, "../../../../CynoRo.NvidiaAgent/bin/Release/net8.0/CynoRo.NvidiaAgent.exe"))
        };

        foreach (var candidate in candidates)
        {
            if (!string.IsNullOrWhiteSpace(candidate) && File.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new FileNotFoundException("Unable to locate CynoRo.NvidiaAgent executable.");
    }

    private static string CreateAgentArguments(string pipeName, int? managerPid)
    {
        // Null, zero or negative values fall back to this process's id, e.g. managerPid 0 gives
        // Environment.ProcessId.
        var resolvedManagerPid = managerPid is > 0 ? managerPid.Value : Environment.ProcessId;
        // Only the pipe name needs quoting; the pid is formatted with invariant culture so it is
        // always plain digits.
        string[] args = [NvidiaAgentConstants.PipeArgument, QuoteArgument(pipeName), NvidiaAgentConstants.ManagerPidArgument, resolvedManagerPid.ToString(CultureInfo.InvariantCulture)];
        return string.Join(' ', args);
    }

    private static string QuoteArgument(string value)
    {
        // An empty value becomes a pair of quotes so the argument slot after the pipe switch is
        // not lost.
        if (string.IsNullOrEmpty(value))
        {
            return "\"\"";
        }

        // A value without whitespace passes unchanged, e.g. agent-pipe stays agent-pipe, while "my
        // pipe" becomes a quoted token with any embedded quotes backslash-escaped.
        if (!value.Any(char.IsWhiteSpace))
        {
            return value;
        }

        return $"\"{value.Replace("\"", "\\\"", StringComparison.Ordinal)}\"";
    }

    internal static class UserSessionProcessLauncher
    {
        /// <summary>
        /// On every false return process stays null and error holds a message; on success process
        /// is set and error stays null.
        /// </summary>
        public static bool TryLaunch(string executablePath, string arguments, out System.Diagnostics.Process? process, out string? error)
        {
            process = null;
            error = null;

            if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
            {
                error = "Agent executable not found.";
                return false;
            }

            if (!OperatingSystem.IsWindows())
            {
                error = "NVIDIA agent launch is supported on Windows only.";
                return false;
            }

            // WTSGetActiveConsoleSessionId returns 0xFFFFFFFF, here uint.MaxValue, when no session
            // is attached to the physical console.
            var sessionId = Kernel32.WTSGetActiveConsoleSessionId();
            if (sessionId == uint.MaxValue)
            {
                error = "No active console session.";
                return false;
            }

            // The child runs under this process's own identity; only its session changes.
            if (!AdvApi32.OpenProcessToken(
                    Kernel32.GetCurrentProcess(),
                    AdvApi32.TokenAccess.TOKEN_ALL_ACCESS,
                    out var primaryToken))
            {
                error = BuildWin32Error("OpenProcessToken");
                return false;
            }

            // The using declarations release each token handle on every return path below.
            using var primaryTokenScope = primaryToken;
            // CreateProcessAsUser needs a primary token, and duplicating lets the session id be
            // changed without altering this process's own token.
            if (!AdvApi32.DuplicateTokenEx(primaryToken,
                    AdvApi32.TokenAccess.TOKEN_ALL_ACCESS, null,
                    AdvApi32.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                    AdvApi32.TOKEN_TYPE.TokenPrimary,
                    out var userToken))
            {
                error = BuildWin32Error("DuplicateTokenEx");
                return false;
            }

            using var userTokenScope = userToken;
            // Setting TokenSessionId moves the child into the console session; Windows requires
            // the caller to hold SeTcbPrivilege for this call.
            if (!AdvApi32.SetTokenInformation(
                    userToken,
                    AdvApi32.TOKEN_INFORMATION_CLASS.TokenSessionId,
                    sessionId))
            {
                error = BuildWin32Error("SetTokenInformation");
                return false;
            }

            // cb must equal the structure size, lpDesktop attaches the child to the interactive
            // desktop, and SW_HIDE takes effect only because STARTF_USESHOWWINDOW is set.
            var startupInfo = new Kernel32.STARTUPINFO
            {
                cb = (uint)Marshal.SizeOf<Kernel32.STARTUPINFO>(),
                lpDesktop = @"winsta0\default",
                dwFlags = Kernel32.STARTF.STARTF_USESHOWWINDOW,
                wShowWindow = (ushort)ShowWindowCommand.SW_HIDE
            };

            // A writable buffer is passed because CreateProcess may modify the command line in
            // place; with a null application name the program is taken from the first command-line
            // token.
            var commandLine = new StringBuilder(BuildCommandLine(executablePath, arguments));
            var workingDirectory = Path.GetDirectoryName(executablePath) ?? Environment.CurrentDirectory;
            // With a null environment block the child receives the calling process's environment,
            // and handle inheritance is disabled.
            if (!AdvApi32.CreateProcessAsUser(
                    userToken,
                    null,
                    commandLine,
                    null,
                    null,
                    false,
                    Kernel32.CREATE_PROCESS.CREATE_UNICODE_ENVIRONMENT,
                    null,
                    workingDirectory,
                    ref startupInfo,
                    out var processInformation))
            {
                error = BuildWin32Error("CreateProcessAsUser");
                return false;
            }
            try
            {
                // GetProcessById throws if the child has already exited; the finally block still
                // closes the native handles before the exception propagates.
                process = System.Diagnostics.Process.GetProcessById(unchecked((int)processInformation.dwProcessId));
                return true;
            }
            finally
            {
                // The handles returned by CreateProcessAsUser are closed whether or not wrapping
                // the pid succeeds, so they are never leaked.
                if ((IntPtr)processInformation.hProcess != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(processInformation.hProcess);
                }

                if ((IntPtr)processInformation.hThread != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(processInformation.hThread);
                }
            }
        }

        private static string BuildWin32Error(string operation)
        {
            // The last Win32 error is read here, immediately after the failed call, before other
            // interop can overwrite it.
            return BuildWin32Error(operation, Marshal.GetLastWin32Error());
        }

        private static string BuildWin32Error(string operation, int errorCode)
        {
            // If resolving the system message fails, the text falls back to the numeric code
            // alone.
            try
            {
                return $"{operation} failed with error {errorCode} ({new Win32Exception(errorCode).Message}).";
            }
            catch
            {
                return $"{operation} failed with error {errorCode}.";
            }
        }

        private static string BuildCommandLine(string executablePath, string arguments)
        {
            var commandLine = new StringBuilder();
            // Quoting keeps a path like C:\Program Files\Agent\CynoRo.NvidiaAgent.exe as one
            // program token; the arguments are appended exactly as CreateAgentArguments built
            // them.
            commandLine.Append('"').Append(executablePath).Append('"');
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                commandLine.Append(' ').Append(arguments);
            }

            return commandLine.ToString();
        }
    }
}

/// <summary>
/// Result returned when the NVIDIA agent process launch succeeds.
/// </summary>
/// <param name="Process">The launched NVIDIA agent process instance.</param>
/// <param name="LaunchedViaUserSession">True when the process was started into an interactive user session.</param>
public sealed record NvidiaAgentLaunchResult(System.Diagnostics.Process Process, bool LaunchedViaUserSession);
