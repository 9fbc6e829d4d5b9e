/*
 * Collects agent-to-agent messages in an in-memory outbox. PublishAsync logs and appends a
 * message, and DrainOutboxAsync returns everything queued so far and empties the outbox; both lock
 * the same list.
 */
namespace Core.AgentRuntime.Application.Communication;

using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentToAgentBus
{
    private readonly ICoreLogger _logger;
    private readonly List<AgentMessage> _outbox;

    public AgentToAgentBus(ICoreLoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<AgentToAgentBus>();
        _outbox = new List<AgentMessage>();
    }

    public Task PublishAsync(AgentMessage message, CancellationToken cancellationToken = default)
    {
        _logger.Debug("Agent message", new
        {
            message.Uid,
            message.SenderAgentId,
            message.RecipientAgentId
        });
        lock (_outbox)
            _outbox.Add(message);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<AgentMessage>> DrainOutboxAsync(CancellationToken cancellationToken = default)
    {
        lock (_outbox)
        {
            // The copy is taken before clearing, so the returned list stays intact, and each
            // message comes back from exactly one drain.
            var messages = _outbox.ToList();
            _outbox.Clear();
            return Task.FromResult<IReadOnlyList<AgentMessage>>(messages);
        }
    }
}
