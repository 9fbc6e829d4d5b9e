/*
 * Drives the agent runtime over HTTP through an in-memory test host. Tasks are posted to the tasks
 * endpoint, and the tests then read back the stored task through its Location header, the
 * escalation list, or the status of a rejected request. xUnit builds a new instance for each test
 * case, so each case gets its own factory and host, and state written by one case is not seen by
 * another.
 */
namespace Core.AgentRuntime.Tests;

using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

// Runs the real program: services from AddAgentRuntime(), the boundary of appsettings.json, the endpoints.
public sealed class AgentRuntimeEndpointTests : IDisposable
{
    private readonly WebApplicationFactory<Program> _factory = new();
    private readonly HttpClient _client;

    public AgentRuntimeEndpointTests()
    {
        _client = _factory.CreateClient();
    }

    public void Dispose() => _factory.Dispose();

    // The payload's keys keep their case: the safety check reads "AgentId" and "Domain".
    private static Dictionary<string, string?> Payload(string? agentId = null, string? domain = null) =>
        new() { ["AgentId"] = agentId, ["Domain"] = domain };

    private async Task<(HttpResponseMessage Response, JsonElement Body)> PostTaskAsync(object body)
    {
        var response = await _client.PostAsJsonAsync("/api/agent-runtime/tasks", body);
        // Every response body is parsed as JSON, including the problem details of a 400, so
        // callers can assert on either shape.
        return (response, await response.Content.ReadFromJsonAsync<JsonElement>());
    }

    [Fact]
    public async Task Task_within_the_agents_boundary_completes_and_is_stored()
    {
        var (response, body) = await PostTaskAsync(new
        {
            taskType = "answer-ticket",
            agentId = "support-agent",
            tenantUid = "0193a1b2-7c4d-7e5f-8a6b-1c2d3e4f5a6b",
            payload = Payload(domain: "support")
        });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("Completed", body.GetProperty("status").GetString());

        // The Location header of the 201 points at the stored task, so reading it back shows the
        // task was kept with the same uid and status.
        var stored = await _client.GetFromJsonAsync<JsonElement>(response.Headers.Location);
        Assert.Equal(body.GetProperty("uid").GetString(), stored.GetProperty("uid").GetString());
        Assert.Equal("Completed", stored.GetProperty("status").GetString());
    }

    [Theory]
    [InlineData("refund", "support-agent", null, "support", "Boundary violation")]
    [InlineData("summarize", "support-agent", "0193a1b2-7c4d-7e5f-8a6b-000000000000", "billing", "Boundary violation")]
    [InlineData("summarize", null, null, "billing", "Missing agent id")]
    [InlineData("summarize", "support-agent", null, null, "Missing domain")]
    public async Task Task_failing_the_safety_check_is_escalated_and_listed(
        string taskType, string? agentId, string? tenantUid, string? domain, string summary)
    {
        // Here the agent id travels only inside the payload, so the third row sends no agent id at
        // all and expects the summary Missing agent id.
        var (response, body) = await PostTaskAsync(new { taskType, tenantUid, payload = Payload(agentId, domain) });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("Escalated", body.GetProperty("status").GetString());

        // Single holds because this case's host is fresh: the one escalation listed is the one
        // this post created, linked back by its task uid.
        var escalation = Assert.Single(await _client.GetFromJsonAsync<JsonElement[]>("/api/agent-runtime/escalations")!);
        Assert.Equal("SafetyCheckFailed", escalation.GetProperty("reason").GetString());
        Assert.Equal(summary, escalation.GetProperty("summary").GetString());
        Assert.Equal(body.GetProperty("uid").GetString(), escalation.GetProperty("taskUid").GetString());
    }

    [Fact]
    public async Task Escalations_lists_the_last_count()
    {
        await PostTaskAsync(new { taskType = "refund", agentId = "support-agent", payload = Payload(domain: "support") });
        var (_, last) = await PostTaskAsync(new { taskType = "refund", agentId = "support-agent", payload = Payload(domain: "support") });

        // Two escalations exist, and count=1 is expected to return only the one from the second
        // post, the most recent.
        var escalation = Assert.Single(await _client.GetFromJsonAsync<JsonElement[]>("/api/agent-runtime/escalations?count=1")!);
        Assert.Equal(last.GetProperty("uid").GetString(), escalation.GetProperty("taskUid").GetString());
        Assert.Equal("support-agent", escalation.GetProperty("agentId").GetString());
    }

    [Fact]
    public async Task Invalid_requests_are_rejected()
    {
        // Each body breaks one rule: a blank taskType, a tenantUid that is not a UUID, or a
        // correlationUid that is not a UUID.
        foreach (var body in new object[]
        {
            new { taskType = " ", agentId = "support-agent" },
            new { taskType = "summarize", tenantUid = "not-a-uuid" },
            new { taskType = "summarize", correlationUid = "not-a-uuid" }
        })
        {
            var (response, problem) = await PostTaskAsync(body);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(400, problem.GetProperty("status").GetInt32());
        }

        // A task id that does not parse as a UUID gives a 400, while a well-formed id that was
        // never stored gives a 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync("/api/agent-runtime/tasks/not-a-uuid")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/api/agent-runtime/tasks/{Guid.CreateVersion7()}")).StatusCode);
    }
}
