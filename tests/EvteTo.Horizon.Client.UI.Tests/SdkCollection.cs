using System.IO;
using System.Security;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.SDK;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Tests that use process-wide state (HorizonClient.Current(), ContainerLocator, environment variables) run one at a time.
[CollectionDefinition("Sdk")]
public class SdkCollection
{
}

// The SDK stand-in playing the data file given, a server service on it, and the events seen (Watch).
public abstract class SdkTests : IDisposable
{
    /// <summary>
    /// The preference files of each test go here, removed in Dispose.
    /// </summary>
    protected readonly string dir = Directory.CreateTempSubdirectory("sdk-").FullName;
    protected readonly EventAggregator events = new();
    protected readonly GroupPolicies policies = new(new Dictionary<string, object>());
    protected readonly List<(string Name, object Payload)> seen = new();
    protected readonly Preference preference;
    protected readonly ServerService service;

    protected SdkTests(string data)
    {
        // The variable is process-wide, which is one reason these tests share a collection. It
        // must be set before Reload below.
        Environment.SetEnvironmentVariable("HORIZON_SDK_DATA", Path.Combine(AppContext.BaseDirectory, "Data", data));
        // Current() is shared across tests and may hold an earlier test's data. Reload makes it
        // play the file named just above.
        HorizonClient.Current().Reload();
        preference = new Preference(dir);
        service = new ServerService(NullLogger.Instance, events, preference, policies);
    }

    // The certificate mode a test set stays with the process-wide SDK: it goes back to the default.
    public void Dispose()
    {
        HorizonClient.Current().CertificateMode = CertificateCheckMode.WarnUntrusted;
        Directory.Delete(dir, true);
    }

    protected void Watch<TEvent, T>() where TEvent : PubSubEvent<T>, new() =>
        events.GetEvent<TEvent>().Subscribe(payload => seen.Add((typeof(TEvent).Name.Replace("Event", ""), payload!)));

    protected string[] Names => seen.Select(s => s.Name).ToArray();

    /// <summary>
    /// Throws InvalidOperationException when no payload of type T has been seen.
    /// </summary>
    protected T Last<T>() => seen.Select(s => s.Payload).OfType<T>().Last();

    protected static SecureString Secret(string text)
    {
        var s = new SecureString();
        // The string is copied character by character. The result is not made read-only.
        foreach (var c in text) s.AppendChar(c);
        return s;
    }
}

// A UI thread's queue (what ThreadOption.UIThread posts), run by Run.
public sealed class UiQueue : SynchronizationContext
{
    private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object?)> posted = new();

    /// <summary>
    /// Post only queues the callback, and nothing runs until Run. Send is not overridden and still
    /// runs at once.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state) => posted.Enqueue((d, state));

    /// <summary>
    /// Runs posts added while it runs as well, such as a handler that posts again, until the queue
    /// is empty.
    /// </summary>
    public void Run()
    {
        while (posted.TryDequeue(out var post)) post.Item1(post.Item2);
    }
}
