/*
 * Lets an agent call an HTTP API through an injected HttpClient. CallApiAsync builds a request
 * from a method name and path, attaches the payload as JSON when one is given, sends it, and wraps
 * the status code and body text in a SystemCallResult. A non-success status is reported through
 * Success rather than thrown.
 */
namespace Core.AgentRuntime.Application.Communication;

using System.Net.Http.Json;
using Core.AgentRuntime.Domain;
using Core.Logging;

public sealed class AgentToSystemAdapter
{
    private readonly HttpClient _httpClient;
    private readonly ICoreLogger _logger;

    public AgentToSystemAdapter(HttpClient httpClient, ICoreLoggerFactory loggerFactory)
    {
        _httpClient = httpClient;
        _logger = loggerFactory.CreateLogger<AgentToSystemAdapter>();
    }

    public async Task<SystemCallResult> CallApiAsync(
        AgentContext context,
        string method,
        string path,
        IReadOnlyDictionary<string, object?>? payload,
        CancellationToken cancellationToken = default)
    {
        _logger.Debug("Agent system call", new { method, path, CorrelationUid = context.CorrelationUid.ToString() });
        // A relative path is resolved against the client's BaseAddress, which the service
        // registration sets from configuration.
        using var request = new HttpRequestMessage(new HttpMethod(method), path);
        // With a null payload the request is sent without a body.
        if (payload is not null)
            request.Content = JsonContent.Create(payload);

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        return new SystemCallResult
        {
            Success = response.IsSuccessStatusCode,
            StatusCode = (int)response.StatusCode,
            Body = await response.Content.ReadAsStringAsync(cancellationToken)
        };
    }
}

public sealed class SystemCallResult
{
    public bool Success { get; init; }
    public int StatusCode { get; init; }
    public string? Body { get; init; }
}
