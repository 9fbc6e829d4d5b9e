// Core.AgentRuntime - Minimal API endpoints for agent tasks and escalation queries

using Core.AgentRuntime.Application.Execution;
using Core.AgentRuntime.Domain;
using Core.Primitives;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Core.AgentRuntime.Api;

/// <summary>
/// Exposes REST endpoints for submitting and querying agent tasks and listing recent escalations.
/// All UIDs are represented as UUID strings in the response payloads.
/// </summary>
public static class AgentRuntimeController
{
    /// <summary>
    /// Parses a route or body string with Guid.TryParse and wraps the result as a Uuid7, so every
    /// endpoint validates ids the same way.
    /// </summary>
    private static bool TryParseUid(string value, out Uuid7 uid)
    {
        if (Guid.TryParse(value, out var guid))
        {
            uid = Uuid7.From(guid);
            return true;
        }
        // On failure the out value is the default Uuid7; callers return 400 before using it.
        uid = default;
        return false;
    }

    // Extension: registers agent-runtime endpoints (tasks and escalations).
    public static IEndpointRouteBuilder MapAgentRuntimeEndpoints(this IEndpointRouteBuilder app)
    {
        // Every route below gets the "/api/agent-runtime" prefix, so "/tasks/{uid}" is served at
        // "/api/agent-runtime/tasks/{uid}"; the tag groups them in OpenAPI output.
        var group = app.MapGroup("/api/agent-runtime")
            .WithTags("AgentRuntime");

        group.MapGet("/tasks/{uid}", async (
            string uid,
            IAgentRuntimeRepository repo,
            CancellationToken ct) =>
        {
            // An unparsable uid returns 400 before the repository is queried.
            if (!TryParseUid(uid, out var taskUid))
                return Results.Problem("uid must be a valid UUIDv7 string", statusCode: StatusCodes.Status400BadRequest);

            var task = await repo.GetTaskAsync(taskUid, ct);

            // A missing task yields 404 with no body; a found task is mapped to its string-id
            // response shape.
            return task is null
                ? Results.NotFound()
                : Results.Ok(ToTaskResponse(task));
        })
        .WithSummary("Get agent task by UID")
        .Produces<AgentTaskResponse>(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status404NotFound)
        .ProducesProblem(StatusCodes.Status500InternalServerError);

        // Submits a new agent task. Body is taskType + UUID strings for tenant/correlation.
        group.MapPost("/tasks", async (
            CreateAgentTaskRequest req,
            AgentExecutionEngine engine,
            IAgentRuntimeRepository repo,
            CancellationToken ct) =>
        {
            // Null, empty or whitespace-only task types such as "  " are rejected here, before any
            // id parsing or execution.
            if (string.IsNullOrWhiteSpace(req.TaskType))
                return Results.Problem("taskType is required", statusCode: StatusCodes.Status400BadRequest);

            // TenantUid is a UUID string validated here before it's stored on the domain record.
            Uuid7? tenantUid = null;
            // An absent tenant stays null on both the task and the context; only a supplied value
            // is parsed.
            if (req.TenantUid is not null)
            {
                if (!TryParseUid(req.TenantUid, out var tu))
                    return Results.Problem("tenantUid must be a valid UUIDv7 string", statusCode: StatusCodes.Status400BadRequest);
                tenantUid = tu;
            }

            // CorrelationUid: caller's value when present; a fresh one is generated when absent.
            var correlationUid = Uuid7.New();
            // The fresh id is kept when no correlation id is sent, because the && short-circuits;
            // when one is sent, TryParseUid overwrites correlationUid through its out parameter,
            // and on failure the request ends with 400.
            if (req.CorrelationUid is not null
                && !TryParseUid(req.CorrelationUid, out correlationUid))
                return Results.Problem("correlationUid must be a valid UUIDv7 string", statusCode: StatusCodes.Status400BadRequest);

            // A null payload becomes an empty dictionary, so the response's non-nullable Payload
            // is never null.
            var task = new AgentTask
            {
                Uid = Uuid7.New(),
                TaskType = req.TaskType,
                TenantUid = tenantUid,
                CorrelationUid = correlationUid,
                Payload = req.Payload ?? new Dictionary<string, object>(),
                CreatedAtUtc = DateTime.UtcNow
            };

            // The context carries the same tenant and correlation ids as the task; its timestamp
            // is read separately from CreatedAtUtc, so the two can differ slightly.
            var ctx = new AgentContext
            {
                TenantUid = tenantUid,
                AgentId = req.AgentId,
                CorrelationUid = correlationUid,
                AtUtc = DateTime.UtcNow
            };

            // The task is executed first and the engine's returned task is what gets stored; if
            // ExecuteAsync throws, the upsert is never reached and nothing is persisted here.
            var result = await engine.ExecuteAsync(ctx, task, ct);
            await repo.UpsertTaskAsync(result, ct);

            // The Location header is built from the returned task's Uid, so a later GET on that
            // path finds the stored record.
            return Results.Created($"/api/agent-runtime/tasks/{result.Uid}", ToTaskResponse(result));
        })
        .WithSummary("Create and execute agent task")
        .Produces<AgentTaskResponse>(StatusCodes.Status201Created)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError);

