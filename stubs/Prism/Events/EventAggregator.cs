// Stand-in for Prism.Core (not served here): only the members this project calls, written from its callers.
namespace Prism.Events;

public enum ThreadOption
{
    PublisherThread,
    /// <summary>
    /// Prism's enum also has BackgroundThread, which this stub lacks.
    /// </summary>
    UIThread,
}

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> events = new();

    // ThreadOption.UIThread posts through the context of the thread that made the aggregator.
    private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (events)
        {
            if (!events.TryGetValue(typeof(TEventType), out var existing))
            {
                existing = new TEventType { SynchronizationContext = synchronizationContext };
                events[typeof(TEventType)] = existing;
            }

            return (TEventType)existing;
        }
    }
}

public sealed class SubscriptionToken : IDisposable
{
    private Action<SubscriptionToken> unsubscribe;

    public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
    {
        this.unsubscribe = unsubscribe;
    }

    public void Dispose()
    {
        unsubscribe?.Invoke(this);
        unsubscribe = null;
    }
}

public abstract class EventBase
{
    // Subscribers are held strongly, whatever keepSubscriberReferenceAlive says.
    private readonly List<(SubscriptionToken Token, ThreadOption Option, Action<object> Action)> subscriptions = new();

    public SynchronizationContext SynchronizationContext { get; set; }

    protected SubscriptionToken InternalSubscribe(Action<object> action, ThreadOption threadOption)
    {
        var token = new SubscriptionToken(Unsubscribe);
        lock (subscriptions)
        {
            subscriptions.Add((token, threadOption, action));
        }

        return token;
    }

    private void Unsubscribe(SubscriptionToken token)
    {
        lock (subscriptions)
        {
            subscriptions.RemoveAll(s => s.Token == token);
        }
    }

    protected void InternalPublish(object payload)
    {
        (SubscriptionToken, ThreadOption, Action<object>)[] current;
        lock (subscriptions)
        {
            current = subscriptions.ToArray();
        }

        foreach (var (_, option, action) in current)
        {
            // With no captured context, a UIThread subscriber just runs on the publishing thread
            // here, whereas Prism's Subscribe throws InvalidOperationException for UIThread when
            // the aggregator was not made on the UI thread.
            if (option == ThreadOption.UIThread && SynchronizationContext is not null)
            {
                SynchronizationContext.Post(_ => action(payload), null);
            }
            else
            {
                action(payload);
            }
        }
    }
}

public class PubSubEvent : EventBase
{
    public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread,
                                               bool keepSubscriberReferenceAlive = false)
    {
        return InternalSubscribe(_ => action(), threadOption);
    }

    public virtual void Publish() => InternalPublish(null);
}

public class PubSubEvent<TPayload> : EventBase
{
    public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
                                               bool keepSubscriberReferenceAlive = false)
    {
        return InternalSubscribe(payload => action((TPayload)payload), threadOption);
    }

    public virtual void Publish(TPayload payload) => InternalPublish(payload);
}
