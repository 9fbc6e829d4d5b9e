/*
 * Enumerates the states an agent task can hold and the causes recorded on an escalation.
 */
using Core.Primitives;

namespace Core.AgentRuntime.Domain;

public enum AgentTaskStatus
{
    Pending,
    Running,
    WaitingApproval,
    Completed,
    Escalated,
    Failed
}

public enum EscalationReason
{
    ApprovalTimeout,
    WorkflowFailure,
    PolicyViolation,
    SafetyCheckFailed,
    Manual
}
