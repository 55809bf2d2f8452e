/*
 * Writes the app's Microsoft.Extensions.Logging output to a new UTF-8 file for each process and
 * prunes older files. The constructor picks the directory, names the file by start time and
 * process id, and opens it for append. Every FileLogger created through the factory sends its
 * lines to Write, which serialises them on the sync lock it shares with BackupLogFile. If the
 * directory or file cannot be opened, loggers still work but every line is dropped.
 */
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

namespace EvteTo.Horizon.Client.UI.Config;

// Logging to one file per run under the policy directory or LocalApplicationData\EvteTo\EvteTo Horizon View Client\logs.
public class LogConfig
{
    private const string FilePrefix = "evteto-horizon-client-";

    private readonly ILoggerFactory factory;
    private readonly object sync = new();
    private readonly string logDirectory;
    private StreamWriter? writer;
    private ILogger? logger;

    public LogConfig(string? logFileDirectory, LogLevel? level)
    {
        // A blank or null setting falls back to the per-user folder; otherwise environment
        // variables in the setting are expanded.
        logDirectory = string.IsNullOrWhiteSpace(logFileDirectory)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvteTo", "EvteTo Horizon View Client", "logs")
            : Environment.ExpandEnvironmentVariables(logFileDirectory);
        MinimumLevel = level ?? LogLevel.Information;
        // The process id keeps two instances started in the same second from sharing a file.
        LogFile = Path.Combine(logDirectory, $"{FilePrefix}{DateTime.Now:yyyy-MM-dd-HHmmss}-{Environment.ProcessId}.log");

        try
        {
            Directory.CreateDirectory(logDirectory);
            // ReadWrite sharing lets BackupLogFile open the file while this writer holds it, and
            // AutoFlush writes each line through at once.
            writer = new StreamWriter(new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8) { AutoFlush = true };
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            writer = null;
        }

        // The factory passes everything from Trace up. FileLogger checks MinimumLevel on each
        // call, so changing MinimumLevel also affects loggers already handed out.
        factory = LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Trace).AddProvider(new FileLoggerProvider(this)));
    }

    public string LogFile { get; }

    public LogLevel MinimumLevel { get; set; }

    public ILogger Logger => logger ??= CreateLogger("EvteTo.Horizon.Client");

    public ILogger CreateLogger(string name) => factory.CreateLogger(name);

    /// <summary>Deletes log files older than maxDaysKept days, then all but the newest maxDebugLogs.</summary>
    public void ApplyLoggingPolicies(int maxDebugLogs, int maxDaysKept)
    {
        if (!Directory.Exists(logDirectory))
        {
            return;
        }

        // The running log is excluded first, so only earlier files are ranked, newest first.
        var files = new DirectoryInfo(logDirectory).EnumerateFiles(FilePrefix + "*")
            .Where(f => !string.Equals(f.FullName, Path.GetFullPath(LogFile), StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .ToList();
        // A negative maxDaysKept counts as 0, which puts the limit at the current time and so
        // deletes every earlier file.
        var limit = DateTime.UtcNow.AddDays(-Math.Max(0, maxDaysKept));
        // The current log file counts as one of the kept logs.
        var keep = Math.Max(0, maxDebugLogs - 1);

        for (int i = 0; i < files.Count; i++)
        {
            // For example, with maxDebugLogs 5, keep is 4: files at index 0 to 3 survive unless
            // they are older than the limit, and files from index 4 onward are deleted. A
            // maxDebugLogs of 0 or 1 deletes them all.
            if (i >= keep || files[i].LastWriteTimeUtc < limit)
            {
                try
                {
                    files[i].Delete();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    // A file that cannot be deleted is logged and skipped, so the remaining files
                    // are still pruned.
                    Logger.LogWarning("Failed to delete the log file {file}: {error}", files[i].FullName, e.Message);
                }
            }
        }
    }

    /// <summary>Copies the current log file aside (same name with a "-backup-time" suffix) and returns the copy's path.</summary>
    public string? BackupLogFile()
    {
        lock (sync)
        {
            if (writer is null || !File.Exists(LogFile))
            {
                return null;
            }

            // Flushing under the same lock that Write takes means the copy holds every line
            // written so far and no line is copied half-written.
            writer.Flush();
            var backup = Path.Combine(logDirectory, $"{Path.GetFileNameWithoutExtension(LogFile)}-backup-{DateTime.Now:HHmmss}.log");
            using var source = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var target = new FileStream(backup, FileMode.Create, FileAccess.Write);
            source.CopyTo(target);
            return backup;
        }
    }

    private void Write(string category, LogLevel level, string message, Exception? exception)
    {
        var line = new StringBuilder()
            .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ')
            .Append(level.ToString().ToUpperInvariant()).Append(" [").Append(Environment.CurrentManagedThreadId).Append("] ")
            .Append(category).Append(": ").Append(message);
        if (exception is not null)
        {
            line.AppendLine().Append(exception);
        }

        lock (sync)
        {
            writer?.WriteLine(line.ToString());
        }
    }

    private sealed class FileLoggerProvider(LogConfig config) : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new FileLogger(config, categoryName);

        public void Dispose()
        {
        }
    }

    private sealed class FileLogger(LogConfig config, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= config.MinimumLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                config.Write(category, logLevel, formatter(state, exception), exception);
            }
        }
    }
}
