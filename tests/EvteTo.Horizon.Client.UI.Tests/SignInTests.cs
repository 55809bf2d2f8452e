using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.UI.ViewModels;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Servers, connecting and signing in (J7-J20, J24): a first-commit view model's command -> ServerService/Server ->
// the SDK stand-in (Data/servers.json) -> the event the next screen reacts to.
[Collection("Sdk")]
public class SignInTests : SdkTests
{
    public SignInTests() : base("servers.json")
    {
        service.Startup();
        Watch<ServerConnectingEvent, IServer>(); Watch<ServerCertificateErrorEvent, ServerCertificateErrorEventArgs>();
        Watch<ServerAuthenticateEvent, IAuthenticationScreen>(); Watch<ServerAuthenticationFailedEvent, ServerAuthenticationFailedEventArgs>();
        Watch<ServerConnetionFailedEvent, ConnectionFailedEventArgs>(); Watch<ServerLoggedInEvent, IServer>();
        Watch<EntitlementLoadedEvent, IServer>(); Watch<ServerLoggingOutEvent, IServer>(); Watch<ServerLoggedOutEvent, IServer>();
        Watch<ServerDisconnectRequestEvent, ServerDisconnectRequestEventArgs>(); Watch<ServerReAuthCanceledEvent, IServer>();
    }

    public override void Dispose()
    {
        HorizonClient.Current().CertificateMode = CertificateCheckMode.WarnUntrusted;
        base.Dispose();
    }

    private static NavigationContext Nav(params (string Key, object Value)[] parameters)
    {
        var p = new NavigationParameters();
        foreach (var (key, value) in parameters) p.Add(key, value);
        return new NavigationContext(null, null, p);
    }

