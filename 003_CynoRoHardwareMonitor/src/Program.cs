/*
 * Starts a Windows-service-capable ASP.NET Core host that serves gRPC on localhost. A named mutex
 * first stops a second instance from starting in the same session. Configuration then supplies the
 * port and the SQLite connection string, and the database directory is created if it is missing.
 * Database types are registered per scope over unpooled connections, collectors and broadcasters
 * as singletons, and two hosted workers run in the background. One scope takes a first snapshot
 * and initializes monitoring before the gRPC endpoints are mapped and the host runs.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.WindowsServices;
using CynoRo.HardwareMonitor.Grpc;
using CynoRo.HardwareMonitor.Models;
using CynoRo.HardwareMonitor.Services;
using CynoRo.HardwareMonitor.Services.PrimaryDb;

namespace CynoRo.HardwareMonitor;

internal class Program
{
    private static void Main(string[] args)
    {
        // Use a named mutex to prevent multiple instances
        using var mutex = new Mutex(initiallyOwned: true, "Local\\CynoRo_HardwareMonitor_InstanceMutex", out var createdNew);
        // createdNew is false when another process in this session already holds the name, so this
        // process exits before building any host.
        if (!createdNew)
        {
            Console.Error.WriteLine("Another instance of CynoRo Hardware Monitor is already running. Exiting.");
            return;
        }

        try
        {
            var builder = WebApplication.CreateBuilder(args);

            builder.Services.AddWindowsService(options => { options.ServiceName = "Brasarix Hardware Monitor"; });
            // GetValue<int> yields 0 when the key is absent; the Kestrel callback below captures
            // this value.
            var port = builder.Configuration.GetSection("AppSettings").GetValue<int>("port");
            builder.Services.Configure<AppSettings>(builder.Configuration.GetSection("AppSettings"));
            builder.Services.AddGrpc();

            var sqliteConnectionString = builder.Configuration.GetConnectionString("Database");
            Console.WriteLine("ConnectionString: " + sqliteConnectionString);
            if (string.IsNullOrEmpty(sqliteConnectionString))
            {
                throw new InvalidOperationException("Database connection string is not configured.");
            }

            // Ensure the directory for the SQLite database exists
            var dataSourceIndex = sqliteConnectionString.IndexOf("Data Source=");
            // Everything after the first "Data Source=" is treated as the path, so "Data
            // Source=data/primary.db" yields directory "data". A bare file name gives an empty
            // directory, and nothing is created.
            if (dataSourceIndex >= 0)
            {
                var startIndex = dataSourceIndex + "Data Source=".Length;
                var dataSource = sqliteConnectionString.Substring(startIndex);
                var trimmedPath = dataSource.Trim();
                var directory = Path.GetDirectoryName(trimmedPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Console.WriteLine("Creating directory: " + directory);
                    Directory.CreateDirectory(directory);
                }
            }

            // Disable connection pooling for the SQLite connections.
            var unpooledConnectionString = new SqliteConnectionStringBuilder(sqliteConnectionString) { Pooling = false }.ConnectionString;
            // Each scope gets its own connection. With pooling off, disposing it at scope end
            // closes the database handle rather than returning it to a pool.
            builder.Services.AddScoped(_ => new SqliteConnection(unpooledConnectionString));
            builder.Services.AddScoped<PrimaryDbContext>();
            builder.Services.AddSingleton<PrimaryDbSchemaManager>();
            builder.Services.AddScoped<PrimaryHardwareRepository>();
            builder.Services.AddScoped<PrimaryMetricsRepository>();
            builder.Services.AddScoped<PrimaryDbReadService>();
            builder.Services.AddScoped<MonitoringRunRepository>();
            builder.Services.AddScoped<PrimaryDbCleanupService>();

            builder.Services.AddScoped<HardwareCatalogService>();
            builder.Services.AddSingleton<HardwareCollector>();
            builder.Services.AddSingleton<LogicalDriveService>();
            builder.Services.AddSingleton<MetricsPolicyService>();
            builder.Services.AddSingleton<SnapshotToProtobufMapper>();
            builder.Services.AddSingleton<SnapshotBroadcaster>();
            builder.Services.AddSingleton<SecondaryTargetDispatcher>();
            builder.Services.AddHostedService<DataCollectorWorker>();
            builder.Services.AddHostedService<PrimaryDbCleanupWorker>();

            builder.Services.AddSingleton<MonitoringService>();
            builder.Services.AddSingleton<SettingsService>();
            builder.Services.AddSingleton<Broadcaster<Grpc.Gen.AllMetricsResponse>>();
            builder.Services.AddSingleton<Broadcaster<Grpc.Gen.MonitoringRunState>>();

            // Configure Kestrel to listen on the configured port
            builder.WebHost.ConfigureKestrel(serverOptions =>
            {
                // gRPC needs HTTP/2, and with no TLS configured this loopback endpoint accepts
                // only HTTP/2 without protocol negotiation.
                serverOptions.ListenLocalhost(port, o => o.Protocols = HttpProtocols.Http2);
                Console.WriteLine($"Listening on http://localhost:{port}");
            });

            var app = builder.Build();

            // HardwareCollector and MonitoringService are singletons, so the instances set up in
            // this scope are the same ones the workers and gRPC services receive later.
            using (var scope = app.Services.CreateScope())
            {
                var hardwareCollector = scope.ServiceProvider.GetRequiredService<HardwareCollector>();
                _ = hardwareCollector.CollectSnapshot();

                var monitoringService = scope.ServiceProvider.GetRequiredService<MonitoringService>();
                monitoringService.Initialize();
            }

            // gRPC services
            app.MapGrpcService<HardwareMonitorService>();
            app.MapGrpcService<HardwareMonitorSettingsService>();
            app.MapGrpcService<HardwareMonitoringRunsService>();

            // Run blocks until shutdown; the finally then releases the mutex on the thread that
            // acquired it, as Mutex requires.
            app.Run();
        }
        finally
        {
            // Release the mutex when the application exits
            mutex.ReleaseMutex();
        }
    }
}
