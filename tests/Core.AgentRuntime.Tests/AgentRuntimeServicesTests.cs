/*
 * Exercises the runtime's services directly from a provider built by AddAgentRuntime, without
 * HTTP. It covers boundary rules, the repository under concurrent writes, the policy registry, the
 * agent-to-agent bus and the human approval channel. Each test case gets its own provider,
 * disposed after it.
 */
namespace Core.AgentRuntime.Tests;

using Core.AgentRuntime.Application.Communication;
using Core.AgentRuntime.Application.Execution;
using Core.AgentRuntime.Application.Policies;
using Core.AgentRuntime.Domain;
using Core.AgentRuntime.Infrastructure;
using Core.Primitives;
using Microsoft.Extensions.DependencyInjection;

// The services as AddAgentRuntime() registers them.
public sealed class AgentRuntimeServicesTests : IDisposable
{
    private readonly ServiceProvider _services = new ServiceCollection().AddAgentRuntime().BuildServiceProvider();

    public void Dispose() => _services.Dispose();

    [Fact]
    public void Boundary_rules_check_agent_tenant_domain_and_action()
    {
        var rules = _services.GetRequiredService<AgentBoundaryRules>();
        var tenant = Uuid7.New();
        rules.SetBoundary("writer", new AgentBoundary
        {
            AgentId = "writer",
            TenantUid = tenant,
            AllowedDomains = new HashSet<string> { "docs" },
            AllowedActions = new HashSet<string> { "draft" }
        });
        // A boundary with no tenant and no allowed sets restricts nothing, as the last assert
        // shows for any domain and action.
        rules.SetBoundary("free", new AgentBoundary { AgentId = "free" });

        // Uuid7.From(tenant.Value) is a separate value equal to tenant, so this passes through the
        // value equality of Uuid7.
        Assert.True(rules.IsWithinBoundary("writer", Uuid7.From(tenant.Value), "docs", "draft"));
        // A boundary bound to a tenant refuses a null tenant as well as a different one.
        Assert.False(rules.IsWithinBoundary("writer", null, "docs", "draft"));
        Assert.False(rules.IsWithinBoundary("unknown", tenant, "docs", "draft"));
        Assert.False(rules.IsWithinBoundary("writer", Uuid7.New(), "docs", "draft"));
        Assert.False(rules.IsWithinBoundary("writer", tenant, "billing", "draft"));
        Assert.False(rules.IsWithinBoundary("writer", tenant, "docs", "delete"));
        Assert.True(rules.IsWithinBoundary("free", tenant, "anything", "any"));
    }

    [Fact]
    public async Task Repository_keeps_tasks_and_escalations_added_concurrently()
    {
        var repository = _services.GetRequiredService<IAgentRuntimeRepository>();
        // Four lists of 25,000 fresh uids, one per worker, 100,000 in all.
        var uids = Enumerable.Range(0, 4).Select(_ => Enumerable.Range(0, 25_000).Select(_ => Uuid7.New()).ToList()).ToList();
        // LongRunning gives each part its own thread, so the four loops write to the repository at
        // the same time.
        await Task.WhenAll(uids.Select(part => Task.Factory.StartNew(() =>
        {
            foreach (var uid in part)
            {
                repository.UpsertTaskAsync(new AgentTask { Uid = uid, TaskType = "draft" });
                repository.AddEscalationAsync(new AgentEscalation { Uid = uid, TaskUid = uid });
            }
        }, TaskCreationOptions.LongRunning)));

        // int.MaxValue asks for every escalation, and 4 × 25,000 = 100,000 must all be there, with
        // none lost to the concurrent adds.
        Assert.Equal(100_000, (await repository.GetRecentEscalationsAsync(int.MaxValue)).Count);
        Assert.All(uids.SelectMany(part => part), uid => Assert.NotNull(repository.GetTaskAsync(uid).Result));
    }

    [Fact]
    public void Policy_registry_registers_gets_and_lists()
    {
        var registry = _services.GetRequiredService<AgentPolicyRegistry>();
        var policy = new AgentPolicy { PolicyId = "p1", AgentId = "writer" };

        registry.Register("p1", policy);

        Assert.Same(policy, registry.Get("p1"));
        // An id that was never registered gives null, not an exception.
        Assert.Null(registry.Get("p2"));
        Assert.Same(policy, Assert.Single(registry.GetAll()));
    }

    [Fact]
    public async Task Bus_drains_published_messages_once()
    {
        var bus = _services.CreateScope().ServiceProvider.GetRequiredService<AgentToAgentBus>();
        var message = new AgentMessage { Uid = Uuid7.New(), MessageType = "handoff", SenderAgentId = "a", RecipientAgentId = "b" };

        await bus.PublishAsync(message);

        Assert.Same(message, Assert.Single(await bus.DrainOutboxAsync()));
        // Draining empties the outbox, so a message is returned by the first drain only.
        Assert.Empty(await bus.DrainOutboxAsync());
    }

    [Fact]
    public async Task Human_channel_lists_sent_approval_requests_as_pending()
    {
        var channel = _services.CreateScope().ServiceProvider.GetRequiredService<AgentToHumanChannel>();
        var request = new ApprovalRequest { Action = "refund", TenantUid = Uuid7.New() };

        await channel.SendApprovalRequestAsync(request);

        // A sent request stays listed as pending, since nothing here approves it.
        Assert.Same(request, Assert.Single(await channel.GetPendingApprovalsAsync()));
    }
}