    // Connects and returns the first screen asked for (the events seen so far are dropped).
    private IAuthenticationScreen Connect(string host)
    {
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri($"https://{host}/")), service));
        var screen = Last<IAuthenticationScreen>();
        seen.Clear();
        return screen;
    }

    private void AssertLoggedIn(IServer server, string user)
    {
        Assert.Equal(["ServerLoggedIn", "EntitlementLoaded"], Names.SkipWhile(n => n == "ServerConnecting"));
        Assert.True(server.IsLoggedIn);
        Assert.Equal(user, server.SignedInUserName);
    }

    [Fact]
    public void J7_server_list_connects_deletes_marks_auto_connect_and_forgets_the_account()
    {
        var server = service.Resolve(new Uri("https://pwd.example.test/"));
        server.ServerPreference.AnonymousPrompt = false;
        var vm = new ServersViewModel(service, preference, events);
        vm.OnNavigatedTo(Nav());
        var item = Assert.IsType<ServerItem>(vm.Items[0]);
        Assert.IsType<AddServerItem>(vm.Items[1]);

        item.IsAutoConnectServer = true;
        item.WipeUnauthenticatedAccountCommand.Execute();
        item.ConnectCommand.Execute();

        Assert.Equal(server.Uri, preference.AutoConnectServer);
        Assert.True(server.ServerPreference.AnonymousPrompt);
        Assert.Equal(["ServerConnecting", "ServerAuthenticate"], Names);
        Assert.Equal("Disclaimer", Last<IAuthenticationScreen>().Name);

        vm.DeleteCommand.Execute(item);
        Assert.IsType<AddServerItem>(Assert.Single(vm.Items));
        Assert.Empty(preference.Servers);
    }

    [Fact]
    public void J8_new_server_connects_to_the_address_entered_or_cancels_back_to_the_list()
    {
        var vm = new NewServerViewModel(service, events);
        var cancelled = 0;
        events.GetEvent<NewServerCancelledEvent>().Subscribe(() => cancelled++);
        vm.OnNavigatedTo(Nav());
        Assert.False(vm.ConnectCommand.CanExecute());

        vm.Address = "rsa.example.test";
        vm.ConnectCommand.Execute();
        vm.CancelCommand.Execute();

        Assert.Equal("SecurIdPasscode", Last<IAuthenticationScreen>().Name);
        Assert.Equal(new Uri("https://rsa.example.test/"), Assert.Single(preference.Servers).Uri);
        Assert.Equal(1, cancelled);
    }

    [Fact]
    public void J10_connecting_cancel_and_a_general_error_while_connecting()
    {
        var server = Connect("pwd.example.test").Server;
        var vm = new ConnectingViewModel(events, service);
        vm.OnNavigatedTo(Nav(("server", server)));

        Assert.True(events.GetEvent<ServerGeneralErrorEvent>().Hook(new ServerGeneralErrorEventArgs { Server = server, Message = "broken" }));
        Assert.Equal("broken", Last<ConnectionFailedEventArgs>().Error);
        vm.CancelCommand.Execute();
        vm.OnNavigatedFrom(Nav());

        Assert.Equal(["ServerConnetionFailed", "ServerLoggedOut"], Names);
        Assert.Null(service.Current);
    }

    [Fact]
    public void Unknown_server_address_fails_to_connect_and_cancel_returns_to_the_list()
    {
        var vm = new NewServerViewModel(service, events) { Address = "nowhere.example.test" };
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
    public void J11_certificate_error_continued_goes_on_unless_the_mode_never_connects_to_untrusted_servers(CertificateVerifyMode mode, string next)
    {
        preference.CertificateVerification = mode;
        service.Startup();
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri("https://anon.example.test/")), service));
        var vm = new CertificateErrorViewModel(null, NullLogger.Instance);
        vm.OnNavigatedTo(Nav(("args", Last<ServerCertificateErrorEventArgs>())));
        Assert.True(vm.CanContinue);

        vm.ContinueCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerCertificateError", next], Names);
    }

    [Fact]
    public void J11_certificate_error_refused_returns_to_the_list()
    {
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri("https://anon.example.test/")), service));
        var vm = new CertificateErrorViewModel(null, NullLogger.Instance);
        vm.OnNavigatedTo(Nav(("args", Last<ServerCertificateErrorEventArgs>())));

        vm.CancelCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerCertificateError", "ServerLoggedOut"], Names);
        Assert.Null(service.Current);
    }

    [Fact]
    public void J12_disclaimer_accepted_goes_to_the_next_screen()
    {
        var vm = new DisclaimerViewModel(null, events);
        vm.OnNavigatedTo(Nav(("screen", Connect("pwd.example.test"))));
        Assert.Equal("Authorized use only.", vm.DisclaimerText);

        vm.AcceptCommand.Execute();

        Assert.Equal(["ServerConnecting", "ServerAuthenticate"], Names);
        Assert.Equal("WindowsPassword", Last<IAuthenticationScreen>().Name);
    }

    [Theory]
    [InlineData(null, "ServerLoggedOut")]
    [InlineData(true, "ServerReAuthCanceled")]
    public void Cancelled_sign_in_returns_to_the_list_or_after_a_reauthentication_to_the_entitlements(bool? reAuthentication, string next)
    {
        var server = Connect("pwd.example.test").Server;

        server.CancelLogin(reAuthentication);

        Assert.Equal([next], Names);
    }

    [Fact]
    public void J13_windows_password_then_the_password_change_logs_in()
    {
        var server = Connect("pwd.example.test").Server;
        server.ContinueAuthentication();
        var vm = new WindowsPasswordAuthViewModel(events, policies);
        vm.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        vm.Username = "bob";
        vm.Password = Secret("Old1!");
        vm.Domain = "EXAMPLE";
        seen.Clear();

        vm.LoginCommand.Execute();
        var change = new WindowsPasswordChangeAuthViewModel(events, policies);
        change.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        Assert.Equal("bob", change.Username);
        change.OldPassword = Secret("Old1!");
        change.NewPassword = Secret("New2!");
        change.ConfirmPassword = Secret("New2!");
        seen.Clear();
        change.LoginCommand.Execute();

        AssertLoggedIn(server, "bob");
        Assert.Equal("EXAMPLE", server.ServerPreference.LastDomain);
    }

    [Theory]
    [InlineData("pwd.example.test", "WindowsPassword")]
    [InlineData("rsa.example.test", "SecurIdPasscode")]
    [InlineData("card.example.test", "SmartCardAuth")]
    public void Wrong_credential_shows_the_screen_again_with_the_error(string host, string name)
    {
        var server = Connect(host).Server;
        if (server.Uri.Host != "rsa.example.test") server.ContinueAuthentication();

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
    public void J14_anonymous_login_with_the_chosen_account()
    {
        preference.CertificateVerification = CertificateVerifyMode.CertCheckModeNone;
        service.Startup();
        var screen = Connect("anon.example.test");
        var vm = new AnonymousLoginViewModel(events, policies, null);
        vm.OnNavigatedTo(Nav(("screen", screen)));
        Assert.Equal(["lobby", "library"], vm.AnonymousAccounts.Select(a => a.UserName));
        Assert.Equal("library", vm.SelectedAccount.UserName);

        vm.LoginCommand.Execute();

        AssertLoggedIn(screen.Server, "library");
        Assert.True(screen.Server.IsAnonymousAuthenticated);
        Assert.Equal("library", screen.Server.ServerPreference.LastAnonymousUser);
    }

    [Fact]
    public void J15_securid_passcode_then_the_next_tokencode_logs_in()
    {
        var vm = new SecurIdPasscodeAuthViewModel(events, policies, null);
        vm.OnNavigatedTo(Nav(("screen", Connect("rsa.example.test"))));
        vm.Username = "carol";
        vm.Passcode = Secret("123456");
        vm.LoginCommand.Execute();
        var next = new SecurIdNextTokencodeAuthViewModel(null, events);
        next.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        next.NextToken = Secret("654321");
        seen.Clear();

        next.LoginCommand.Execute();

        AssertLoggedIn(Last<IServer>(), "carol");
        Assert.Equal("carol", Last<IServer>().ServerPreference.LastRSAUser);
    }

    [Fact]
    public void J15_securid_new_pin_then_wait_logs_in()
    {
        var server = Connect("rsa.example.test").Server;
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

    // OAuthCodeViewModel takes IApplication (WPF types): its Continue is followed one level down, through the refresh
    // token of the command line. Its Login opens the browser (AuthenticationEndpointService): not run here.
    [Fact]
    public void J16_oauth_code_continues_with_the_refresh_token()
    {
        var server = (Server)Connect("oauth.example.test").Server;
        server.ParametricPreference = new ParametricPreference { UserName = "frank", RefreshToken = "refresh-1" };

        server.ContinueAuthentication();

        AssertLoggedIn(server, "frank");
    }

    [Fact]
    public void J17_J18_peer_certificate_continued_then_the_smart_card_pin_logs_in()
    {
        var peer = new PeerCertificateViewModel(null);
        peer.OnNavigatedTo(Nav(("screen", Connect("card.example.test"))));
        peer.ContinueCommand.Execute();
        var card = new SmartCardAuthViewModel(events, policies);
        card.OnNavigatedTo(Nav(("screen", Last<IAuthenticationScreen>())));
        Assert.Equal("SmartCardAuth", Last<IAuthenticationScreen>().Name);
        card.Pin = Secret("2468");
        seen.Clear();

        card.LoginCommand.Execute();

        AssertLoggedIn(Last<IServer>(), "erin");
    }

    [Fact]
    public void J19_authenticating_error_goes_to_authentication_failed_whose_cancel_returns_to_the_list()
    {
        var server = Connect("pwd.example.test").Server;
        var vm = new AuthenticatingViewModel(events, service, new AuthenticationEndpointService(events));
        vm.OnNavigatedTo(Nav(("server", server)));
        events.GetEvent<ServerGeneralErrorEvent>().Hook(new ServerGeneralErrorEventArgs { Server = server, Message = "denied" });
        vm.OnNavigatedFrom(Nav());
        var failed = new AuthenticationFailedViewModel(NullLogger.Instance, policies);
        failed.OnNavigatedTo(Nav(("server", server), ("error", Last<ServerAuthenticationFailedEventArgs>().Error)));

        failed.CancelCommand.Execute();

        Assert.Equal(["ServerAuthenticationFailed", "ServerLoggedOut"], Names);
        Assert.Equal("denied", failed.Error);
    }

    [Fact]
    public void J20_not_in_compliance_cancel_returns_to_the_list()
    {
        var server = Connect("pwd.example.test").Server;
        var vm = new NotInComplianceErrorViewModel(service, NullLogger.Instance, policies);
        vm.OnNavigatedTo(Nav(("server", server), ("message", "Not compliant.")));

        vm.CancelCommand.Execute();

        Assert.Equal(["ServerLoggedOut"], Names);
        Assert.Null(service.Current);
    }

    private IServer LogIn()
    {
        var server = Connect("pwd.example.test").Server;
        server.ContinueAuthentication();
        server.SubmitWindowsPassword("alice", Secret("Passw0rd!"), "EXAMPLE");
        seen.Clear();
        return server;
    }

    [Fact]
    public void J24_log_out_asks_then_logs_out()
    {
        var server = LogIn();

        service.RequestDisconnect(server, false);
        new ServerLogOffConfirmViewModel(Last<ServerDisconnectRequestEventArgs>().Server).LogOffServerConfirmed.Execute(null);

        Assert.Equal(["ServerDisconnectRequest", "ServerLoggingOut", "ServerLoggedOut"], Names);
        Assert.False(server.IsLoggedIn);
        Assert.Null(service.Current);
    }

    [Theory]
    [InlineData(false, "rsa.example.test")]
    [InlineData(true, null)]
    public void Connecting_elsewhere_while_logged_in_waits_for_the_log_out_unless_it_is_declined(bool declined, string? current)
    {
        var server = LogIn();
        service.RequestConnect(new ServerConnectRequest(service.Resolve(new Uri("https://rsa.example.test/")), service));
        Assert.Equal(["ServerDisconnectRequest"], Names);
        if (declined) service.CancelPendingActions();

        server.Disconnect(false);

        Assert.Equal(current, service.Current?.Uri.Host);
    }
}
