/*
 * Decides whether an agent may run a task. CheckAsync takes the agent id and tenant from the
 * context, falling back to the task for each. It reads the domain from the task payload and asks
 * AgentBoundaryRules whether that agent, tenant, domain and task type fall inside the agent's
 * boundary. The first failed check returns Allowed false with a short reason.
 */
namespace Core.AgentRuntime.Application.Execution;

using Core.AgentRuntime.Application.Policies;
using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentSafetyEngine
{
    private readonly AgentBoundaryRules _boundaryRules;
    private readonly AgentPolicyRegistry _policyRegistry;
    private readonly ICoreLogger _logger;

    public AgentSafetyEngine(
        AgentBoundaryRules boundaryRules,
        AgentPolicyRegistry policyRegistry,
        ICoreLoggerFactory loggerFactory)
    {
        _boundaryRules = boundaryRules;
        _policyRegistry = policyRegistry;
        _logger = loggerFactory.CreateLogger<AgentSafetyEngine>();
    }

    public Task<SafetyCheckResult> CheckAsync(
        AgentContext context,
        AgentTask task,
        CancellationToken cancellationToken = default)
    {
        // The context's agent id wins. Only when it is null is the payload's "AgentId" entry used,
        // converted with ToString. For example, a null context AgentId with a payload AgentId of
        // "billing" gives "billing".
        var agentId = context.AgentId ?? task.Payload.GetValueOrDefault("AgentId")?.ToString();
        if (string.IsNullOrWhiteSpace(agentId))
        {
            return Task.FromResult(new SafetyCheckResult
            {
                Allowed = false,
                Reason = "Missing agent id"
            });
        }

        // The context tenant wins over the task's tenant. Both may be null, and a null tenant only
        // passes a boundary that has no tenant.
        var tenantUid = context.TenantUid ?? task.TenantUid;
        // Domain has no context fallback, so a payload without a non-blank "Domain" entry is
        // refused before any boundary lookup.
        var domain = task.Payload.GetValueOrDefault("Domain")?.ToString();
        if (string.IsNullOrWhiteSpace(domain))
        {
            return Task.FromResult(new SafetyCheckResult
            {
                Allowed = false,
                Reason = "Missing domain"
            });
        }

        // The task type is what gets checked against the boundary's AllowedActions.
        var action = task.TaskType;
        if (!_boundaryRules.IsWithinBoundary(
            agentId,
            tenantUid,
            domain,
            action))
        {
            _logger.Warn("Safety check failed: agent outside boundary", new
            {
                AgentId = agentId,
                Domain = domain,
                Action = action
            });

            return Task.FromResult(new SafetyCheckResult
            {
                Allowed = false,
                Reason = "Boundary violation"
            });
        }

        return Task.FromResult(new SafetyCheckResult
        {
            Allowed = true
        });
    }
}

public sealed class SafetyCheckResult
{
    public bool Allowed { get; init; }
    public string? Reason { get; init; }
}