        group.MapGet("/escalations", async (
            IAgentRuntimeRepository repo,
            int? count,
            CancellationToken ct) =>
        {
            // Without a count query value 50 is requested; a supplied value, including zero or a
            // negative number, is passed to the repository unchanged.
            var escalations = await repo.GetRecentEscalationsAsync(count ?? 50, ct);
            // Each escalation is mapped to its string-id response shape and the list is returned
            // as a 200 JSON body.
            return escalations.Select(ToEscalationResponse).ToList();
        })
        .WithSummary("List recent escalations")
        .Produces<IReadOnlyList<AgentEscalationResponse>>(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status500InternalServerError);

        // Returns the original builder rather than the group, so further mappings chain on the
        // application's root routes.
        return app;
    }

    /// <summary>
    /// Nullable ids map to null strings and Status is sent as its enum name rather than its number.
    /// </summary>
    private static AgentTaskResponse ToTaskResponse(AgentTask task) =>
        new(
            task.Uid.ToString(),
            task.TaskType,
            task.WorkflowStepId,
            task.TenantUid?.ToString(),
            task.CorrelationUid?.ToString(),
            task.Status.ToString(),
            task.Payload,
            task.CreatedAtUtc,
            task.CompletedAtUtc);

    /// <summary>
    /// Reason is sent as its enum name; a null TaskUid or CorrelationUid becomes a null string.
    /// </summary>
    private static AgentEscalationResponse ToEscalationResponse(AgentEscalation escalation) =>
        new(
            escalation.Uid.ToString(),
            escalation.TaskUid?.ToString(),
            escalation.AgentId,
            escalation.Reason.ToString(),
            escalation.Summary,
            escalation.RecommendedAction,
            escalation.CorrelationUid?.ToString(),
            escalation.CreatedAtUtc);
}

/// <summary>Input body for submitting a new agent task.</summary>
public sealed record CreateAgentTaskRequest
{
    /// <summary>
    /// Also checked by the POST handler, which rejects a blank value with 400.
    /// </summary>
    public required string TaskType { get; init; }

    /// <summary>UUID string identifying the tenant; optional.</summary>
    public string? TenantUid { get; init; }

    /// <summary>Agent identifier passed to the execution context.</summary>
    public string? AgentId { get; init; }

    /// <summary>UUID string correlation id; a fresh one is generated when omitted.</summary>
    public string? CorrelationUid { get; init; }

    /// <summary>
    /// Optional; the POST handler substitutes an empty dictionary when it is null.
    /// </summary>
    public IReadOnlyDictionary<string, object>? Payload { get; init; }
}

public sealed record AgentTaskResponse(
    string Uid,
    string TaskType,
    string? WorkflowStepId,
    string? TenantUid,
    string? CorrelationUid,
    string Status,
    IReadOnlyDictionary<string, object> Payload,
    DateTime CreatedAtUtc,
    DateTime? CompletedAtUtc);

public sealed record AgentEscalationResponse(
    string Uid,
    string? TaskUid,
    string AgentId,
    string Reason,
    string Summary,
    string RecommendedAction,
    string? CorrelationUid,
    DateTime CreatedAtUtc);
