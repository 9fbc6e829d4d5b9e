/*
 * Adapts Microsoft.Extensions.Logging to a three-level structured logger. AddCoreLogging registers
 * the standard logging services and a singleton CoreLoggerFactory. Its CreateLogger<T> wraps an
 * ILogger of category T in a CoreLogger, which forwards each call at the matching level.
 */
namespace Core.Logging;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

/// <summary>Structured logger of the platform: a message with its data.</summary>
public interface ICoreLogger
{
    void Debug(string message, object data);
    void Info(string message, object data);
    void Warn(string message, object data);
}

public interface ICoreLoggerFactory
{
    ICoreLogger CreateLogger<T>();
}

/// <summary>Hands each message on to Microsoft.Extensions.Logging under the category it was created for.</summary>
public sealed class CoreLogger : ICoreLogger
{
    private readonly ILogger _logger;

    public CoreLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The fixed template gives every entry two named properties, Message and Data, rather than
    /// formatting both into one string.
    /// </summary>
    public void Debug(string message, object data) => _logger.LogDebug("{Message} {Data}", message, data);

    public void Info(string message, object data) => _logger.LogInformation("{Message} {Data}", message, data);

    public void Warn(string message, object data) => _logger.LogWarning("{Message} {Data}", message, data);
}

public sealed class CoreLoggerFactory : ICoreLoggerFactory
{
    private readonly ILoggerFactory _loggerFactory;

    public CoreLoggerFactory(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public ICoreLogger CreateLogger<T>() => new CoreLogger(_loggerFactory.CreateLogger<T>());
}

public static class CoreLoggingServiceCollectionExtensions
{
    public static IServiceCollection AddCoreLogging(this IServiceCollection services)
    {
        // AddLogging supplies the ILoggerFactory that CoreLoggerFactory takes in its constructor.
        services.AddLogging();
        services.AddSingleton<ICoreLoggerFactory, CoreLoggerFactory>();
        return services;
    }
}
