/*
 * Carries per-call information for an agent operation. Its AgentId and TenantUid take precedence
 * over the task's values in the safety check, and CorrelationUid is copied onto escalations.
 */
namespace Core.AgentRuntime.Domain;

using Core.Primitives;

public sealed class AgentContext
{
    public required Uuid7 CorrelationUid { get; init; }
    public string? TraceId { get; init; }
    public Uuid7? TenantUid { get; init; }
    public string? AgentId { get; init; }
    public string? WorkflowId { get; init; }
    public DateTime AtUtc { get; init; }
    public IReadOnlyDictionary<string, object?> Metadata { get; init; } = new Dictionary<string, object?>();
}
