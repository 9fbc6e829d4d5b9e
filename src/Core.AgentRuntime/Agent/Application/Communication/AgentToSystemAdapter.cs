namespace Core.AgentRuntime.Application.Communication;

using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentToSystemAdapter
{
    private readonly ICoreLogger _logger;

    public AgentToSystemAdapter(ICoreLoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<AgentToSystemAdapter>();
    }

    public Task<SystemCallResult> CallApiAsync(
        AgentContext context,
        string method,
        string path,
        IReadOnlyDictionary<string, object?>? payload,
        CancellationToken cancellationToken = default)
    {
        _logger.Debug("Agent system call", new { method, path, CorrelationUid = context.CorrelationUid.ToString() });
        return Task.FromResult(new SystemCallResult { Success = true, StatusCode = 200 });
    }
}

public sealed class SystemCallResult
{
    public bool Success { get; init; }
    public int StatusCode { get; init; }
    public string? Body { get; init; }
}
