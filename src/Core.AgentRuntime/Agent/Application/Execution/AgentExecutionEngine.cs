/*
 * Runs an agent task through routing, a safety check and a status change. ExecuteAsync routes the
 * task and asks the safety engine whether the agent may perform it. On refusal it records an
 * escalation and returns a copy marked Escalated. Otherwise it stores a Running copy in the
 * repository and returns a Completed copy stamped with the current UTC time. AgentTask properties
 * are init-only, so each status change builds a new instance with the other fields copied over.
 */
namespace Core.AgentRuntime.Application.Execution;

using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentExecutionEngine
{
    private readonly AgentTaskRouter _router;
    private readonly AgentSafetyEngine _safetyEngine;
    private readonly AgentEscalationEngine _escalationEngine;
    private readonly IAgentRuntimeRepository _repository;
    private readonly ICoreLogger _logger;

    public AgentExecutionEngine(
        AgentTaskRouter router,
        AgentSafetyEngine safetyEngine,
        AgentEscalationEngine escalationEngine,
        IAgentRuntimeRepository repository,
        ICoreLoggerFactory loggerFactory)
    {
        _router = router;
        _safetyEngine = safetyEngine;
        _escalationEngine = escalationEngine;
        _repository = repository;
        _logger = loggerFactory.CreateLogger<AgentExecutionEngine>();
    }

    public async Task<AgentTask> ExecuteAsync(
        AgentContext context,
        AgentTask task,
        CancellationToken cancellationToken = default)
    {
        // Routing comes first so that the safety check and every copy below work from the routed
        // task.
        var routed = await _router.RouteAsync(task, cancellationToken);
        var safetyResult = await _safetyEngine.CheckAsync(context, routed, cancellationToken);
        // A refusal can come from a missing agent id, a missing domain or a boundary violation;
        // safetyResult.Reason becomes the escalation summary.
        if (!safetyResult.Allowed)
        {
            var escalation = new AgentEscalation
            {
                Uid = Core.Primitives.Uuid7.New(),
                TaskUid = routed.Uid,
                AgentId = context.AgentId,
                Reason = EscalationReason.SafetyCheckFailed,
                Summary = safetyResult.Reason,
                CorrelationUid = context.CorrelationUid,
                CreatedAtUtc = DateTime.UtcNow
            };
            await _escalationEngine.EscalateAsync(escalation, cancellationToken);

            // Every field except Status, including CompletedAtUtc, is carried over unchanged from
            // the routed task.
            return new AgentTask
            {
                Uid = routed.Uid,
                TaskType = routed.TaskType,
                WorkflowStepId = routed.WorkflowStepId,
                TenantUid = routed.TenantUid,
                CorrelationUid = routed.CorrelationUid,
                Status = AgentTaskStatus.Escalated,
                Payload = routed.Payload,
                CreatedAtUtc = routed.CreatedAtUtc,
                CompletedAtUtc = routed.CompletedAtUtc
            };
        }

        _logger.Info("Executing task", new { routed.Uid, routed.TaskType });

        var runningTask = new AgentTask
        {
            Uid = routed.Uid,
            TaskType = routed.TaskType,
            WorkflowStepId = routed.WorkflowStepId,
            TenantUid = routed.TenantUid,
            CorrelationUid = routed.CorrelationUid,
            Status = AgentTaskStatus.Running,
            Payload = routed.Payload,
            CreatedAtUtc = routed.CreatedAtUtc,
            CompletedAtUtc = routed.CompletedAtUtc
        };
        // Only the Running state is written, so after this method returns GetTaskAsync for this
        // Uid still reports Running, not Completed.
        await _repository.UpsertTaskAsync(runningTask, cancellationToken);

        var completedTask = new AgentTask
        {
            Uid = routed.Uid,
            TaskType = routed.TaskType,
            WorkflowStepId = routed.WorkflowStepId,
            TenantUid = routed.TenantUid,
            CorrelationUid = routed.CorrelationUid,
            Status = AgentTaskStatus.Completed,
            Payload = routed.Payload,
            CreatedAtUtc = routed.CreatedAtUtc,
            CompletedAtUtc = DateTime.UtcNow
        };

        return completedTask;
    }
}
