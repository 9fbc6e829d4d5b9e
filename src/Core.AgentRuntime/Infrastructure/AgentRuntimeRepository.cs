/*
 * Keeps agent tasks and escalations in memory. Tasks sit in a dictionary keyed by Uid, so an
 * upsert overwrites the previous state. Escalations sit in an append-only list that is read back
 * newest-last. Each collection is guarded by its own lock.
 */
namespace Core.AgentRuntime.Infrastructure;

using Core.AgentRuntime.Application.Execution;
using Core.AgentRuntime.Domain;
using Core.Primitives;

public sealed class AgentRuntimeRepository : IAgentRuntimeRepository
{
    private readonly Dictionary<Uuid7, AgentTask> _tasks = new();
    private readonly List<AgentEscalation> _escalations = new();

    public Task UpsertTaskAsync(AgentTask task, CancellationToken cancellationToken = default)
    {
        lock (_tasks)
            _tasks[task.Uid] = task;
        return Task.CompletedTask;
    }

    public Task AddEscalationAsync(AgentEscalation escalation, CancellationToken cancellationToken = default)
    {
        lock (_escalations)
            _escalations.Add(escalation);
        return Task.CompletedTask;
    }

    public Task<AgentTask?> GetTaskAsync(Uuid7 uid, CancellationToken cancellationToken = default)
    {
        lock (_tasks)
            return Task.FromResult(_tasks.TryGetValue(uid, out var task) ? task : null);
    }

    public Task<IReadOnlyList<AgentEscalation>> GetRecentEscalationsAsync(int count, CancellationToken cancellationToken = default)
    {
        lock (_escalations)
            return Task.FromResult<IReadOnlyList<AgentEscalation>>(_escalations.TakeLast(count).ToList());
    }
}
