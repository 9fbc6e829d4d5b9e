/*
 * Builds the program in a test host and swaps the adapter's HTTP handler for the host's own. One
 * real endpoint and one unmapped route then show how the status, success flag and body come back.
 */
namespace Core.AgentRuntime.Tests;

using Core.AgentRuntime.Application.Communication;
using Core.AgentRuntime.Domain;
using Core.Primitives;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

// The adapter as AddAgentRuntime() registers it, calling the service itself (its SystemBaseUrl)
// through the in-memory test server in place of the socket.
public sealed class AgentToSystemAdapterTests
{
    [Fact]
    public async Task Call_returns_the_systems_status_and_body()
    {
        using var program = new WebApplicationFactory<Program>();
        // factory is declared before it is assigned because the handler lambda refers to it; the
        // lambda only runs when the client is built, after the assignment.
        WebApplicationFactory<Program>? factory = null;
        factory = program.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            services.AddHttpClient<AgentToSystemAdapter>().ConfigurePrimaryHttpMessageHandler(() => factory!.Server.CreateHandler())));
        using var scope = factory.Services.CreateScope();
        var adapter = scope.ServiceProvider.GetRequiredService<AgentToSystemAdapter>();
        var context = new AgentContext { CorrelationUid = Uuid7.New() };

        var created = await adapter.CallApiAsync(context, "POST", "/api/agent-runtime/tasks",
            new Dictionary<string, object?> { ["taskType"] = "answer-ticket", ["agentId"] = "support-agent" });
        // A route that no endpoint maps gives 404, which the result reports with Success false.
        var refused = await adapter.CallApiAsync(context, "GET", "/api/agent-runtime/unknown", null);

        Assert.True(created.Success);
        Assert.Equal(201, created.StatusCode);
        Assert.Contains("\"taskType\":\"answer-ticket\"", created.Body);
        Assert.False(refused.Success);
        Assert.Equal(404, refused.StatusCode);
    }
}
