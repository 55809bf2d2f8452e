using Prism.Ioc;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// Launching desktops and applications and following their sessions.
public partial class ServerService
{
    // A launch asked for without the entitlement list (kiosk, command line): on the current server.
    public void RequestEntitlementAction(EntitlementLaunchRequest request)
    {
        var server = Current!;
        if (server.LookupEntitlement(request.Entitlement) is { } entitlement)
        {
            EntitlementLaunching(server, entitlement);
        }

        server.RequestEntitlementAction(request);
    }

    public void EntitlementLaunching(IServer server, IEntitlement entitlement) =>
        eventAggregator.GetEvent<SessionLaunchingEvent>().Publish(new SessionLaunchingEventArgs { Server = server, Entitlement = entitlement });

    // Back to the server's list once its session is open; a desktop session not yet hooked hooks the desktop hot keys,
    // and tells HotkeyService of them when pressed (HotkeyService needs this service: resolved here, not injected).
    public void SessionConnected(IServer server)
    {
        eventAggregator.GetEvent<ShowEntitlementsEvent>().Publish(server);
        var hotKeyService = ContainerLocator.Container.Resolve<IHotKeyService>();
        foreach (var session in server.Sessions.OfType<Session>().Where(s => s.IsDesktop && s.HotKeys == null))
        {
            session.HotKeys = hotKeyService;
            hotKeyService.RegisterDesktopHotKeys(session);
        }
    }

    // The grab-desktop hot key brings back the desktop launched last.
    public void GrabLastLaunchedDesktop() => Current?.Sessions.LastOrDefault(s => s.IsDesktop)?.SwitchTo();
}
