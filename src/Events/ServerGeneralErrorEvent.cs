using Prism.Events;

namespace EvteTo.Horizon.Client.Events;

// A registration made by ServerGeneralErrorEvent.RegisterHook; disposing it removes the hook.
public interface IEventHookToken : IDisposable
{
}

// A general server error. Before it is handled as usual, the hooks registered by the active page may take it
// over (Hook runs them newest first and stops at the first one returning true).
public class ServerGeneralErrorEvent : PubSubEvent<ServerGeneralErrorEventArgs>
{
    private readonly List<HookToken> hooks = new();

    public IEventHookToken RegisterHook(Func<ServerGeneralErrorEventArgs, bool> hook)
    {
        var token = new HookToken(this, hook);
        lock (hooks)
        {
            hooks.Add(token);
        }
        return token;
    }

    public bool Hook(ServerGeneralErrorEventArgs args)
    {
        HookToken[] current;
        lock (hooks)
        {
            current = hooks.ToArray();
        }
        for (var i = current.Length - 1; i >= 0; i--)
        {
            if (current[i].Handler(args))
            {
                return true;
            }
        }
        return false;
    }

    private sealed class HookToken(ServerGeneralErrorEvent owner, Func<ServerGeneralErrorEventArgs, bool> handler) : IEventHookToken
    {
        public Func<ServerGeneralErrorEventArgs, bool> Handler => handler;

        public void Dispose()
        {
            lock (owner.hooks)
            {
                owner.hooks.Remove(this);
            }
        }
    }
}
