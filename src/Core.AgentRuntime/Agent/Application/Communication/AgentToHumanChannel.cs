/*
 * Passes agent requests to humans. Approval requests are logged and kept in a locked in-memory
 * list, which GetPendingApprovalsAsync returns as a copy. Escalations are only logged as warnings
 * and are not stored. Nothing in this class removes an approval from the list.
 */
namespace Core.AgentRuntime.Application.Communication;

using Core.AgentRuntime.Domain;
using Core.Logging;
using Core.Primitives;

public sealed class AgentToHumanChannel
{
    private readonly ICoreLogger _logger;
    private readonly List<ApprovalRequest> _pendingApprovals;

    public AgentToHumanChannel(ICoreLoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<AgentToHumanChannel>();
        _pendingApprovals = new List<ApprovalRequest>();
    }

    public Task SendApprovalRequestAsync(ApprovalRequest request, CancellationToken cancellationToken = default)
    {
        // TenantUid is optional; the null-conditional call logs null instead of throwing when no
        // tenant is set.
        _logger.Info("Approval request", new { request.Action, TenantUid = request.TenantUid?.ToString() });
        lock (_pendingApprovals)
            _pendingApprovals.Add(request);
        return Task.CompletedTask;
    }

    public Task SendEscalationAsync(AgentEscalation escalation, CancellationToken cancellationToken = default)
    {
        _logger.Warn("Escalation to human", new { escalation.Reason, escalation.Summary });
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<ApprovalRequest>> GetPendingApprovalsAsync(CancellationToken cancellationToken = default)
    {
        lock (_pendingApprovals)
            return Task.FromResult<IReadOnlyList<ApprovalRequest>>(_pendingApprovals.ToList());
    }
}

/// <summary>
/// Only Action is required; the remaining fields are optional details carried along with the
/// request.
/// </summary>
public sealed class ApprovalRequest
{
    public required string Action { get; init; }
    public Uuid7? TenantUid { get; init; }
    public string? Context { get; init; }
    public DateTime? DeadlineUtc { get; init; }
    public string? AdminLink { get; init; }
}
