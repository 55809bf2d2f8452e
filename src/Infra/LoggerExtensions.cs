/*
 * Wraps an ILogger in a small struct that puts the name of the member that called For in front of
 * each message. The name is filled in through CallerMemberName. Every level method funnels into a
 * single Log, which checks the level before writing.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace EvteTo.Horizon.Client.Infra;

public static class LoggerExtensions
{
    /// <summary>A logger that prefixes every message with the calling member's name.</summary>
    public static MemberLogger For(this ILogger logger, [CallerMemberName] string member = "")
    {
        return new MemberLogger(logger, member);
    }
}

public readonly struct MemberLogger
{
    private readonly ILogger logger;
    private readonly string prefix;

    public MemberLogger(ILogger logger, string member)
    {
        this.logger = logger;
        // An empty member name gives no prefix; otherwise a member named "Connect" gives "Connect:
        // " in front of the message template.
        prefix = string.IsNullOrEmpty(member) ? string.Empty : member + ": ";
    }

    public void Trace(string message, params object?[] args) => Log(LogLevel.Trace, null, message, args);

    public void Debug(string message, params object?[] args) => Log(LogLevel.Debug, null, message, args);

    public void Info(string message, params object?[] args) => Log(LogLevel.Information, null, message, args);

    public void Warn(string message, params object?[] args) => Log(LogLevel.Warning, null, message, args);

    public void Error(string message, params object?[] args) => Log(LogLevel.Error, null, message, args);

    public void Exception(Exception e, string message, params object?[] args) => Log(LogLevel.Error, e, message, args);

    private void Log(LogLevel level, Exception? e, string message, object?[] args)
    {
        // The null check also covers a default struct, whose logger is null; in that case nothing
        // is logged.
        if (logger?.IsEnabled(level) == true)
        {
            logger.Log(level, e, prefix + message, args);
        }
    }
}
