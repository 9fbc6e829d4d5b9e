/*
 * Describes one message between agents, identified by Uid and typed by MessageType, with optional
 * sender, recipient and tracing ids. The bus queues instances as given and logs only the Uid,
 * sender and recipient.
 */
namespace Core.AgentRuntime.Domain;

using Core.Primitives;

public sealed class AgentMessage
{
    public required Uuid7 Uid { get; init; }
    public required string MessageType { get; init; }
    public string? SenderAgentId { get; init; }
    public string? RecipientAgentId { get; init; }
    public Uuid7? CorrelationUid { get; init; }
    public string? TraceId { get; init; }
    public DateTime CreatedAtUtc { get; init; }
    public IReadOnlyDictionary<string, object?> Payload { get; init; } = new Dictionary<string, object?>();
}
