/*
 * Registers the NVIDIA feature's services as singletons in the DI container and returns the same
 * collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CynoRo.AdminService.Features.Nvidia;

public static class NvidiaServiceCollectionExtensions
{
    public static IServiceCollection AddNvidiaServices(this IServiceCollection services)
    {
        services.AddSingleton<INvidiaAgentLauncher, NvidiaAgentLauncher>();
        services.AddSingleton<CynoRo.Nvidia.AgentProtocol.INvidiaAgentTransportFactory, CynoRo.Nvidia.AgentProtocol.NvidiaAgentNamedPipeFactory>();
        services.AddSingleton<IDisplayConfigurationResetService, DisplayConfigurationResetService>();
        // NvidiaAgentClient is built by a factory from its three resolved dependencies. As a
        // singleton, one instance serves every consumer.
        services.AddSingleton(provider =>
        {
            var logger = provider.GetRequiredService<ILogger<NvidiaAgentClient>>();
            var launcher = provider.GetRequiredService<INvidiaAgentLauncher>();
            var factory = provider.GetRequiredService<CynoRo.Nvidia.AgentProtocol.INvidiaAgentTransportFactory>();
            return new NvidiaAgentClient(logger, launcher, factory);
        });
        // INvidiaProvider resolves to that same client instance, not a second one, so
        // NvidiaGrpcService's provider and agent client are one object.
        services.AddSingleton<CynoRo.Nvidia.INvidiaProvider>(provider => provider.GetRequiredService<NvidiaAgentClient>());

        return services;
    }
}
