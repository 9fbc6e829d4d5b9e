/*
 * Records why an agent task was handed to a human. The execution engine sets Reason to
 * SafetyCheckFailed and Summary to the safety check's reason before the escalation is stored.
 */
namespace Core.AgentRuntime.Domain;

using Core.Primitives;

public sealed class AgentEscalation
{
    public required Uuid7 Uid { get; init; }
    public Uuid7? TaskUid { get; init; }
    public string? AgentId { get; init; }
    public EscalationReason Reason { get; init; }
    public string? Summary { get; init; }
    public string? RecommendedAction { get; init; }
    public Uuid7? CorrelationUid { get; init; }
    public DateTime CreatedAtUtc { get; init; }
}
