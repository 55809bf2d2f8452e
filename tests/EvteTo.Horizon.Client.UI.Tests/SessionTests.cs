using Microsoft.Extensions.Logging.Abstractions;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.UI.ViewModels;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Entitlements and sessions (J21-J23, J25-J27): a first-commit view model or service -> Server/ServerService -> the
// SDK stand-in (Data/sessions.json) -> the event the next screen reacts to.
[Collection("Sdk")]
public class SessionTests : SdkTests
{
    private readonly Server server;
    private readonly DateTime loginTime = DateTime.UtcNow;

    public SessionTests() : base("sessions.json")
    {
        Watch<SessionLaunchingEvent, SessionLaunchingEventArgs>(); Watch<SessionConnectedEvent, ISession>();
        Watch<LaunchFailedEvent, LaunchFailedEventArgs>(); Watch<SwitchProtocolEvent, SwitchProtocolEventArgs>();
        Watch<SessionDisconnectedEvent, SessionDisconnectedEventArgs>(); Watch<ServerGeneralErrorEvent, ServerGeneralErrorEventArgs>();
        Watch<IdleTimeoutWarningEvent, IdleTimeoutWarningEventArgs>(); Watch<IdleTimeoutEvent, IServer>();
        Watch<BrokerSessionTimeoutWarningEvent, BrokerSessionTimeoutWarningEventArgs>(); Watch<BrokerTimeoutEvent, BrokerTimeoutEventArgs>();
        Watch<ShortcutsInstallConfirmEvent, IServer>(); Watch<ServerAuthenticateEvent, IAuthenticationScreen>(); Watch<ServerUnlockingEvent, IServer>();
        Watch<EntitlementRefreshEvent, IServer>(); Watch<EntitlementLoadedEvent, IServer>(); Watch<ServerLoggedInEvent, IServer>(); Watch<ShowEntitlementsEvent, IServer>();
        server = (Server)service.Resolve(new Uri("https://sessions.example.test/"));
        service.RequestConnect(new ServerConnectRequest(server, service));
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);
    }

    // Another client of the same user (sessions opened or ended there).
    private static BrokerConnection Elsewhere()
    {
        var other = HorizonClient.Current().Connect("sessions.example.test");
        other.Submit("WindowsPassword", new Dictionary<string, string> { ["username"] = "dana", ["password"] = "Sample#1" });
        return other;
    }

    private EntitlementItem Item(string id) =>
        new(server.LookupEntitlement(id), server, service, events, null, policies, NullLogger.Instance, null);

    private sealed class HotKeys : IHotKeyService
    {
        public List<ISession> Registered { get; } = new();
        public void RegisterDesktopHotKeys(ISession session) => Registered.Add(session);
        public void RegisterGrabDesktopHotKey(nint windowPtr) { }
        public void UnregisterGrabDesktopHotKey(nint windowPtr) { }
        public void HotKeyPressed(object sender, uint key, uint modifier) { }
    }

    [Fact]
    public void J21_entitlement_list_shows_the_servers_items_offers_to_reopen_applications_and_refreshes()
    {
        Elsewhere().Launch("app", null);
        var vm = new EntitlementsViewModel(null, service, null, events, null, preference, policies, NullLogger.Instance, null, null, null, null);
        var parameters = new NavigationParameters { { "server", server } };
        vm.OnNavigatedTo(new NavigationContext(null, null, parameters));

        Assert.Equal(["Office Desktop", "Lab Desktop", "Editor"], vm.DisplayEntitlementItems.Select(i => i.Name));
        Assert.True(vm.EntitlementItems[2].IsApplication);
        Assert.Equal("desk", vm.SelectedItem.Id);
        Assert.True(vm.IsShowResumptionPrompt);
        vm.StartAppResumptionCommand.Execute();
        Assert.NotNull(server.LookupSession("app"));

        seen.Clear();
        vm.RefreshEntitlementsCommand.Execute();
        Assert.Equal(["EntitlementRefresh", "EntitlementLoaded"], Names);
    }

    // The favourites view orders by the server's favourite list (the item menu appends, the drop handler's action reorders:
    // FavoriteDropHandler itself takes a WPF IDropInfo, so its action is called as it calls it), kept in the preference.
    [Fact]
    public void Favourites_follow_the_order_of_the_saved_favourite_list()
    {
        var vm = new EntitlementsViewModel(null, service, null, events, null, preference, policies, NullLogger.Instance, null, null, null, null);
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "server", server } }));
        vm.EntitlementItems.Single(i => i.Id == "app").IsFavorite = true;
        vm.EntitlementItems.Single(i => i.Id == "desk").IsFavorite = true;

        vm.IsFavoriteView = true;
        Assert.Equal(["app", "desk"], vm.DisplayEntitlementItems.Select(i => i.Id));

        server.SetFavoriteList(["desk", "app"]);
        vm.IsFavoriteView = true;
        Assert.Equal(["desk", "app"], vm.DisplayEntitlementItems.Select(i => i.Id));

        vm.EntitlementItems.Single(i => i.Id == "desk").IsFavorite = false;
        var saved = new Preference(dir);
        saved.Load();
        Assert.Equal(["app"], saved.GetServer(server.Uri).Favorites);
    }

    [Fact]
    public void J22_launch_uses_the_protocol_and_layout_chosen_in_the_items_menu()
    {
        var item = Item("desk");
        item.SetProtocolCommand.Execute(RemoteProtocol.RDP);
        item.SetDesktopLayoutCommand.Execute(DesktopLayout.WINDOW_LARGE);
        seen.Clear();

        item.LaunchCommand.Execute();

        Assert.Equal(["SessionLaunching", "SessionConnected"], Names);
        Assert.False(server.LookupSession("desk").IsFullscreen);
        Assert.Equal("RDP", server.Connection!.Sessions.Single().Protocol);
        Assert.Equal("desk", server.LastUsedDesktop);

        server.Disconnect(false);
        Assert.Empty(server.Sessions);
        Assert.Equal("SessionDisconnected", Names.Last());
    }

    // A launch by name (command line, kiosk) of the open desktop: the SDK's error, a protocol switch, an unknown name.
    [Theory]
    [InlineData("Office Desktop", "lost", "LaunchFailed")]
    [InlineData("Office Desktop", "RDP", "SwitchProtocol")]
    [InlineData("Nowhere", "", "EntitlementNotFound")]
    public void A_launch_that_cannot_connect_says_why(string name, string change, string expected)
    {
        events.GetEvent<EntitlementNotFoundEvent>().Subscribe(() => seen.Add(("EntitlementNotFound", null)));
        Item("desk").LaunchCommand.Execute();
        if (change == "lost")
        {
            server.Connection!.Disconnect();
        }
        else if (change == "RDP")
        {
            Item("desk").SetProtocolCommand.Execute(RemoteProtocol.RDP);
        }
        seen.Clear();

        service.RequestEntitlementAction(new EntitlementLaunchRequest(service) { Entitlement = name });

        Assert.Equal(expected, Names.Last());
        Assert.Single(server.Sessions);
    }

    // The item's Reset asks for confirmation (MainAppService, WPF); confirmed, it calls the server as MainAppService does.
    [Fact]
    public void J23_reset_from_the_items_menu_ends_the_desktop_session()
    {
        events.GetEvent<ResetDesktopRequestEvent>().Subscribe(args => args.Server.ResetDesktop(args.EntitlementId));
        var item = Item("desk");
        item.LaunchCommand.Execute();
        seen.Clear();

        item.ResetCommand.Execute();

        Assert.Equal(["SessionDisconnected"], Names);
        Assert.Null(server.LookupSession("desk"));
        Assert.Empty(server.Connection!.Sessions);
    }

    // A session ended elsewhere is gone here too, with a session error; a refused restart keeps the session.
    [Theory]
    [InlineData("desk", true, false)]
    [InlineData("lab", false, true)]
    public void A_desktop_action_the_server_refuses_is_a_session_error(string id, bool endedElsewhere, bool kept)
    {
        Item(id).LaunchCommand.Execute();
        if (endedElsewhere)
        {
            Elsewhere().Logoff(server.LookupSession(id)!.Id);
        }
        seen.Clear();

        server.RestartDesktop(id);

        Assert.Equal(ErrorTypes.KillSession, Last<ServerGeneralErrorEventArgs>().Kind);
        Assert.Equal(kept, server.LookupSession(id) != null);
    }

    // Idle timeout: the applications are disconnected; Reconnect signs in again and reopens them.
    [Fact]
    public void J25_idle_timeout_then_reconnect_gets_the_applications_back()
    {
        Item("app").LaunchCommand.Execute();
        Item("desk").LaunchCommand.Execute();
        server.CheckTimeouts(loginTime.AddMinutes(11));
        Assert.Equal(["IdleTimeout"], Names.Where(n => n.StartsWith("Idle")));
        Assert.Null(server.LookupSession("app"));
        seen.Clear();

        new ReconnectConfirmViewModel(server).ReconnectToServer.Execute(null);
        Assert.True(Last<IAuthenticationScreen>().IsReAuthentication);
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);

        Assert.Equal(["ServerUnlocking", "ServerAuthenticate", "ServerLoggedIn", "SessionConnected", "EntitlementLoaded"],
                     Names.Where(n => n != "ShortcutsInstallConfirm"));
        Assert.NotNull(server.LookupSession("app"));
        Assert.NotNull(server.LookupSession("desk"));
    }

    // Each countdown warns once, a minute ahead, then times out (idle: 10 minutes, broker session: 60).
    [Fact]
    public void Timeouts_warn_once_then_expire()
    {
        foreach (var minutes in new[] { 8.0, 9.5, 9.6, 10.1, 11, 59.5, 59.6 })
        {
            server.CheckTimeouts(loginTime.AddMinutes(minutes));
        }
        Assert.Equal(["IdleTimeoutWarning", "IdleTimeout", "BrokerSessionTimeoutWarning"], Names.Where(n => n.Contains("Timeout")));
        Assert.Equal(30, Last<IdleTimeoutWarningEventArgs>().PromptTimeBeforeIdleTimeout);
        Assert.Equal(30, Last<BrokerSessionTimeoutWarningEventArgs>().WarningTime);

        server.CheckTimeouts(loginTime.AddMinutes(60.1));
        Assert.Same(server, Last<BrokerTimeoutEventArgs>().Server);
    }

    // Shortcuts are offered after signing in until refused; the plug-in list is ready after ServerLoggedInEvent (on which
    // MainAppService starts FileInstallationService, a WPF-bound class: its wait is checked by the order of the events).
    [Fact]
    public void J26_shortcuts_are_offered_until_refused_and_the_plug_in_list_comes_after_login()
    {
        events.GetEvent<FileInstallInfoAllReadyEvent>().Subscribe(_ => seen.Add(("FileInstallInfoAllReady", null)));
        Assert.Contains("ShortcutsInstallConfirm", Names);
        server.UserConfirmedShortcutsInstall(false);
        seen.Clear();

        server.GetStuffBack();
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);

        Assert.DoesNotContain("ShortcutsInstallConfirm", Names);
        Assert.True(Array.IndexOf(Names, "ServerLoggedIn") < Array.IndexOf(Names, "FileInstallInfoAllReady"));
        Assert.False(server.StartFileInstallation(["none"]));
    }

    // MainAppService.OnSessionConnected (WPF-bound class) calls ServerService.SessionConnected: back to the list, and the
    // desktop hot keys of the server's desktop sessions (HotkeyService reads WPF key codes: a recording one stands in).
    [Fact]
    public void J27_a_connected_desktop_registers_the_desktop_hot_keys()
    {
        var hotKeys = new HotKeys();
        var container = new UnityContainerExtension();
        container.RegisterInstance<IHotKeyService>(hotKeys);
        ContainerLocator.SetContainerExtension(() => container);
        events.GetEvent<SessionConnectedEvent>().Subscribe(session => service.SessionConnected(session.Server));

        Item("app").LaunchCommand.Execute();
        Item("desk").LaunchCommand.Execute();

        Assert.Same(server.LookupSession("desk"), Assert.Single(hotKeys.Registered));
        Assert.Equal(2, Names.Count(n => n == "ShowEntitlements"));
    }

    // J2/J21: a URI handed on to the logged-in client: "browse" selects the desktop it names in the list, else it launches.
    [Theory]
    [InlineData("?action=browse", "EntitlementBrowse")]
    [InlineData("", "SessionConnected")]
    public void A_uri_naming_a_desktop_browses_to_it_or_launches_it(string query, string next)
    {
        Watch<EntitlementBrowseEvent, EntitlementBrowseEventArgs>();

        new ParametricLauncher(null, service, events).Request(ParametricLauncher.Parse([$"evteto-horizon-client://sessions.example.test/Lab%20Desktop{query}"]));

        Assert.Equal(next, Names.Last());
        Assert.Equal("lab", next == "EntitlementBrowse" ? Last<EntitlementBrowseEventArgs>().Entitlement : ((Session)Last<ISession>()).EntitlementId);
    }
}
