/*
 * Describes a unit of agent work with init-only properties, so the execution engine changes Status
 * by building a new instance. The safety check reads the "AgentId" and "Domain" entries from
 * Payload.
 */
namespace Core.AgentRuntime.Domain;

using Core.Primitives;

public sealed class AgentTask
{
    public required Uuid7 Uid { get; init; }
    public required string TaskType { get; init; }
    public string? WorkflowStepId { get; init; }
    public Uuid7? TenantUid { get; init; }
    public Uuid7? CorrelationUid { get; init; }
    public AgentTaskStatus Status { get; init; }
    public DateTime CreatedAtUtc { get; init; }
    public DateTime? CompletedAtUtc { get; init; }
    public IReadOnlyDictionary<string, object?> Payload { get; init; } = new Dictionary<string, object?>();
}
