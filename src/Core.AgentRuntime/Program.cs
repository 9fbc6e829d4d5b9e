// Core.AgentRuntime - web service start: agent runtime services, boundaries from settings, endpoints

using Core.AgentRuntime.Api;
using Core.AgentRuntime.Application.Policies;
using Core.AgentRuntime.Domain;
using Core.AgentRuntime.Infrastructure;
using Core.Primitives;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAgentRuntime();

var app = builder.Build();

// Nothing else sets a boundary: an agent without one has every task escalated.
var boundaryRules = app.Services.GetRequiredService<AgentBoundaryRules>();
// Boundaries are set here, before app.Run() starts serving, so no request meets an agent that
// lacks its configured boundary.
foreach (var section in app.Configuration.GetSection("AgentRuntime:Boundaries").GetChildren())
{
    var agentId = section["AgentId"]!;
    var tenantUid = section["TenantUid"];
    // A malformed TenantUid makes Guid.Parse throw at startup. An absent one stays null.
    boundaryRules.SetBoundary(agentId, new AgentBoundary
    {
        AgentId = agentId,
        TenantUid = tenantUid is null ? null : Uuid7.From(Guid.Parse(tenantUid)),
        AllowedDomains = section.GetSection("AllowedDomains").Get<HashSet<string>>() ?? [],
        AllowedActions = section.GetSection("AllowedActions").Get<HashSet<string>>() ?? []
    });
}

app.MapAgentRuntimeEndpoints();
app.Run();
