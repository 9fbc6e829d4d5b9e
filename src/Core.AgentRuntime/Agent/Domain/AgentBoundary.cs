/*
 * Describes what an agent may do: an optional tenant plus sets of allowed domains and actions.
 * When AgentBoundaryRules checks a boundary, an empty set means no limit.
 */
namespace Core.AgentRuntime.Domain;

using Core.Primitives;

public sealed class AgentBoundary
{
    public required string AgentId { get; init; }
    public Uuid7? TenantUid { get; init; }
    public IReadOnlySet<string> AllowedDomains { get; init; } = new HashSet<string>();
    public IReadOnlySet<string> AllowedActions { get; init; } = new HashSet<string>();
    public IReadOnlySet<string> ForbiddenResources { get; init; } = new HashSet<string>();
}
