/*
 * Drives the sign-in flow end to end: each test builds the view models a screen would use, gives
 * them navigation parameters, runs their commands, and checks the server's state and the ordered
 * names of the events raised. The constructor subscribes to the connection and authentication
 * events. Connect and LogIn bring a server to its first screen or to a signed-in state and then
 * clear what was recorded, so a later Names assertion covers only what the step under test raised.
 * The payload that Last<T> returns is passed on as the next view model's navigation parameter,
 * which chains one screen to the next.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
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

// Servers, connecting and signing in: a view model's command -> ServerService/Server ->
// the SDK stand-in (Data/servers.json) -> the event the next screen reacts to.
[Collection("Sdk")]
public class SignInTests : SdkTests
{
    public SignInTests() : base("servers.json")
    {
        // Startup runs before the watches below are added, so anything it raises is not recorded.
        // Tests that change preference.CertificateVerification call Startup again so that the new
        // mode applies to their connection.
        service.Startup();
        // Each Watch adds an event type to the record. Other events, such as SmartCardRemovedEvent
        // or NotInComplianceErrorEvent, are watched only by the tests that expect them, so they
        // never show up in the other tests' Names.
        Watch<ServerConnectingEvent, IServer>(); Watch<ServerCertificateErrorEvent, ServerCertificateErrorEventArgs>();
        Watch<ServerAuthenticateEvent, IAuthenticationScreen>(); Watch<ServerAuthenticationFailedEvent, ServerAuthenticationFailedEventArgs>();
        Watch<ServerConnetionFailedEvent, ConnectionFailedEventArgs>(); Watch<ServerLoggedInEvent, IServer>();
        Watch<EntitlementLoadedEvent, IServer>(); Watch<ServerLoggingOutEvent, IServer>(); Watch<ServerLoggedOutEvent, IServer>();
        Watch<ServerDisconnectRequestEvent, ServerDisconnectRequestEventArgs>(); Watch<ServerReAuthCanceledEvent, IServer>();
    }

    /// <summary>
    /// Builds the NavigationContext that a region would pass to OnNavigatedTo or OnNavigatedFrom.
    /// The navigation service and URI are null because the view models here read only the
    /// parameters. Nav() with no pairs gives empty parameters.
    /// </summary>
    private static NavigationContext Nav(params (string Key, object Value)[] parameters)
    {
        var p = new NavigationParameters();
        foreach (var (key, value) in parameters) p.Add(key, value);
        return new NavigationContext(null, null, p);
    }

    // Connects and returns the first screen asked for (the events seen so far are dropped).
    private IAuthenticationScreen Connect(string host)
    {
        // The first authentication screen has already been raised when RequestConnect returns,
        // since Last reads it straight afterwards.
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri($"https://{host}/")), service));
        var screen = Last<IAuthenticationScreen>();
        // The screen keeps its Server, which callers use to drive the sign-in further. Clearing
        // here makes their Names assertions start from their own next action.
        seen.Clear();
        return screen;
    }

    private void AssertLoggedIn(IServer server, string user)
    {
        // Any leading ServerConnecting entries are ignored. After them the sign-in must raise
        // exactly ServerLoggedIn and then EntitlementLoaded, with nothing else in between or
        // after.
        Assert.Equal(["ServerLoggedIn", "EntitlementLoaded"], Names.SkipWhile(n => n == "ServerConnecting"));
        Assert.True(server.IsLoggedIn);
        Assert.Equal(user, server.SignedInUserName);
    }

    [Fact]
    public void Server_list_connects_deletes_marks_auto_connect_and_forgets_the_account()
    {
        // AnonymousPrompt is set to false first, so the assertion below shows that
        // WipeUnauthenticatedAccountCommand set it back to true.
        var server = service.Resolve(new Uri("https://pwd.example.test/"));
        server.ServerPreference.AnonymousPrompt = false;
        var vm = new ServersViewModel(service, preference, events);
        // Navigating with no parameters fills Items with the saved server first and the add entry
        // after it, as the two type checks show.
        vm.OnNavigatedTo(Nav());
        var item = Assert.IsType<ServerItem>(vm.Items[0]);
        Assert.IsType<AddServerItem>(vm.Items[1]);

        // Marking the item as auto-connect writes the server's Uri to
        // preference.AutoConnectServer.
        item.IsAutoConnectServer = true;
        item.WipeUnauthenticatedAccountCommand.Execute();
        // Connecting from the list raises ServerConnecting and then ServerAuthenticate with the
        // disclaimer, which is this host's first screen.
        item.ConnectCommand.Execute();

        Assert.Equal(server.Uri, preference.AutoConnectServer);
        Assert.True(server.ServerPreference.AnonymousPrompt);
        Assert.Equal(["ServerConnecting", "ServerAuthenticate"], Names);
        Assert.Equal("Disclaimer", Last<IAuthenticationScreen>().Name);

        // Deleting the only server leaves just the add entry in Items and also empties
        // preference.Servers.
        vm.DeleteCommand.Execute(item);
        Assert.IsType<AddServerItem>(Assert.Single(vm.Items));
        Assert.Empty(preference.Servers);
    }

    [Fact]
    public void New_server_connects_to_the_address_entered_or_cancels_back_to_the_list()
    {
        var vm = new NewServerViewModel(service, events);
        var cancelled = 0;
        events.GetEvent<NewServerCancelledEvent>().Subscribe(() => cancelled++);
        vm.OnNavigatedTo(Nav());
        // While no address has been entered, ConnectCommand is disabled. The cast reaches the
        // ICommand CanExecute(object) member.
        Assert.False(((ICommand)vm.ConnectCommand).CanExecute(null));

        // The bare host name becomes an https URI with a trailing slash and is saved to
        // preference.Servers. This host opens on the SecurID passcode screen.
        vm.Address = "rsa.example.test";
        vm.ConnectCommand.Execute();
        // Cancel is counted through NewServerCancelledEvent, so cancelled ends at 1.
        vm.CancelCommand.Execute();

        Assert.Equal("SecurIdPasscode", Last<IAuthenticationScreen>().Name);
        Assert.Equal(new Uri("https://rsa.example.test/"), Assert.Single(preference.Servers).Uri);
        Assert.Equal(1, cancelled);
    }

    [Fact]
    public void Connecting_cancel_and_a_general_error_while_connecting()
    {
        var server = Connect("pwd.example.test").Server;
        var vm = new ConnectingViewModel(events, service);
        vm.OnNavigatedTo(Nav(("server", server)));

        // The assert requires Hook to report that the error was taken over. The connecting view
        // model then raises a connection failure whose Error is the message text, "broken".
        Assert.True(events.GetEvent<ServerGeneralErrorEvent>().Hook(new ServerGeneralErrorEventArgs { Server = server, Message = "broken" }));
        Assert.Equal("broken", Last<ConnectionFailedEventArgs>().Error);
        // Cancel logs the server out and clears service.Current. OnNavigatedFrom follows, as a
        // region would call it when leaving the screen.
        vm.CancelCommand.Execute();
        vm.OnNavigatedFrom(Nav());

        Assert.Equal(["ServerConnetionFailed", "ServerLoggedOut"], Names);
        Assert.Null(service.Current);
    }

    [Fact]
    public void Unknown_server_address_fails_to_connect_and_cancel_returns_to_the_list()
    {
        var vm = new NewServerViewModel(service, events) { Address = "nowhere.example.test" };
        // No server is known at this address, so the connection fails right after
        // ServerConnecting. Its args feed the failure screen, whose Error names the host.
        vm.ConnectCommand.Execute();
        var args = Last<ConnectionFailedEventArgs>();
        var failed = new ConnectFailedViewModel(NullLogger.Instance, policies);
        failed.OnNavigatedTo(Nav(("args", args)));
        failed.CancelCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerConnetionFailed", "ServerLoggedOut"], Names);
        Assert.Contains("nowhere.example.test", failed.Error);
        Assert.Null(service.Current);
    }

    [Theory]
    [InlineData(CertificateVerifyMode.CertCheckModeWarn, "ServerAuthenticate")]
    [InlineData(CertificateVerifyMode.CertCheckModeNever, "ServerConnetionFailed")]
    public void Certificate_error_continued_goes_on_unless_the_mode_never_connects_to_untrusted_servers(CertificateVerifyMode mode, string next)
    {
        // The mode is set before Startup runs again so that this connection uses it. With Warn,
        // continuing past the certificate error goes on to authentication. With Never, it ends as
        // a connection failure even though CanContinue is true.
        preference.CertificateVerification = mode;
        service.Startup();
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri("https://anon.example.test/")), service));
        var vm = new CertificateErrorViewModel(null, NullLogger.Instance);
        vm.OnNavigatedTo(Nav(("args", Last<ServerCertificateErrorEventArgs>())));
        Assert.True(vm.CanContinue);

        vm.ContinueCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerCertificateError", next], Names);
    }

    // An untrusted root may be continued; a revoked certificate may only be refused.
    [Theory]
    [InlineData("anon.example.test", true)]
    [InlineData("revoked.example.test", false)]
    public void Certificate_error_refused_returns_to_the_list(string host, bool canContinue)
    {
        // Cancel on the certificate screen logs out and clears Current, whether or not continuing
        // was allowed.
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri($"https://{host}/")), service));
        var vm = new CertificateErrorViewModel(null, NullLogger.Instance);
        vm.OnNavigatedTo(Nav(("args", Last<ServerCertificateErrorEventArgs>())));
        Assert.Equal(canContinue, vm.CanContinue);

        vm.CancelCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerCertificateError", "ServerLoggedOut"], Names);
        Assert.Null(service.Current);
    }

    [Fact]
    public void Disclaimer_accepted_goes_to_the_next_screen()
    {
        var vm = new DisclaimerViewModel(null, events);
        vm.OnNavigatedTo(Nav(("screen", Connect("pwd.example.test"))));
        Assert.Equal("Authorized use only.", vm.DisclaimerText);

        // Accepting raises ServerConnecting and ServerAuthenticate again on the same server, now
        // with the Windows password screen.
        vm.AcceptCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerAuthenticate"], Names);
        Assert.Equal("WindowsPassword", Last<IAuthenticationScreen>().Name);
    }

    [Fact]
    public void Cancelled_sign_in_returns_to_the_list()
    {
        var server = Connect("pwd.example.test").Server;

        // Cancelling at the first screen raises only ServerLoggedOut.
        server.CancelLogin(null);

        Assert.Equal(["ServerLoggedOut"], Names);
    }

    [Fact]
    public void Windows_password_then_the_password_change_logs_in()
    {
        var server = Connect("pwd.example.test").Server;
        // ContinueAuthentication moves past the disclaimer to the Windows password screen without
        // its view model.
        server.ContinueAuthentication();
        var vm = new WindowsPasswordAuthViewModel(events, policies);
        vm.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        vm.Username = "bob";
        vm.Password = Secret("Old1!");
        vm.Domain = "EXAMPLE";
        // The record is cleared so that only LoginCommand's events follow. The old password is
        // accepted but must be changed, so the next screen raised is the password change.
        seen.Clear();

        vm.LoginCommand.Execute();
        var change = new WindowsPasswordChangeAuthViewModel(events, policies);
        change.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        // The change screen carries over the user name entered on the first screen.
        Assert.Equal("bob", change.Username);
        change.OldPassword = Secret("Old1!");
        change.NewPassword = Secret("New2!");
        change.ConfirmPassword = Secret("New2!");
        seen.Clear();
        change.LoginCommand.Execute();

        AssertLoggedIn(server, "bob");
        // The domain that was used is remembered in the server's preferences.
        Assert.Equal("EXAMPLE", server.ServerPreference.LastDomain);
    }

    [Theory]
    [InlineData("pwd.example.test", "WindowsPassword")]
    [InlineData("rsa.example.test", "SecurIdPasscode")]
    [InlineData("card.example.test", "SmartCardAuth")]
    public void Wrong_credential_shows_the_screen_again_with_the_error(string host, string name)
    {
        var server = Connect(host).Server;
        // Only rsa.example.test opens directly on its credential screen. The other hosts show the
        // disclaimer first, which ContinueAuthentication passes.
        if (server.Uri.Host != "rsa.example.test") server.ContinueAuthentication();

        // Picks the submit method that matches the screen, and every credential is wrong. For
        // example, card.example.test takes the default branch and gets SmartCardAuth back with a
        // non-empty Error, while the server stays signed out.
        switch (name)
        {
            case "WindowsPassword": server.SubmitWindowsPassword("alice", Secret("wrong"), "EXAMPLE"); break;
            case "SecurIdPasscode": server.SubmitSecurIdPasscode("carol", Secret("000000")); break;
            default: server.SubmitSmartCardPin(null, Secret("0000")); break;
        }

        var screen = Last<IAuthenticationScreen>();
        Assert.Equal(name, screen.Name);
        Assert.False(string.IsNullOrEmpty(screen.Error));
        Assert.False(server.IsLoggedIn);
    }

    [Fact]
    public void Anonymous_login_with_the_chosen_account()
    {
        // Certificate checks are turned off and Startup runs again, so anon.example.test, which
        // raises a certificate error in the other tests, reaches its first screen.
        preference.CertificateVerification = CertificateVerifyMode.CertCheckModeNone;
        service.Startup();
        var screen = Connect("anon.example.test");
        ((Server)screen.Server).ParametricPreference = new ParametricPreference { UnauthenticatedAccessAccount = "" }; // names no account
        var vm = new AnonymousLoginViewModel(events, policies, null);
        vm.OnNavigatedTo(Nav(("screen", screen)));
        // With ParametricPreference naming no account, the view model lists both of the server's
        // anonymous accounts and selects library with no error.
        Assert.Equal(["lobby", "library"], vm.AnonymousAccounts.Select(a => a.UserName));
        Assert.Equal(("library", null), (vm.SelectedAccount.UserName, vm.Error));

        vm.LoginCommand.Execute();

        AssertLoggedIn(screen.Server, "library");
        Assert.True(screen.Server.IsAnonymousAuthenticated);
        // The account that was used is stored as LastAnonymousUser.
        Assert.Equal("library", screen.Server.ServerPreference.LastAnonymousUser);
    }

    [Fact]
    public void Securid_passcode_then_the_next_tokencode_logs_in()
    {
        var vm = new SecurIdPasscodeAuthViewModel(events, policies, null);
        vm.OnNavigatedTo(Nav(("screen", Connect("rsa.example.test"))));
        vm.Username = "carol";
        vm.Passcode = Secret("123456");
        // A correct passcode does not finish the sign-in: the server asks for the next tokencode,
        // whose screen Last returns.
        vm.LoginCommand.Execute();
        var next = new SecurIdNextTokencodeAuthViewModel(null, events);
        next.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        next.NextToken = Secret("654321");
        seen.Clear();

        next.LoginCommand.Execute();

        // Last<IServer> gives the server carried by the sign-in events, since no local variable
        // holds it in this test.
        AssertLoggedIn(Last<IServer>(), "carol");
        // The SecurID user name is remembered separately as LastRSAUser.
        Assert.Equal("carol", Last<IServer>().ServerPreference.LastRSAUser);
    }

    [Fact]
    public void Securid_new_pin_then_wait_logs_in()
    {
        var server = Connect("rsa.example.test").Server;
        // dave's passcode leads to the new PIN screen. After matching PINs are submitted, the
        // server shows SecurIdWait, and Login on that screen completes the sign-in.
        server.SubmitSecurIdPasscode("dave", Secret("111111"));
        var pin = new SecurIdPinChangeAuthViewModel(events, policies);
        pin.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        pin.NewPin = Secret("2468");
        pin.ConfirmPin = Secret("2468");
        pin.LoginCommand.Execute();
        var wait = new SecurIdWaitAuthViewModel(null, events);
        wait.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        Assert.Equal("SecurIdWait", Last<IAuthenticationScreen>().Name);
        seen.Clear();

        wait.LoginCommand.Execute();

        AssertLoggedIn(server, "dave");
    }

    // With the command line's refresh token: the SDK names its holder on the OAuth screen, so the screen continues by
    // itself. OAuthCodeViewModel takes IApplication (WPF types): it is made without its constructor. Its Login opens the
    // browser (AuthenticationEndpointService): not run here.
    [Fact]
    public void Oauth_code_continues_by_itself_with_the_refresh_token_of_the_command_line()
    {
        // Parse turns the command-line switches into a request. Request connects to the server
        // URL, and the OAuth screen it raises names frank as the holder of the refresh token.
        new ParametricLauncher(null, service, events).Request(ParametricLauncher.Parse(["-serverURL", "oauth.example.test", "-userName", "frank", "-refreshToken", "refresh-1"]));
        var screen = Last<IAuthenticationScreen>();
        seen.Clear();
        // GetUninitializedObject skips the constructor, so every field keeps its default. Only
        // eventAggregator is set through reflection, which is enough for OnNavigatedTo here. If
        // that field is renamed, GetField returns null and SetValue throws.
        var vm = (OAuthCodeViewModel)RuntimeHelpers.GetUninitializedObject(typeof(OAuthCodeViewModel));
        typeof(OAuthCodeViewModel).GetField("eventAggregator", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(vm, events);

        // No command is run: OnNavigatedTo alone reads the holder from the screen and finishes the
        // sign-in.
        vm.OnNavigatedTo(Nav(("screen", screen)));

        Assert.Equal("frank", vm.SignedInUser);
        AssertLoggedIn(screen.Server, "frank");
    }

    // The OAuth request that OAuthCodeViewModel.Login makes (the browser it opens is not here): the state it carries.
    private string OAuthRequest(IServer server)
    {
        // Authenticate with the select_account prompt records the request's state on the server,
        // which OAuthState reads back. The null-forgiving operator assumes that state was set.
        new AuthenticationEndpointService(events).Authenticate(server, null, "select_account", null, false, null, null, null);
        return ((Server)server).OAuthState!;
    }

    // The browser's return to the client's URI starts the client again; that later start hands it to the
    // running client over the pipe, whose launcher gives the code to the server waiting if it answers its request.
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public async Task The_oauth_answer_of_a_later_start_signs_in_the_running_client(bool ownRequest, bool loggedIn)
    {
        var server = (Server)Connect("oauth.example.test").Server;
        // With ownRequest, the answer carries the state of the server's own request. Otherwise it
        // carries the literal select_account, which does not match, so the answer is ignored and
        // the server stays signed out.
        var state = ownRequest ? OAuthRequest(server) : "select_account";
        var identity = new ProcessIdentity();
        var handled = new TaskCompletionSource();
        // StartAsync listens for arguments sent by a later start and passes each set to the
        // launcher's Invoke. handled completes once one set has been processed.
        var listening = identity.StartAsync(args =>
        {
            new ParametricLauncher(null, service, events).Invoke(args);
            handled.SetResult();
        });

        // Send passes the custom-scheme URI as a later start would. Its code and state query
        // values reach the waiting server through Invoke.
        ProcessIdentity.Send([$"evteto-horizon-client://oauth.example.test/?code=refresh-1&state={state}"]);
        // WaitAsync bounds the wait to ten seconds and throws TimeoutException if the handler
        // never runs. Stop then ends the listener, so awaiting listening does not hang.
        await handled.Task.WaitAsync(TimeSpan.FromSeconds(10));
        identity.Stop();
        await listening;

        Assert.Equal(loggedIn, server.IsLoggedIn);
    }

    // An OAuth answer that no OAuth screen waits for (again once signed in, or for a server not connected) changes nothing.
    [Fact]
    public void An_oauth_answer_no_screen_waits_for_changes_nothing()
    {
        var launcher = new ParametricLauncher(null, service, events);
        var server = Connect("oauth.example.test").Server;
        var state = OAuthRequest(server);
        // This first answer signs the server in. The record is then cleared, so the two requests
        // below must raise nothing.
        launcher.Request(ParametricLauncher.Parse([$"evteto-horizon-client://oauth.example.test/?code=refresh-1&state={state}"]));
        seen.Clear();

        // The same answer again finds no OAuth screen waiting, and pwd.example.test is not the
        // connected server. Neither request changes anything, and the server stays signed in.
        launcher.Request(ParametricLauncher.Parse([$"evteto-horizon-client://oauth.example.test/?code=refresh-1&state={state}"]));
        launcher.Request(ParametricLauncher.Parse([$"evteto-horizon-client://pwd.example.test/?code=refresh-1&state={state}"]));

        Assert.Empty(Names);
        Assert.True(server.IsLoggedIn);
    }

    [Fact]
    public void Peer_certificate_continued_then_the_smart_card_pin_logs_in_until_the_card_is_removed()
    {
        // Only this test removes the card, so only this test watches SmartCardRemovedEvent.
        Watch<SmartCardRemovedEvent, IServer>();
        var screen = Connect("card.example.test");
        var peer = new PeerCertificateViewModel(null);
        peer.OnNavigatedTo(Nav(("screen", screen)));
        // card.example.test first shows its gateway certificate, a single entry, which may be
        // continued to reach the PIN screen.
        Assert.True(peer.ContinueButtonVisible);
        Assert.Equal("CN=gateway.example.test", Assert.Single(screen.Server.PeerCertificates).Subject);
        peer.ContinueCommand.Execute();
        var card = new SmartCardAuthViewModel(events, policies);
        card.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        Assert.Equal("SmartCardAuth", Last<IAuthenticationScreen>().Name);
        card.Pin = Secret("2468");
        seen.Clear();

        card.LoginCommand.Execute();

        AssertLoggedIn(Last<IServer>(), "erin");
        seen.Clear();
        // Removing the card through the client object raises SmartCardRemoved and no other watched
        // event.
        HorizonClient.Current().RemoveSmartCard();
        Assert.Equal(["SmartCardRemoved"], Names);
    }

    // A deprecated peer certificate shows its warning.
    [Fact]
    public void A_deprecated_peer_certificate_shows_its_warning()
    {
        // The error code is carried under the @peerCertificatesErrorCode key. The screen is built
        // directly rather than by connecting, and the Deprecated code makes the warning text
        // visible.
        var values = new Dictionary<string, object?> { ["@peerCertificatesErrorCode"] = PeerCertificateErrorCode.Deprecated };
        var peer = new PeerCertificateViewModel(null);

        peer.OnNavigatedTo(Nav(("screen", new AuthenticationScreen("PeerCertificate", service.Resolve(new Uri("https://card.example.test/")), values))));

        Assert.True(peer.ErrorTextVisible);
    }

    // The OAuth answer for a locked account ends the sign-in; the authenticating screen's hook takes the error over
    // (MainApplication.OnServerError runs the hooks first).
    [Fact]
    public void A_locked_account_goes_from_authenticating_to_authentication_failed_whose_cancel_returns_to_the_list()
    {
        var server = (Server)Connect("oauth.example.test").Server;
        var state = OAuthRequest(server);
        // OnNavigatedTo on the authenticating view model registers it for the general error that
        // the locked account raises.
        var vm = new AuthenticatingViewModel(events, service, new AuthenticationEndpointService(events));
        vm.OnNavigatedTo(Nav(("server", server)));
        // Does what the application's error handler does: each general error is passed to the
        // hooks, where the authenticating screen takes it over and raises
        // ServerAuthenticationFailed.
        events.GetEvent<ServerGeneralErrorEvent>().Subscribe(e => events.GetEvent<ServerGeneralErrorEvent>().Hook(e));
        // code-2, sent with the request's own state, is the answer for gina's locked account.
        server.SubmitOAuthCode("code-2", state);
        vm.OnNavigatedFrom(Nav());
        var failed = new AuthenticationFailedViewModel(NullLogger.Instance, policies);
        // The failure screen gets the server and the error text from the failed-authentication
        // args, and shows that text as its Error.
        failed.OnNavigatedTo(Nav(("server", server), ("error", Last<ServerAuthenticationFailedEventArgs>().Error)));

        failed.CancelCommand.Execute();

        Assert.Equal(["ServerAuthenticationFailed", "ServerLoggedOut"], Names);
        Assert.Equal("The account gina is locked.", failed.Error);
    }

    [Fact]
    public void A_client_not_in_compliance_is_told_why_and_cancel_returns_to_the_list()
    {
        Watch<NotInComplianceErrorEvent, NotInComplianceErrorEventArgs>();
        // NotInComplianceErrorEvent is watched only in this test. hal's password passes, but the
        // compliance check fails, and the args give the server and message for the error screen.
        Connect("posture.example.test").Server.SubmitWindowsPassword("hal", Secret("Hal#1"), null);
        var args = Last<NotInComplianceErrorEventArgs>();
        var vm = new NotInComplianceErrorViewModel(service, NullLogger.Instance, policies);
        vm.OnNavigatedTo(Nav(("server", args.Server), ("message", args.ErrorMessage)));

        // Cancel logs the server out and clears Current.
        vm.CancelCommand.Execute();

        Assert.Equal(["NotInComplianceError", "ServerLoggedOut"], Names);
        Assert.Equal("Antivirus is out of date.", vm.Error);
        Assert.Null(service.Current);
    }

    [Fact]
    public void Connecting_tells_the_server_s_warning_and_client_version_warning()
    {
        Watch<ServerGeneralWarningEvent, ServerGeneralWarningEventArgs>(); Watch<ClientVersionWarningEvent, ClientVersionWarningEventArgs>();

        // posture.example.test raises both warnings while connecting. The client version warning's
        // Title is the host name.
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri("https://posture.example.test/")), service));

        Assert.Equal(("Maintenance tonight.", "posture.example.test", "Update the client."),
                     (Last<ServerGeneralWarningEventArgs>().Message, Last<ClientVersionWarningEventArgs>().Title, Last<ClientVersionWarningEventArgs>().Warning));
    }

    /// <summary>
    /// Signs alice in on pwd.example.test with the Windows password, then clears the record so that
    /// callers see only what follows.
    /// </summary>
    private IServer LogIn()
    {
        var server = Connect("pwd.example.test").Server;
        server.ContinueAuthentication();
        server.SubmitWindowsPassword("alice", Secret("Passw0rd!"), "EXAMPLE");
        seen.Clear();
        return server;
    }

    [Fact]
    public void Log_out_asks_then_logs_out()
    {
        var server = LogIn();

        // The disconnect request first raises ServerDisconnectRequest. Only the confirm command
        // then raises ServerLoggingOut and ServerLoggedOut, in that order, and clears Current.
        service.RequestDisconnect(server, false);
        new ServerLogOffConfirmViewModel(Last<ServerDisconnectRequestEventArgs>().Server).LogOffServerConfirmed.Execute(null);

        Assert.Equal(["ServerDisconnectRequest", "ServerLoggingOut", "ServerLoggedOut"], Names);
        Assert.False(server.IsLoggedIn);
        Assert.Null(service.Current);
    }

    // Reconnect after the idle timeout signs in again as a re-authentication; cancelling it goes back to the
    // signed-in connection, so the list still refreshes.
    [Fact]
    public void A_cancelled_reauthentication_keeps_the_list_working()
    {
        var server = LogIn();
        // Reconnecting signs in again on the same server and raises ServerAuthenticate with a
        // screen marked as re-authentication. Cancelling at the disclaimer raises
        // ServerReAuthCanceled but leaves the server signed in, so the refresh still raises
        // EntitlementLoaded.
        new ReconnectConfirmViewModel(server).ReconnectToServer.Execute(null);
        var disclaimer = new DisclaimerViewModel(null, events);
        disclaimer.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));

        disclaimer.CancelCommand.Execute();
        server.RequestRefreshLaunchItemList(true);

        Assert.Equal(["ServerAuthenticate", "ServerReAuthCanceled", "EntitlementLoaded"], Names);
        Assert.True(Last<IAuthenticationScreen>().IsReAuthentication && server.IsLoggedIn);
    }

    // Connecting elsewhere while logged in waits for the log-out unless declined; the UI (MainApplication posts
    // each event to it) shows the server list, then the new server's first screen.
    [Theory]
    [InlineData(false, "rsa.example.test", "SecurIdPasscode")]
    [InlineData(true, null, "ServersView")]
    public void Connecting_elsewhere_while_logged_in_ends_on_the_new_server_s_first_screen_unless_declined(bool declined, string? current, string last)
    {
        // The aggregator is created while UiQueue is the current SynchronizationContext, so Prism
        // captures that context for ThreadOption.UIThread subscribers. The previous context is
        // restored at once.
        var (ui, before) = (new UiQueue(), SynchronizationContext.Current);
        SynchronizationContext.SetSynchronizationContext(ui);
        var uiEvents = new EventAggregator();
        SynchronizationContext.SetSynchronizationContext(before);
        // This separate ServerService publishes on uiEvents, so nothing it raises goes into the
        // shared record or Names.
        var servers = new ServerService(NullLogger.Instance, uiEvents, preference, policies);
        var shown = new List<string>();
        // UIThread handlers are posted to the queue, so shown stays empty until ui.Run drains it
        // in posting order.
        uiEvents.GetEvent<ServerLoggedOutEvent>().Subscribe(_ => shown.Add("ServersView"), ThreadOption.UIThread);
        uiEvents.GetEvent<ServerAuthenticateEvent>().Subscribe(s => shown.Add(s.Name), ThreadOption.UIThread);
        var server = servers.Resolve(new Uri("https://pwd.example.test/"));
        servers.RequestConnect(new ServerConnectRequest(server, servers));
        server.ContinueAuthentication();
        server.SubmitWindowsPassword("alice", Secret("Passw0rd!"), "EXAMPLE");
        // Connecting to rsa.example.test while alice is signed in waits for the log-out.
        // CancelPendingActions declines that pending connect.
        servers.RequestConnect(new ServerConnectRequest(servers.Resolve(new Uri("https://rsa.example.test/")), servers));
        if (declined) servers.CancelPendingActions();

        // Disconnecting raises the logged-out event, and then the queued handlers run. If the
        // connect was not declined, the list is shown and then the SecurIdPasscode screen, with
        // rsa.example.test as Current. If it was declined, the list is the last thing shown and
        // there is no current server.
        server.Disconnect(false);
        ui.Run();

        Assert.Equal((current, last), (servers.Current?.Uri.Host, shown.Last()));
    }
}
