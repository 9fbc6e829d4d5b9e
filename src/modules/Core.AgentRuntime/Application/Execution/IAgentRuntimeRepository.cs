/*
 * Storage contract for agent tasks and escalations: tasks are upserted and fetched by Uuid7 id,
 * while escalations are only appended and read back as a count-limited recent list.
 */
using Core.AgentRuntime.Domain;
using Core.Primitives;

namespace Core.AgentRuntime.Application.Execution;

public interface IAgentRuntimeRepository
{
    Task UpsertTaskAsync(AgentTask task, CancellationToken cancellationToken = default);

    Task AddEscalationAsync(AgentEscalation escalation, CancellationToken cancellationToken = default);

    /// <summary>
    /// A null result means no stored task has that id.
    /// </summary>
    Task<AgentTask?> GetTaskAsync(Uuid7 uid, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AgentEscalation>> GetRecentEscalationsAsync(int count, CancellationToken cancellationToken = default);
}
