/*
 * Registers the agent runtime with dependency injection. Policies, boundaries and the repository
 * are singletons, so their state is shared application-wide. The engines, bus and human channel
 * are scoped, so each scope gets its own outbox and pending-approval list.
 */
namespace Core.AgentRuntime.Infrastructure;

using Core.AgentRuntime.Application.Communication;
using Core.AgentRuntime.Application.Execution;
using Core.AgentRuntime.Application.Policies;
using Core.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

public static class AgentRuntimeServiceCollectionExtensions
{
    public static IServiceCollection AddAgentRuntime(
        this IServiceCollection services)
    {
        services.AddCoreLogging();

        services.AddSingleton<AgentPolicyRegistry>();
        services.AddSingleton<AgentBoundaryRules>();

        services.AddSingleton<IAgentRuntimeRepository, AgentRuntimeRepository>();

        services.AddScoped<AgentTaskRouter>();
        services.AddScoped<AgentSafetyEngine>();
        services.AddScoped<AgentEscalationEngine>();
        services.AddScoped<AgentExecutionEngine>();

        services.AddScoped<AgentToAgentBus>();
        services.AddScoped<AgentToHumanChannel>();
        services.AddHttpClient<AgentToSystemAdapter>((provider, client) =>
            client.BaseAddress = new Uri(provider.GetRequiredService<IConfiguration>()["AgentRuntime:SystemBaseUrl"]!));

        return services;
    }
}
