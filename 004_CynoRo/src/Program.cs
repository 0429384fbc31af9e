/*
 * Runs a gRPC admin service host. A named mutex, held for the whole process lifetime, stops a
 * second copy in the same session from starting. The host is set up to run as a Windows service,
 * logs to the Windows Event Log on Windows, registers feature dependencies as singletons and maps
 * each gRPC endpoint. It then blocks in Run until shutdown, and releases the mutex in finally.
 */
using System.Threading;
using Microsoft.Extensions.Logging.EventLog;
using CynoRo.AdminService.Features.Directory;
using CynoRo.AdminService.Features.DisplaySync;
using CynoRo.AdminService.Features.DriveShare;
using CynoRo.AdminService.Features.EventLog;
using CynoRo.AdminService.Features.FileAssociation;
using CynoRo.AdminService.Features.Ipmi;
using CynoRo.AdminService.Features.Network;
using CynoRo.AdminService.Features.Nvidia;
using CynoRo.AdminService.Features.Process;
using CynoRo.AdminService.Features.ScheduledTasks;
using CynoRo.AdminService.Features.WindowsServices;

// With initiallyOwned true, this thread owns the mutex only when createdNew is true. When
// createdNew is false, another process in this session already created it.
using var instanceMutex = new Mutex(true, "Local\\CynoRo_AdminService_InstanceMutex", out bool createdNew);
if (!createdNew)
{
    Console.Error.WriteLine("Another instance of CynoRo Admin Service is already running. Exiting.");
    // Returning before the try means ReleaseMutex is never called on a mutex this process does not
    // own.
    return;
}

try
{
    var builder = WebApplication.CreateBuilder(args);

    builder.Host.UseWindowsService();
    if (OperatingSystem.IsWindows())
        builder.Logging.AddEventLog(new EventLogSettings
        {
            SourceName = "CynoRo.AdminService",
            LogName = "Application"
        });

    builder.Services.AddNvidiaServices();
    builder.Services.AddDisplaySyncServices();
    builder.Services.AddSingleton<IWindowsServiceManager, WindowsServiceManager>();
    builder.Services.AddSingleton<IScheduledTaskManager, ScheduledTaskManager>();
    builder.Services.AddSingleton<IProcessLauncher, ProcessLauncher>();

    // Only the send limit is raised, to 268,435,456 bytes. The receive limit keeps its default.
    builder.Services.AddGrpc(options =>
    {
        // 256 MB
        options.MaxSendMessageSize = 256 * 1024 * 1024;
    });
    builder.Services.AddGrpcReflection();

    var app = builder.Build();

    app.MapGrpcService<DisplaySyncGrpcService>();
    app.MapGrpcService<NvidiaGrpcService>();
    app.MapGrpcService<WindowsServiceManagementGrpcService>();
    app.MapGrpcService<ScheduledTaskManagementGrpcService>();
    app.MapGrpcService<ProcessGrpcService>();
    app.MapGrpcService<NetworkConfigurationGrpcService>();
    app.MapGrpcService<IpmiGrpcService>();
    app.MapGrpcService<DriveShareGrpcService>();
    app.MapGrpcService<EventLogGrpcService>();
    app.MapGrpcService<FileAssociationGrpcService>();
    app.MapGrpcService<DirectoryGrpcService>();

    // Reflection services are registered in every environment but exposed only in Development.
    if (app.Environment.IsDevelopment())
    {
        app.MapGrpcReflectionService();
    }

    app.MapGet("/", () => "CynoRo Admin Service gRPC endpoint. Use a gRPC client to communicate.");

    app.Logger.LogInformation("Starting CynoRo Admin Service in {Environment}.", app.Environment.EnvironmentName);
    app.Run();
}
finally
{
    // This runs after Run returns or throws, on the same thread that acquired the mutex.
    instanceMutex.ReleaseMutex();
}
