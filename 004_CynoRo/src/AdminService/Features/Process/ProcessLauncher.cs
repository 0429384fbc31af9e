/*
 * Starts a program and returns its process ID, choosing the route per call. With no Windows
 * console session it uses Process.Start. For elevated requests it uses
 * NvidiaAgentLauncher.UserSessionProcessLauncher. Otherwise it takes the console user's token
 * through WTSQueryUserToken and calls CreateProcessAsUser. No route waits for the program or keeps
 * a handle to it; each returns only the PID. Failures surface as InvalidOperationException or
 * Win32Exception.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using CynoRo.AdminService.Features.Nvidia;
using Vanara.PInvoke;

namespace CynoRo.AdminService.Features.Process;

/// <summary>
/// Starts programs for callers of the service. On Windows they run in the interactive console
/// session: elevated with the service's own token, otherwise as the user logged on there. Where
/// there is no such session (another OS, or no one at the console) the program is started directly.
/// </summary>
public sealed class ProcessLauncher(ILogger<ProcessLauncher> logger) : IProcessLauncher
{
    private readonly ILogger<ProcessLauncher> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public Task<int> LaunchAsync(string executablePath, string arguments, bool elevated, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // WTSGetActiveConsoleSessionId returns uint.MaxValue when no session is attached to the
        // console, so that case also takes the direct route.
        if (!OperatingSystem.IsWindows() || Kernel32.WTSGetActiveConsoleSessionId() == uint.MaxValue)
        {
            return Task.FromResult(LaunchDirect(executablePath, arguments));
        }

        if (elevated)
        {
            if (!NvidiaAgentLauncher.UserSessionProcessLauncher.TryLaunch(executablePath, arguments, out var process, out var error))
            {
                throw new InvalidOperationException(error ?? "Process could not be started in the user session.");
            }

            // Disposing the Process object only releases the handle. The started program keeps
            // running.
            using (process)
            {
                // TryLaunch returned true, so process is taken as set here.
                _logger.LogInformation("Started elevated {Exe} in the console session with PID {Pid}.", executablePath, process!.Id);
                return Task.FromResult(process.Id);
            }
        }

        return Task.FromResult(LaunchAsConsoleUser(executablePath, arguments));
    }

    private int LaunchDirect(string executablePath, string? arguments)
    {
        // Without the shell, the executable is started as given, without a console window. A null
        // return from Process.Start is turned into an exception.
        using var process = System.Diagnostics.Process.Start(new ProcessStartInfo
        {
            FileName = executablePath,
            Arguments = arguments ?? string.Empty,
            WorkingDirectory = Path.GetDirectoryName(executablePath) ?? Environment.CurrentDirectory,
            UseShellExecute = false,
            CreateNoWindow = true,
        }) ?? throw new InvalidOperationException("Process could not be started.");

        _logger.LogInformation("Started {Exe} directly with PID {Pid}.", executablePath, process.Id);
        return process.Id;
    }

    private int LaunchAsConsoleUser(string executablePath, string? arguments)
    {
        // The session is read again here rather than passed in from LaunchAsync.
        var sessionId = Kernel32.WTSGetActiveConsoleSessionId();
        if (!WTSQueryUserToken(sessionId, out var userToken))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "WTSQueryUserToken failed");
        }

        using (userToken)
        {
            var startupInfo = new Kernel32.STARTUPINFO
            {
                cb = (uint)Marshal.SizeOf<Kernel32.STARTUPINFO>(),
                lpDesktop = @"winsta0\default",
            };
            // The path is quoted so a path with spaces is not split into program and arguments.
            // Arguments are appended verbatim.
            var commandLine = new StringBuilder($"\"{executablePath}\"");
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                commandLine.Append(' ').Append(arguments);
            }

            if (!AdvApi32.CreateProcessAsUser(userToken, null, commandLine, null, null, false,
                    Kernel32.CREATE_PROCESS.CREATE_UNICODE_ENVIRONMENT, null, Path.GetDirectoryName(executablePath),
                    ref startupInfo, out var processInformation))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateProcessAsUser failed");
            }

            // Both handles are closed at once because only the PID is returned. Closing them does
            // not end the process.
            Kernel32.CloseHandle((IntPtr)processInformation.hProcess);
            Kernel32.CloseHandle((IntPtr)processInformation.hThread);
            _logger.LogInformation("Started {Exe} as the console user with PID {Pid}.", executablePath, processInformation.dwProcessId);
            return (int)processInformation.dwProcessId;
        }
    }

    [DllImport("Wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint sessionId, out AdvApi32.SafeHTOKEN token);
}
