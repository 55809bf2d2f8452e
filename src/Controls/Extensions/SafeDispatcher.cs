using System.Windows.Threading;

namespace EvteTo.Horizon.Client.Controls.Extensions;

public static class SafeDispatcher
{
    /// <summary>Queues the action on the target's dispatcher unless that dispatcher is shutting down.</summary>
    public static void BeginInvoke(DispatcherObject target, Action action)
    {
        var dispatcher = target?.Dispatcher;
        if (dispatcher is { HasShutdownStarted: false })
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
