/*
 * Creates, deletes, reads, lists, runs and enables or disables Windows Task Scheduler tasks
 * through the Microsoft.Win32.TaskScheduler library. Every public method opens its own TaskService
 * on a thread-pool thread. Each one turns a failure into a logged false, null or empty list
 * instead of throwing. Task names are accepted with forward slashes and normalized to backslash
 * paths from the root. Tasks read back are mapped to ScheduledTaskEntry with forward-slash paths.
 * Only logon triggers and the first exec action are written or read, with delays converted between
 * compact strings such as 1h30m and TimeSpan.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.TaskScheduler;
using Task = System.Threading.Tasks.Task;

namespace CynoRo.AdminService.Features.ScheduledTasks;

public sealed class ScheduledTaskManager(ILogger<ScheduledTaskManager> logger) : IScheduledTaskManager
{
  private readonly ILogger<ScheduledTaskManager> m_logger = logger ?? throw new ArgumentNullException(nameof(logger));

  public Task<bool> CreateTaskAsync(
      string taskName,
      string command,
      string args,
      bool asAdmin,
      bool enabled,
      bool update,
      List<ScheduledTaskTriggerEntry> triggers,
      CancellationToken ct = default)
  {
    // The token only stops the work from starting; a registration already under way is not
    // cancelled.
    return Task.Run(() =>
    {
      try
      {
        using var ts = new TaskService();
        var td = ts.NewTask();

        td.RegistrationInfo.Author = "CynoRo";
        // With an interactive token the task runs in the user's logged-on session. asAdmin picks
        // the highest run level, and otherwise the limited LUA level is used.
        td.Principal.LogonType = TaskLogonType.InteractiveToken;
        td.Principal.RunLevel = asAdmin ? TaskRunLevel.Highest : TaskRunLevel.LUA;

        // New starts are ignored while an instance is running, and neither battery, idle state nor
        // network availability holds the task back.
        td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
        td.Settings.DisallowStartIfOnBatteries = false;
        td.Settings.StopIfGoingOnBatteries = false;
        td.Settings.AllowHardTerminate = false;
        td.Settings.StartWhenAvailable = false;
        td.Settings.RunOnlyIfNetworkAvailable = false;
        td.Settings.AllowDemandStart = true;
        td.Settings.Enabled = enabled;
        td.Settings.Hidden = false;
        td.Settings.RunOnlyIfIdle = false;
        td.Settings.WakeToRun = false;
        td.Settings.IdleSettings.StopOnIdleEnd = false;
        td.Settings.IdleSettings.RestartOnIdle = false;
        // A TimeSpan.Zero execution time limit means the task has no time limit.
        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
        td.Settings.Priority = ProcessPriorityClass.Normal;

        foreach (var triggerEntry in triggers)
        {
          // Only triggers of type logon, in any letter case, are added, and other types are
          // dropped without notice. A delay that fails to parse or parses to zero leaves the
          // trigger with no delay.
          if (string.Equals(triggerEntry.Type, "logon", StringComparison.OrdinalIgnoreCase))
          {
            var logonTrigger = new LogonTrigger();
            if (!string.IsNullOrEmpty(triggerEntry.Delay))
            {
              var seconds = ParseDelayToSeconds(triggerEntry.Delay);
              if (seconds > 0)
                logonTrigger.Delay = TimeSpan.FromSeconds(seconds);
            }
            td.Triggers.Add(logonTrigger);
          }
        }

        td.Actions.Add(new ExecAction(command, args, null));

        // When update is false, Create is used, so registering over an existing task throws and
        // the method returns false.
        var creation = update ? TaskCreation.CreateOrUpdate : TaskCreation.Create;

        // The task is registered for the active console user with no password. When there is no
        // such session, asUser is null.
        var asUser = GetInteractiveSessionUser();

        ts.RootFolder.RegisterTaskDefinition(
          NormalizePath(taskName),
          td,
          creation,
          asUser,
          null,
          TaskLogonType.InteractiveToken);
        return true;
      }
      catch (Exception ex)
      {
        m_logger.LogError(ex, "Failed to create scheduled task {TaskName}.", taskName);
        return false;
      }
    }, ct);
  }

  public Task<bool> DeleteTaskAsync(string taskName, CancellationToken ct = default)
  {
    return Task.Run(() =>
    {
      try
      {
        using var ts = new TaskService();
        // A missing task is not treated as an error, so deleting twice still returns true.
        ts.RootFolder.DeleteTask(NormalizePath(taskName), exceptionOnNotExists: false);
        return true;
      }
      catch (Exception ex)
      {
        m_logger.LogError(ex, "Failed to delete scheduled task {TaskName}.", taskName);
        return false;
      }
    }, ct);
  }

  public Task<ScheduledTaskEntry?> GetTaskAsync(string taskName, CancellationToken ct = default)
  {
    return Task.Run(() =>
    {
      try
      {
        using var ts = new TaskService();
        // A missing task, a failed read and a task that cannot be mapped all come back as null.
        var task = ts.GetTask(NormalizePath(taskName));
        if (task == null)
          return null;

        return MapTask(task);
      }
      catch (Exception ex)
      {
        m_logger.LogWarning(ex, "Failed to get scheduled task {TaskName}.", taskName);
        return null;
      }
    }, ct);
  }

  public Task<List<ScheduledTaskEntry>> GetTasksAsync(string path, CancellationToken ct = default)
  {
    return Task.Run(() =>
    {
      var result = new List<ScheduledTaskEntry>();
      try
      {
        using var ts = new TaskService();
        // A missing folder gives an empty list. A failure partway through returns the tasks
        // collected so far, and tasks that fail to map are skipped.
        var folder = ts.GetFolder(NormalizePath(path));
        if (folder == null)
          return result;

        foreach (var task in folder.GetTasks())
        {
          var entry = MapTask(task);
          if (entry != null)
            result.Add(entry);
        }
      }
      catch (Exception ex)
      {
        m_logger.LogError(ex, "Failed to get scheduled tasks at path {Path}.", path);
      }
      return result;
    }, ct);
  }

  public Task<bool> RunTaskAsync(string taskName, CancellationToken ct = default)
  {
    return Task.Run(() =>
    {
      try
      {
        using var ts = new TaskService();
        var task = ts.GetTask(NormalizePath(taskName));
        // A missing task returns false; only a task that exists is started on demand.
        if (task == null)
          return false;

        task.Run();
        return true;
      }
      catch (Exception ex)
      {
        m_logger.LogError(ex, "Failed to run scheduled task {TaskName}.", taskName);
        return false;
      }
    }, ct);
  }

  public Task<bool> SetTaskStateAsync(string taskName, bool enabled, CancellationToken ct = default)
  {
    return Task.Run(() =>
    {
      try
      {
        using var ts = new TaskService();
        var task = ts.GetTask(NormalizePath(taskName));
        // A missing task returns false rather than throwing.
        if (task == null)
          return false;

        task.Enabled = enabled;
        return true;
      }
      catch (Exception ex)
      {
        m_logger.LogError(ex, "Failed to set state for scheduled task {TaskName}.", taskName);
        return false;
      }
    }, ct);
  }

  private static ScheduledTaskEntry? MapTask(Microsoft.Win32.TaskScheduler.Task task)
  {
    try
    {
      var td = task.Definition;
      var triggers = new List<ScheduledTaskTriggerEntry>();

      foreach (var t in td.Triggers)
      {
        if (t is LogonTrigger lt)
        {
          // This reverses the creation path: a logon delay of 5400 seconds is shown as 1h30m, and
          // no delay as an empty string. Other trigger types are not reported.
          var delayStr = lt.Delay != TimeSpan.Zero ? PrettifyDuration(lt.Delay) : "";
          triggers.Add(new ScheduledTaskTriggerEntry("logon", delayStr));
        }
      }

      var execAction = td.Actions.OfType<ExecAction>().FirstOrDefault();

      // Only the first exec action is read, and quotes around its path are trimmed. A task without
      // an exec action gives an empty command and empty arguments.
      var command = execAction?.Path?.Trim('"') ?? "";
      var args = execAction?.Arguments ?? "";
      // Only run level Highest is read back as admin.
      var asAdmin = td.Principal.RunLevel == TaskRunLevel.Highest;

      // The path comes back with forward slashes, so \Apps\Sync becomes /Apps/Sync and can be
      // passed through NormalizePath again.
      return new ScheduledTaskEntry(task.Path.Replace('\\', '/'), td.Settings.Enabled, command, args, asAdmin, triggers);
    }
    catch
    {
      // Any failure while reading the definition marks only this task as unmappable rather than
      // failing the whole call.
      return null;
    }
  }

  private static string NormalizePath(string path)
  {
    // Converts to a backslash path from the root with no trailing separator, so Apps/Sync/ becomes
    // \Apps\Sync.
    path = path.Replace('/', '\\');
    if (!path.StartsWith('\\'))
      path = "\\" + path;
    return path.TrimEnd('\\');
  }

  private static int ParseDelayToSeconds(string input)
  {
    // Accepts the ISO 8601 style PT15M as well as the compact 1h30m, and each unit letter may be
    // either case. M always means minutes. For 1h30m, hours is 1 and minutes is 30, so the result
    // is 3600 + 1800 = 5400. Input that does not match returns 0.
    var match = Regex.Match(input, @"^P?(?:(\d+)[Dd])?T?(?:(\d+)[Hh])?(?:(\d+)[Mm])?(?:(\d+)[Ss])?$");
    if (!match.Success)
      return 0;

    // Groups that did not match are empty strings, so TryParse fails and leaves that part at 0.
    int.TryParse(match.Groups[1].Value, out var days);
    int.TryParse(match.Groups[2].Value, out var hours);
    int.TryParse(match.Groups[3].Value, out var minutes);
    int.TryParse(match.Groups[4].Value, out var seconds);

    return (days * 86400) + (hours * 3600) + (minutes * 60) + seconds;
  }

  private static string PrettifyDuration(TimeSpan ts)
  {
    // Zero parts and anything below one second are dropped, so 5400 seconds becomes 1h30m and
    // 90061 seconds becomes 1d1h1m1s.
    var parts = new List<string>(4);
    if (ts.Days > 0)
      parts.Add($"{ts.Days}d");
    if (ts.Hours > 0)
      parts.Add($"{ts.Hours}h");
    if (ts.Minutes > 0)
      parts.Add($"{ts.Minutes}m");
    if (ts.Seconds > 0)
      parts.Add($"{ts.Seconds}s");
    return string.Join("", parts);
  }

  private enum WTS_INFO_CLASS
  {
    WTSUserName = 5,
    WTSDomainName = 7
  }

  [DllImport("Wtsapi32.dll", CharSet = CharSet.Auto)]
  private static extern bool WTSQuerySessionInformation(
      IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass,
      out IntPtr ppBuffer, out int pBytesReturned);

  [DllImport("Wtsapi32.dll")]
  private static extern void WTSFreeMemory(IntPtr pointer);

  [DllImport("kernel32.dll")]
  private static extern uint WTSGetActiveConsoleSessionId();

  private static string? GetInteractiveSessionUser()
  {
    var sessionId = WTSGetActiveConsoleSessionId();
    if (sessionId == 0xFFFFFFFF) // 0xFFFFFFFF = no interactive session
      return null;

    string? username = null;
    string? domain = null;

    // Each buffer is copied into a managed string and then released with WTSFreeMemory.
    // IntPtr.Zero targets the local server.
    if (WTSQuerySessionInformation(IntPtr.Zero, (int)sessionId, WTS_INFO_CLASS.WTSUserName, out var userPtr, out _))
    {
      username = Marshal.PtrToStringAuto(userPtr);
      WTSFreeMemory(userPtr);
    }

    if (WTSQuerySessionInformation(IntPtr.Zero, (int)sessionId, WTS_INFO_CLASS.WTSDomainName, out var domainPtr, out _))
    {
      domain = Marshal.PtrToStringAuto(domainPtr);
      WTSFreeMemory(domainPtr);
    }

    if (string.IsNullOrEmpty(username))
      return null;

    return string.IsNullOrEmpty(domain) ? username : $"{domain}\\{username}";
  }
}
