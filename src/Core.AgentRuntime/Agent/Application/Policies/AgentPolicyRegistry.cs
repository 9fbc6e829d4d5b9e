/*
 * Keeps agent policies keyed by policy id. Registering an existing id replaces the old policy, Get
 * returns null for an unknown id, and GetAll returns a copied list of the current policies.
 */
namespace Core.AgentRuntime.Application.Policies;

public sealed class AgentPolicyRegistry
{
    private readonly Dictionary<string, AgentPolicy> _policies = new();

    public void Register(string policyId, AgentPolicy policy)
    {
        _policies[policyId] = policy;
    }

    public AgentPolicy? Get(string policyId)
    {
        return _policies.TryGetValue(policyId, out var policy) ? policy : null;
    }

    public IReadOnlyList<AgentPolicy> GetAll()
    {
        return _policies.Values.ToList();
    }
}

/// <summary>
/// ApprovalRequiredActions defaults to an empty set; the other limits stay null or false unless
/// set.
/// </summary>
public sealed class AgentPolicy
{
    public required string PolicyId { get; init; }
    public string? AgentId { get; init; }
    public IReadOnlySet<string> ApprovalRequiredActions { get; init; } = new HashSet<string>();
    public bool RequiresApprovalForAction { get; init; }
    public int? MaxConcurrentTasks { get; init; }
    public TimeSpan? ApprovalTimeout { get; init; }
}
