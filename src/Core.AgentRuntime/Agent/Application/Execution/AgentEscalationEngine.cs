/*
 * Records escalations. EscalateAsync logs the reason, task and agent as a warning, stores the
 * escalation through the repository, and returns the same instance it was given. The execution
 * engine calls it when a safety check refuses a task.
 */
namespace Core.AgentRuntime.Application.Execution;

using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentEscalationEngine
{
    private readonly IAgentRuntimeRepository _repository;
    private readonly ICoreLogger _logger;

    public AgentEscalationEngine(IAgentRuntimeRepository repository, ICoreLoggerFactory loggerFactory)
    {
        _repository = repository;
        _logger = loggerFactory.CreateLogger<AgentEscalationEngine>();
    }

    public async Task<AgentEscalation> EscalateAsync(
        AgentEscalation escalation,
        CancellationToken cancellationToken = default)
    {
        _logger.Warn("Escalation", new
        {
            escalation.Reason,
            escalation.TaskUid,
            escalation.AgentId
        });

        await _repository.AddEscalationAsync(escalation, cancellationToken);
        return escalation;
    }
}
