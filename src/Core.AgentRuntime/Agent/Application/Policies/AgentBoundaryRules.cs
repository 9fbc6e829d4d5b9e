/*
 * Holds one boundary per agent id and checks a requested operation against it.
 */
namespace Core.AgentRuntime.Application.Policies;

using Core.AgentRuntime.Domain;
using Core.Primitives;

public sealed class AgentBoundaryRules
{
    private readonly Dictionary<string, AgentBoundary> _boundaries = new();

    public void SetBoundary(string agentId, AgentBoundary boundary)
    {
        // Setting a boundary again for the same agent id replaces the earlier one.
        _boundaries[agentId] = boundary;
    }

    public AgentBoundary? GetBoundary(string agentId)
    {
        return _boundaries.TryGetValue(agentId, out var boundary) ? boundary : null;
    }

    /// <summary>
    /// An agent with no boundary is refused. Each limit applies only when set: a tenant-bound
    /// boundary needs exactly that tenant, and an empty domain or action set allows any value. For
    /// example, AllowedDomains {"billing"} refuses domain "crm".
    /// </summary>
    public bool IsWithinBoundary(string agentId, Uuid7? tenantUid, string domain, string action)
    {
        var boundary = GetBoundary(agentId);
        if (boundary is null)
            return false;

        if (boundary.TenantUid.HasValue && boundary.TenantUid != tenantUid)
            return false;

        if (boundary.AllowedDomains.Count > 0 && !boundary.AllowedDomains.Contains(domain))
            return false;

        if (boundary.AllowedActions.Count > 0 && !boundary.AllowedActions.Contains(action))
            return false;

        return true;
    }
}
