/*
 * Contract for managing scheduled tasks by name. It can create a task from a command, arguments,
 * an admin flag, an enabled state, an update flag and triggers. It can also delete, fetch, list by
 * path, run, or enable and disable a task. GetTaskAsync may return null.
 */
namespace CynoRo.AdminService.Features.ScheduledTasks;

public interface IScheduledTaskManager
{
    Task<bool> CreateTaskAsync(string taskName, string command, string args, bool asAdmin, bool enabled, bool update, List<ScheduledTaskTriggerEntry> triggers, CancellationToken ct = default);
    Task<bool> DeleteTaskAsync(string taskName, CancellationToken ct = default);
    Task<ScheduledTaskEntry?> GetTaskAsync(string taskName, CancellationToken ct = default);
    Task<List<ScheduledTaskEntry>> GetTasksAsync(string path, CancellationToken ct = default);
    Task<bool> RunTaskAsync(string taskName, CancellationToken ct = default);
    Task<bool> SetTaskStateAsync(string taskName, bool enabled, CancellationToken ct = default);
}
