/*
 * Maps each gRPC call onto IScheduledTaskManager. Names and, for creation, the command are
 * validated first. Requests and results are copied between the protobuf messages and the manager's
 * records.
 */
using Grpc.Core;
using CynoRo.AdminService.Grpc;

namespace CynoRo.AdminService.Features.ScheduledTasks;

/// <summary>
/// Exposes IScheduledTaskManager over gRPC. The manager reports failures as false, an empty list or
/// no task; a task that cannot be read answers NotFound.
/// </summary>
public sealed class ScheduledTaskManagementGrpcService(IScheduledTaskManager taskManager)
    : ScheduledTaskManagementService.ScheduledTaskManagementServiceBase
{
    private readonly IScheduledTaskManager _taskManager = taskManager ?? throw new ArgumentNullException(nameof(taskManager));

    public override async Task<ScheduledTaskResult> CreateTask(CreateTaskRequest request, ServerCallContext context)
    {
        // The command is checked before the name, so a request with both empty reports the
        // command.
        if (string.IsNullOrWhiteSpace(request.Command))
            throw new RpcException(new Status(StatusCode.InvalidArgument, "command must not be empty."));

        // Each protobuf trigger becomes one entry. No triggers gives an empty list.
        var triggers = request.Triggers.Select(trigger => new ScheduledTaskTriggerEntry(trigger.Type, trigger.Delay)).ToList();
        var success = await _taskManager.CreateTaskAsync(RequireName(request.TaskName), request.Command, request.Args,
            request.AsAdmin, request.Enabled, request.Update, triggers, context.CancellationToken).ConfigureAwait(false);
        return new ScheduledTaskResult { Success = success };
    }

    public override async Task<ScheduledTaskResult> DeleteTask(ScheduledTaskNameRequest request, ServerCallContext context)
    {
        var success = await _taskManager.DeleteTaskAsync(RequireName(request.TaskName), context.CancellationToken).ConfigureAwait(false);
        return new ScheduledTaskResult { Success = success };
    }

    public override async Task<ScheduledTask> GetTask(ScheduledTaskNameRequest request, ServerCallContext context)
    {
        var task = await _taskManager.GetTaskAsync(RequireName(request.TaskName), context.CancellationToken).ConfigureAwait(false);
        // Only GetTask turns a missing result into an error; the other calls return Success false.
        return task is null
            ? throw new RpcException(new Status(StatusCode.NotFound, $"Scheduled task '{request.TaskName}' not found."))
            : MapTask(task);
    }

    public override async Task<GetTasksResponse> GetTasks(GetTasksRequest request, ServerCallContext context)
    {
        // The path is passed on unvalidated. Protobuf strings default to empty, so an unset path
        // arrives as "".
        var tasks = await _taskManager.GetTasksAsync(request.Path, context.CancellationToken).ConfigureAwait(false);
        var response = new GetTasksResponse();
        // A failed query arrives as an empty list, so the response cannot tell failure from no
        // tasks.
        response.Tasks.AddRange(tasks.Select(MapTask));
        return response;
    }

    public override async Task<ScheduledTaskResult> RunTask(ScheduledTaskNameRequest request, ServerCallContext context)
    {
        var success = await _taskManager.RunTaskAsync(RequireName(request.TaskName), context.CancellationToken).ConfigureAwait(false);
        return new ScheduledTaskResult { Success = success };
    }

    public override async Task<ScheduledTaskResult> SetTaskState(SetTaskStateRequest request, ServerCallContext context)
    {
        var success = await _taskManager.SetTaskStateAsync(RequireName(request.TaskName), request.Enabled, context.CancellationToken).ConfigureAwait(false);
        return new ScheduledTaskResult { Success = success };
    }

    /// <summary>
    /// Rejects null, empty and whitespace-only names. A valid name is returned untrimmed.
    /// </summary>
    private static string RequireName(string taskName)
    {
        if (string.IsNullOrWhiteSpace(taskName))
            throw new RpcException(new Status(StatusCode.InvalidArgument, "task_name must not be empty."));
        return taskName;
    }

    /// <summary>
    /// Copies one entry field by field. Triggers go into the repeated field, because protobuf
    /// repeated fields can only be filled, not assigned.
    /// </summary>
    private static ScheduledTask MapTask(ScheduledTaskEntry entry)
    {
        var task = new ScheduledTask
        {
            TaskName = entry.TaskName,
            Enabled = entry.Enabled,
            Command = entry.Command,
            Args = entry.Args,
            AsAdmin = entry.AsAdmin,
        };
        task.Triggers.AddRange(entry.Triggers.Select(trigger => new ScheduledTaskTrigger { Type = trigger.Type, Delay = trigger.Delay }));
        return task;
    }
}
