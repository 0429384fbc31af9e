namespace CynoRo.AdminService.Features.ScheduledTasks;

/// <summary>
/// One task trigger: its type ("logon") and an optional start delay such as "30s" or "1m30s".
/// </summary>
public record ScheduledTaskTriggerEntry(string Type, string Delay);
