/*
 * Routes agent tasks: RouteAsync logs the task's Uid and type at debug level and returns the same
 * task unchanged, which the execution engine then hands to the safety check.
 */
namespace Core.AgentRuntime.Application.Execution;

using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentTaskRouter
{
    private readonly ICoreLogger _logger;

    public AgentTaskRouter(ICoreLoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<AgentTaskRouter>();
    }

    public Task<AgentTask> RouteAsync(
        AgentTask task,
        CancellationToken cancellationToken = default)
    {
        _logger.Debug("Routing task", new { task.Uid, task.TaskType });
        return Task.FromResult(task);
    }
}
