/*
 * Snapshot of one scheduled task's name, state, command, run level and triggers.
 */
namespace CynoRo.AdminService.Features.ScheduledTasks;

public record ScheduledTaskEntry(
    string TaskName,
    bool Enabled,
    string Command,
    string Args,
    bool AsAdmin,
    List<ScheduledTaskTriggerEntry> Triggers);
