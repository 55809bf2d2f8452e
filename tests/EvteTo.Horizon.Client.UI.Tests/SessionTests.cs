using System.IO;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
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
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Properties;
using EvteTo.Horizon.Client.UI.ViewModels;
using EvteTo.Horizon.Client.UI.ViewModels.Settings;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Entitlements and sessions: a view model or service -> Server/ServerService -> the
// SDK stand-in (Data/sessions.json) -> the event the next screen reacts to.
[Collection("Sdk")]
public class SessionTests : SdkTests
{
    private readonly Server server;
    /// <summary>
    /// Taken before the constructor signs in. The timeout checks add minutes to it, with margins of
    /// a few seconds.
    /// </summary>
    private readonly DateTime loginTime = DateTime.UtcNow;

    public SessionTests() : base("sessions.json")
    {
        // Watched before the sign-in below, so that its events, such as ShortcutsInstallConfirm,
        // are recorded.
        Watch<SessionLaunchingEvent, SessionLaunchingEventArgs>(); Watch<SessionConnectedEvent, ISession>();
        Watch<LaunchFailedEvent, LaunchFailedEventArgs>(); Watch<SwitchProtocolEvent, SwitchProtocolEventArgs>();
        Watch<SessionDisconnectedEvent, SessionDisconnectedEventArgs>(); Watch<ServerGeneralErrorEvent, ServerGeneralErrorEventArgs>();
        Watch<IdleTimeoutWarningEvent, IdleTimeoutWarningEventArgs>(); Watch<IdleTimeoutEvent, IServer>();
        Watch<BrokerSessionTimeoutWarningEvent, BrokerSessionTimeoutWarningEventArgs>(); Watch<BrokerTimeoutEvent, BrokerTimeoutEventArgs>();
        Watch<ShortcutsInstallConfirmEvent, IServer>(); Watch<ServerAuthenticateEvent, IAuthenticationScreen>(); Watch<ServerUnlockingEvent, IServer>();
        Watch<EntitlementRefreshEvent, IServer>(); Watch<EntitlementLoadedEvent, IServer>(); Watch<ServerLoggedInEvent, IServer>(); Watch<ShowEntitlementsEvent, IServer>();
        Watch<EntitlementLaunchCancelledEvent, IServer>();
        server = (Server)service.Resolve(new Uri("https://sessions.example.test/"));
        service.RequestConnect(new ServerConnectRequest(server, service));
        // Every test starts signed in with this account of sessions.json.
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);
    }

    // Another client of the same user (sessions opened or ended there).
    private static BrokerConnection Elsewhere()
    {
        // A second connection to the same server, so that sessions it opens or ends belong to the
        // same user as this client's.
        var other = HorizonClient.Current().Connect("sessions.example.test");
        other.Submit("WindowsPassword", new Dictionary<string, string> { ["username"] = "dana", ["password"] = "Sample#1" });
        return other;
    }

    private EntitlementItem Item(string id) =>
        new(server.LookupEntitlement(id), server, service, events, null, policies, NullLogger.Instance, null);

    /// <summary>
    /// Throws when the session is not open.
    /// </summary>
    private BrokerSession Remote(string id) => ((Session)server.LookupSession(id)!).Remote;

    private void SignInAgain()
    {
        service.RequestConnect(new ServerConnectRequest(server, service));
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);
    }

    // Hooks a key as HotkeyService does (its key codes come from WPF) and records the keys it is told of.
    private sealed class HotKeys : IHotKeyService
    {
        public List<ISession> Registered { get; } = new();
        public List<(object, uint, uint)> Pressed { get; } = new();
        public void RegisterDesktopHotKeys(ISession session)
        {
            Registered.Add(session);
            // Hooks one key, the one that should reach Pressed. The test also presses another key,
            // which is not hooked.
            session.AddHookedHotKey(0x7B, 2);
        }
        public void RegisterGrabDesktopHotKey(nint windowPtr) { }
        public void UnregisterGrabDesktopHotKey(nint windowPtr) { }
        public void HotKeyPressed(object sender, uint key, uint modifier) => Pressed.Add((sender, key, modifier));
    }

    [Fact]
    public void Entitlement_list_shows_the_servers_items_offers_to_reopen_applications_and_refreshes()
    {
        // An application opened elsewhere is what makes the list offer the resumption prompt.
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

        // Cleared so that only the refresh's events are compared.
        seen.Clear();
        vm.RefreshEntitlementsCommand.Execute();
        Assert.Equal(["EntitlementRefresh", "EntitlementLoaded"], Names);
    }

    // The list visited with no server: a server's icons ready afterwards are not its business.
    [Fact]
    public void Entitlement_list_without_a_server_lets_a_server_s_icons_pass()
    {
        var vm = new EntitlementsViewModel(null, service, null, events, null, preference, policies, NullLogger.Instance, null, null, null, null);
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters()));
        events.GetEvent<EntitlementIconsReadyEvent>().SynchronizationContext = null;

        // With no server navigated to, the icons this refresh readies must leave the list empty.
        server.RequestRefreshLaunchItemList(true);

        Assert.Empty(vm.EntitlementItems);
    }

    // The favourites view orders by the server's favourite list (the item menu appends, the drop handler's action reorders:
    // FavoriteDropHandler itself takes a WPF IDropInfo, so its action is called as it calls it), kept in the preference.
    [Fact]
    public void Favourites_follow_the_order_of_the_saved_favourite_list()
    {
        var vm = new EntitlementsViewModel(null, service, null, events, null, preference, policies, NullLogger.Instance, null, null, null, null);
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "server", server } }));
        // Marked in this order, so the appended favourites read app, then desk.
        vm.EntitlementItems.Single(i => i.Id == "app").IsFavorite = true;
        vm.EntitlementItems.Single(i => i.Id == "desk").IsFavorite = true;

        vm.IsFavoriteView = true;
        Assert.Equal(["app", "desk"], vm.DisplayEntitlementItems.Select(i => i.Id));

        server.SetFavoriteList(["desk", "app"]);
        // Set again although it is already true, so the view is rebuilt from the new list.
        vm.IsFavoriteView = true;
        Assert.Equal(["desk", "app"], vm.DisplayEntitlementItems.Select(i => i.Id));

        vm.EntitlementItems.Single(i => i.Id == "desk").IsFavorite = false;
        // A separate Preference loaded from the folder shows that the change was saved to disk.
        var saved = new Preference(dir);
        saved.Load();
        Assert.Equal(["app"], saved.GetServer(server.Uri).Favorites);
    }

    [Fact]
    public void Launch_uses_the_protocol_and_layout_chosen_in_the_items_menu()
    {
        var item = Item("desk");
        item.SetProtocolCommand.Execute(RemoteProtocol.RDP);
        item.SetDesktopLayoutCommand.Execute(DesktopLayout.WINDOW_LARGE);
        seen.Clear();

        item.LaunchCommand.Execute();

        Assert.Equal(["SessionLaunching", "SessionConnected"], Names);
        // WINDOW_LARGE is a windowed layout, so the session is not full screen.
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
        // This event carries no payload, so Watch cannot record it and it is added by hand.
        events.GetEvent<EntitlementNotFoundEvent>().Subscribe(() => seen.Add(("EntitlementNotFound", null)));
        // The desktop is open first, so the launch by name meets an open desktop.
        Item("desk").LaunchCommand.Execute();
        // "lost" drops the SDK connection, giving the SDK's error. "RDP" picks a protocol other
        // than the open session's, giving a protocol switch.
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

        // SessionLaunching is left out, so that only the outcome is compared.
        Assert.Equal(expected, string.Join(" ", Names.Where(n => n != "SessionLaunching")));
        // In every row the desktop opened above stays the only session.
        Assert.Single(server.Sessions);
    }

    // The item's Reset asks for confirmation (MainAppService, WPF); confirmed, it calls the server as MainAppService does.
    [Fact]
    public void Reset_from_the_items_menu_ends_the_desktop_session()
    {
        // Stands in for the confirmation that MainAppService asks for, already accepted.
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

        // Both rows give this kind: the ended desktop and the refused restart.
        Assert.Equal(ErrorTypes.KillSession, Last<ServerGeneralErrorEventArgs>().Kind);
        Assert.Equal(kept, server.LookupSession(id) != null);
    }

    // Idle timeout: the applications are disconnected; Reconnect signs in again and reopens them. The desktops stay open,
    // the one the server logs off after disconnection too.
    [Fact]
    public void Idle_timeout_then_reconnect_gets_the_applications_back()
    {
        Item("app").LaunchCommand.Execute();
        Item("desk").LaunchCommand.Execute();
        Item("lab").LaunchCommand.Execute();
        // At 11 minutes the single check is past the 10-minute idle timeout, so the warning (due
        // in the minute before it) is skipped and the timeout comes alone.
        server.CheckTimeouts(loginTime.AddMinutes(11));
        Assert.Equal(["IdleTimeout"], Names.Where(n => n.StartsWith("Idle")));
        Assert.Null(server.LookupSession("app"));
        seen.Clear();

        new ReconnectConfirmViewModel(server).ReconnectToServer.Execute(null);
        Assert.True(Last<IAuthenticationScreen>().IsReAuthentication);
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);

        // Whether shortcuts are offered again is not what this test checks.
        Assert.Equal(["ServerUnlocking", "ServerAuthenticate", "ServerLoggedIn", "SessionConnected", "EntitlementLoaded"],
                     Names.Where(n => n != "ShortcutsInstallConfirm"));
        Assert.NotNull(server.LookupSession("app"));
        Assert.NotNull(server.LookupSession("desk"));
        Assert.NotNull(server.LookupSession("lab"));
    }

    // The countdowns wait while a re-authentication is pending; cancelled, its timer still runs and the broker timeout comes.
    [Fact]
    public void The_countdowns_go_on_after_a_cancelled_reauthentication()
    {
        // A private field of Server, read only to show that the timer survives the cancel.
        var timer = typeof(Server).GetField("timeoutTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        new ReconnectConfirmViewModel(server).ReconnectToServer.Execute(null);
        // While the re-authentication is pending, this check must raise nothing. The assertion
        // below sees a single broker event, from the second check.
        server.CheckTimeouts(loginTime.AddMinutes(61));
        server.CancelLogin(true);
        Assert.NotNull(timer.GetValue(server));

        server.CheckTimeouts(loginTime.AddMinutes(61));
        Assert.Equal(["BrokerTimeout"], Names.Where(n => n.StartsWith("Broker")));
    }

    // A request after the idle warning restarts the countdown, whose last minute warns again before the timeout.
    [Fact]
    public void The_idle_warning_comes_again_after_a_request_restarts_the_countdown()
    {
        server.CheckTimeouts(loginTime.AddMinutes(9.5));
        server.RequestRefreshLaunchItemList(true);
        // Taken after the request, so the offsets below count from no earlier than the restart.
        var restarted = DateTime.UtcNow;

        // 1 minute gives nothing, 9.5 gives the second warning, and 10.1 gives the timeout.
        foreach (var minutes in new[] { 1, 9.5, 10.1 })
        {
            server.CheckTimeouts(restarted.AddMinutes(minutes));
        }

        Assert.Equal(["IdleTimeoutWarning", "IdleTimeoutWarning", "IdleTimeout"], Names.Where(n => n.StartsWith("Idle")));
    }

    // A re-authentication whose new connection cannot be made leaves the signed-in one as it was: cancelled, the client
    // is back on it.
    [Fact]
    public void A_reauthentication_that_cannot_connect_keeps_the_signed_in_connection()
    {
        // A file the test never writes. After Reload, the new connection for the re-authentication
        // cannot be made.
        Environment.SetEnvironmentVariable("HORIZON_SDK_DATA", Path.Combine(dir, "no-servers.json"));
        HorizonClient.Current().Reload();

        new ReconnectConfirmViewModel(server).ReconnectToServer.Execute(null);
        server.CancelLogin(true);

        // A null Connection makes this null, which Assert.True treats as a failure.
        Assert.True(server.Connection?.IsLoggedIn);
    }

    // Each countdown warns once, a minute ahead, then times out (idle: 10 minutes, broker session: 60).
    [Fact]
    public void Timeouts_warn_once_then_expire()
    {
        // 8.0 gives nothing, 9.5 the idle warning, 9.6 no second warning, 10.1 the idle timeout,
        // 11 nothing more, 59.5 the broker warning, and 59.6 no second warning.
        foreach (var minutes in new[] { 8.0, 9.5, 9.6, 10.1, 11, 59.5, 59.6 })
        {
            server.CheckTimeouts(loginTime.AddMinutes(minutes));
        }
        Assert.Equal(["IdleTimeoutWarning", "IdleTimeout", "BrokerSessionTimeoutWarning"], Names.Where(n => n.Contains("Timeout")));
        Assert.Equal(30, Last<IdleTimeoutWarningEventArgs>().PromptTimeBeforeIdleTimeout);
        Assert.Equal(30, Last<BrokerSessionTimeoutWarningEventArgs>().WarningTime);

        // 60.1 is past the 60-minute broker session.
        server.CheckTimeouts(loginTime.AddMinutes(60.1));
        Assert.Same(server, Last<BrokerTimeoutEventArgs>().Server);
    }

    // Shortcuts are offered after signing in until refused; the plug-in list is ready after ServerLoggedInEvent (on which
    // MainAppService starts FileInstallationService, a WPF-bound class: its wait is checked by the order of the events).
    [Fact]
    public void Shortcuts_are_offered_until_refused_and_the_plug_in_list_comes_after_login()
    {
        // No payload, so it is recorded by hand.
        events.GetEvent<FileInstallInfoAllReadyEvent>().Subscribe(_ => seen.Add(("FileInstallInfoAllReady", null)));
        // The offer comes from the constructor's sign-in.
        Assert.Contains("ShortcutsInstallConfirm", Names);
        server.UserConfirmedShortcutsInstall(false);
        seen.Clear();

        server.GetStuffBack();
        // Expected to fail while the sign-in below has not yet been made.
        Assert.False(server.StartFileInstallation(["scan"]));
        server.SubmitWindowsPassword("dana", Secret("Sample#1"), null);

        Assert.DoesNotContain("ShortcutsInstallConfirm", Names);
        Assert.True(Array.IndexOf(Names, "ServerLoggedIn") < Array.IndexOf(Names, "FileInstallInfoAllReady"));
        // An id the server does not list.
        Assert.False(server.StartFileInstallation(["none"]));
    }

    // MainAppService.OnSessionConnected (WPF-bound class) calls ServerService.SessionConnected: back to the list, and the
    // desktop hot keys of each desktop session once (HotkeyService reads WPF key codes: a recording one stands in). A
    // hooked key pressed in a desktop reaches the service; the grab hot key brings back the desktop launched last.
    [Fact]
    public void Each_desktop_hooks_the_hot_keys_once_and_they_reach_the_hot_key_service()
    {
        var hotKeys = new HotKeys();
        var container = new UnityContainerExtension();
        container.RegisterInstance<IHotKeyService>(hotKeys);
        // The process-wide container, which the tests share one at a time.
        ContainerLocator.SetContainerExtension(() => container);
        // Stands in for MainAppService.OnSessionConnected.
        events.GetEvent<SessionConnectedEvent>().Subscribe(session => service.SessionConnected(session.Server));

        Item("app").LaunchCommand.Execute();
        Item("desk").LaunchCommand.Execute();
        Item("lab").LaunchCommand.Execute();

        // The application session is not registered. Each desktop is registered once, in launch
        // order.
        Assert.Equal([server.LookupSession("desk"), server.LookupSession("lab")], hotKeys.Registered);
        // One for each launch, the application's included.
        Assert.Equal(3, Names.Count(n => n == "ShowEntitlements"));
        // Not hooked, so it is not reported to the hot key service.
        Assert.False(Remote("lab").Press(0x7A, 2));
        Assert.True(Remote("lab").Press(0x7B, 2));
        Assert.Equal([(server.LookupSession("lab"), 0x7Bu, 2u)], hotKeys.Pressed);

        // Minimized first, so the grab has to restore it. lab is the desktop launched last.
        server.LookupSession("lab").Minimize();
        service.GrabLastLaunchedDesktop();
        Assert.Equal((true, true, false), (Remote("lab").Foreground, Remote("lab").Grabbed, Remote("lab").Minimized));
    }

    // A URI handed on to the logged-in client: "browse" selects the desktop it names in the list, else it launches.
    [Theory]
    [InlineData("?action=browse", "EntitlementBrowse")]
    [InlineData("", "SessionConnected")]
    public void A_uri_naming_a_desktop_browses_to_it_or_launches_it(string query, string next)
    {
        Watch<EntitlementBrowseEvent, EntitlementBrowseEventArgs>();

        // %20 becomes a space, so the name is "Lab Desktop", whose id is "lab".
        new ParametricLauncher(null, service, events).Request(ParametricLauncher.Parse([$"evteto-horizon-client://sessions.example.test/Lab%20Desktop{query}"]));

        Assert.Equal(next, Names.Last());
        Assert.Equal("lab", next == "EntitlementBrowse" ? Last<EntitlementBrowseEventArgs>().Entitlement : ((Session)Last<ISession>()).EntitlementId);
    }

    // "Not now" on the resumption prompt holds on later visits of the list, until the next sign-in.
    [Fact]
    public void Not_now_on_the_resumption_prompt_holds_until_the_next_sign_in()
    {
        // An application open elsewhere brings up the resumption prompt.
        Elsewhere().Launch("app", null);
        var vm = new EntitlementsViewModel(null, service, null, events, null, preference, policies, NullLogger.Instance, null,
                                           SettingsTests.Fake<IFileInstallationService>.Of(), null, null);
        // Each visit uses the same view model, as when navigating back to the list.
        var visit = () => vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "server", server } }));
        visit();
        vm.CancelAppResumptionCommand.Execute();
        visit();
        Assert.False(vm.IsShowResumptionPrompt);

        // Signing out and in again clears the "Not now".
        server.Disconnect(false);
        SignInAgain();
        visit();
        Assert.True(vm.IsShowResumptionPrompt);
    }

    // A desktop without a protocol of its own launches with the one its menu checks (the application page's choice is
    // not it), with the saved resolution, DPI and monitors.
    [Fact]
    public void Launch_uses_the_protocol_the_menu_shows_and_the_saved_display_settings()
    {
        // The application page's choice, which the desktop's launch must not take.
        server.GlobalPreferredProtocol = RemoteProtocol.RDP;
        // The saved 1920 by 1080, DPI 120 and monitor 1 should reach the remote display unchanged.
        var saved = server.ServerPreference.GetDesktop("desk");
        (saved.ResolutionWidth, saved.ResolutionHeight, saved.RemoteSystemDPI, saved.SelectedMonitors) = (1920, 1080, 120, [1]);
        var item = Item("desk");

        item.LaunchCommand.Execute();

        Assert.True(item.IsBlastChecked);
        Assert.Equal("BLAST", Remote("desk").Protocol);
        var d = Remote("desk").Display;
        // No layout was chosen for desk here, and the launch is full screen.
        Assert.Equal(("FULLSCREEN", 1920, 120, 1), (d.Layout, d.ResolutionWidth, d.Dpi, d.Monitors.Single()));
    }

    // The logged-out screen after a broker timeout (MainAppService, WPF) calls ServerService.LoggedOut: it logs out as a
    // log-out does, ServerLoggingOutEvent first (on which MainAppService stops FileInstallationService).
    [Fact]
    public void A_broker_timeout_logs_out_as_a_log_out_does()
    {
        Watch<ServerLoggingOutEvent, IServer>(); Watch<ServerLoggedOutEvent, IServer>();
        // 61 minutes is past the 60-minute broker session.
        server.CheckTimeouts(loginTime.AddMinutes(61));
        var timedOut = Last<BrokerTimeoutEventArgs>().Server;
        seen.Clear();

        service.LoggedOut(timedOut);

        Assert.Equal(["ServerLoggingOut", "ServerLoggedOut"], Names);
    }

    // The plug-in files come from the server; the list is ready after the posted login handlers (as on the UI thread,
    // where MainAppService starts FileInstallationService in one), and installing brings the files up to date.
    [Fact]
    public void Plug_in_files_are_ready_after_the_login_handlers_and_installing_brings_them_up_to_date()
    {
        // Signed out first, so that the sign-in below happens under the UI queue.
        server.Disconnect(false);
        var ui = new UiQueue();
        // UIThread subscriptions to these two events post to ui instead of running at once.
        events.GetEvent<ServerLoggedInEvent>().SynchronizationContext = events.GetEvent<FileInstallInfoAllReadyEvent>().SynchronizationContext = ui;
        IList<IInstallationFileInfo>? files = null;
        // The list handler is subscribed only when the posted login handler runs. A list published
        // before ui.Run would be missed, and files would stay null.
        events.GetEvent<ServerLoggedInEvent>().Subscribe(s => events.GetEvent<FileInstallInfoAllReadyEvent>()
            .Subscribe(_ => files = s.GetInstallationFileInfo(), ThreadOption.UIThread), ThreadOption.UIThread);
        // Whatever the sign-in posts to the current context is queued behind the login handlers.
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            SignInAgain();
        }
        finally
        {
            // Restored even on failure, so that later code on this thread does not post to a queue
            // that nobody runs.
            SynchronizationContext.SetSynchronizationContext(null);
        }
        ui.Run();

        // scan is out of date and print is up to date before installing.
        Assert.Equal([("scan", (bool?)false), ("print", true)], files!.Select(f => (f.Id, f.UpToDate)));
        Assert.True(server.StartFileInstallation(["scan"]));
        Assert.All(server.GetInstallationFileInfo(), f => Assert.True(f.UpToDate));
    }

    // The desktop and application pages' changes reach the open sessions (the SDK's remote displays), and the USB page
    // lists the open application session.
    [Fact]
    public void What_the_settings_pages_change_reaches_the_open_sessions()
    {
        Item("desk").LaunchCommand.Execute();
        Item("app").LaunchCommand.Execute();
        var localizer = new SettingsTests.Localizer();
        var monitors = SettingsTests.Fake<IMonitorService>.Of();
        var page = new DesktopSettingViewModel(server.LookupEntitlement("desk"), null, server.ServerPreference.GetDesktop("desk"), null,
                                               localizer, events, monitors, policies, server);

        // Scaling 150 gives DPI 144, that is 96 × 1.5.
        page.Resolution = page.Resolutions.Single(r => r.Width == 1280 && r.Height == 720);
        page.Scaling = page.Scalings.Single(s => s.Scaling == 150);
        page.LocalIMEEnabled = page.AutoSyncToggleKeys = true;
        // Set on the saved preference directly, not through the page.
        server.ServerPreference.GetDesktop("desk").SelectedMonitors = [1];
        page.SelectedDesktopLayout = page.DesktopLayouts.First(l => l.DesktoLayout == DesktopLayout.WINDOW_LARGE);
        // Applied to the open application session by ApplyDisplaySettingCommand below.
        preference.AppSelectedMonitors = [0, 1];
        new ApplicationSettingViewModel(preference, policies, server.ServerPreference, localizer, null, events, monitors, server).ApplyDisplaySettingCommand.Execute();

        var desk = Remote("desk");
        Assert.Equal(("WINDOW_LARGE", 1280, 144, 1), (desk.Display.Layout, desk.Display.ResolutionWidth, desk.Display.Dpi, desk.Display.Monitors.Single()));
        Assert.Equal((true, 7, false), (desk.LocalIME, desk.ToggleKeySync, server.LookupSession("desk").IsFullscreen));
        Assert.Equal([0, 1], Remote("app").Display.Monitors);
        // Listed in launch order.
        Assert.Equal(["desk", "app"], new SessionsViewModel(null, policies, null, NullLogger.Instance, localizer, server).Sessions.Select(s => ((Session)s.Session).EntitlementId));
    }

    // The multi-launch page offers the server's multi-launch application with its icon and keeps its choice per farm;
    // the file association switch registers the application's file types through the SDK, and removes them; signed out,
    // it keeps the choice only.
    [Fact]
    public void Multi_launch_icons_and_file_associations_come_from_the_server()
    {
        var item = Assert.IsType<MultiLaunchItemViewModel>(Assert.Single(new MultiLaunchSettingViewModel(null, null, server, preference, server.ServerPreference).MultiLaunchEntitlements));
        Assert.True(File.Exists(item.Image));
        item.IsMultiLaunchModeOn = true;
        // The choice is kept under the farm, farm-1, not under the application alone.
        Assert.True(new Preference(dir).GetServer(server.Uri).GetFarm("farm-1").GetMultiSessionEnabled("app"));

        var page = new ApplicationSettingViewModel(preference, policies, server.ServerPreference, new SettingsTests.Localizer(), null, events, null, server);
        page.IsFileAssociationEnabled = true;
        // The application's file type is registered with the SDK.
        Assert.Equal("app", HorizonClient.Current().FileAssociations[".txt"]);
        page.IsFileAssociationEnabled = false;
        Assert.Empty(HorizonClient.Current().FileAssociations);

        // Signed out, the switch only saves the choice and registers nothing.
        server.Disconnect(false);
        page.IsFileAssociationEnabled = true;
        Assert.True(server.ServerPreference.IsFileRedirEnabled);
        Assert.Empty(HorizonClient.Current().FileAssociations);
    }

    // The applications page of a server that offers no application protocol opens with none chosen.
    [Fact]
    public void Application_settings_of_a_server_with_no_application_protocol_choose_none()
    {
        // A server this test never signs in to.
        var other = service.Resolve(new Uri("https://elsewhere.example.test/"));

        Assert.Null(new ApplicationSettingViewModel(preference, policies, other.ServerPreference, null, null, events, null, other).SelectedProtocol);
    }

    // "Connect at start" on a desktop's page is saved, and that desktop is launched after the next sign-in.
    [Fact]
    public void A_desktop_set_to_connect_at_start_is_launched_after_signing_in()
    {
        var localizer = new SettingsTests.Localizer();
        new DesktopSettingViewModel(server.LookupEntitlement("lab"), null, server.ServerPreference.GetDesktop("lab"), null, localizer, events,
                                    null, policies, server).AutoConectToThisDesktop = true;
        server.Disconnect(false);
        seen.Clear();

        SignInAgain();

        // The saved desktop launches between the login and the entitlement list.
        Assert.Equal(["ServerLoggedIn", "SessionLaunching", "SessionConnected", "EntitlementLoaded"], Names.Where(n => n is not ("ServerAuthenticate" or "ShortcutsInstallConfirm")));
        // A separate Preference shows that the setting was saved to disk.
        Assert.True(new Preference(dir).GetServer(server.Uri).GetDesktop("lab").IsAutoConnect);
    }

    // The log-out confirmation says which sessions the server will log off (those of a desktop it logs off on disconnect).
    [Theory]
    [InlineData("lab", nameof(Resources.ServerLogOffConfirmWithSessionToForceLogoff_Text))]
    [InlineData("desk", nameof(Resources.ServerLogOffConfirmWithSessionConnected_Text))]
    public void The_log_out_text_names_sessions_the_server_logs_off(string open, string text)
    {
        // lab is the desktop the server logs off on disconnection, and desk is one it keeps.
        Item(open).LaunchCommand.Execute();

        Assert.Equal(Resources.ResourceManager.GetString(text), new ServerLogOffConfirmViewModel(server).ServerLogOffConfirmText);
    }

    // Logging out, the server logs off those sessions; the others stay open.
    [Fact]
    public void Logging_out_the_server_logs_off_the_sessions_it_logs_off_after_disconnection()
    {
        Item("lab").LaunchCommand.Execute();
        Item("desk").LaunchCommand.Execute();

        server.Disconnect(false);
        SignInAgain();

        // After signing in again only desk is left on the SDK side, because the log-out logged lab
        // off.
        Assert.Equal(["desk"], server.Connection!.Sessions.Select(s => s.EntitlementId));
    }
}
