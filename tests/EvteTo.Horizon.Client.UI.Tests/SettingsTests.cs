/*
 * Tests of the server and client settings pages that drive the settings view models against a
 * Preference kept in a per-test temporary directory, a DispatchProxy-made IServer and the
 * process-wide SDK. Pages are reached as the app reaches them: Open has ServerSettingsViewService
 * raise ServerSettingsNavigationEvent, keeps the parameters it carried and hands them to a new
 * ServerSettingsViewModel through OnNavigatedTo. What a page saved is checked by reading a fresh
 * Preference over the same directory, and what it applied by reading HorizonClient.Current() or
 * the events and session calls it caused. Dispose puts back the SDK values the tests change, which
 * is why the class runs in the "Sdk" collection.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Services;
using EvteTo.Horizon.Client.UI.ViewModels;
using EvteTo.Horizon.Client.UI.ViewModels.Settings;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Server settings and client settings, through ServerSettingsViewService, the settings view models and the
// preference file; the server is a stand-in answering the members the pages read.
[Collection("Sdk")]
public class SettingsTests : IDisposable
{
    /// <summary>
    /// The preference files server entries under this URI, so the fake server's ServerPreference
    /// and every later GetServer(Address) lookup must use the same one to find what a page saved.
    /// </summary>
    private static readonly Uri Address = new("https://horizon.example.test");
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes into its own empty directory;
    /// Dispose deletes it.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("settings").FullName;
    private readonly EventAggregator events = new();
    private readonly Localizer localizer = new();

    /// <summary>
    /// The SDK object is shared by the whole process, so the codec, proxy and certificate settings
    /// these tests change are set back here for the next test in the collection.
    /// </summary>
    public void Dispose()
    {
        var sdk = HorizonClient.Current();
        sdk.AllowClientBlastCodec = sdk.AllowClientH264 = true;
        sdk.BlastAllowProxy = false;
        sdk.CertificateMode = sdk.ProtocolCertificateMode = CertificateCheckMode.WarnUntrusted;
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Settings_of_a_desktop_open_on_its_page_and_its_resolution_is_saved_and_sent_to_the_session()
    {
        RemoteResolutionChangedEventArgs? sent = null;
        // Subscribed before the page opens so that the event raised when the settings view is left
        // is caught.
        events.GetEvent<RemoteResolutionChangedEvent>().Subscribe(args => sent = args);
        var preference = new Preference(dir);
        var settings = Open(preference, Policies(), SettingType.DESKTOP, "Developer Desktop");

        var page = Assert.IsType<DesktopSettingViewModel>(settings.SelectedItem);
        page.Resolution = page.Resolutions.Single(r => r.Width == 1920 && r.Height == 1080);
        // Leaving the settings view is the step after which the resolution is expected both sent
        // and saved; without it sent stays null.
        settings.OnNavigatedFrom(null!);

        Assert.Equal(("desktop-dev", 1920, 1080), (sent!.Entitlement.Id, sent.Width, sent.Height));
        // A new Preference over the same directory reads the file, so this proves the resolution
        // was written and not only held in memory.
        var reopened = Open(new Preference(dir), Policies(), SettingType.DESKTOP, "Developer Desktop");
        Assert.Equal(1920, ((DesktopSettingViewModel)reopened.SelectedItem).Resolution.Width);
    }

    [Fact]
    public void Settings_dialog_from_the_tray_opens_on_sharing_and_what_it_changes_reaches_the_sessions_and_is_saved()
    {
        bool? applied = null;
        // The Fake calls a delegate value with the call's arguments, so this records the removable
        // flag the page applies to the desktop session.
        var session = Fake<ISession>.Of(("IsDesktop", true), ("HasRemotableContent", true),
            ("ApplyFolderRedirectionSetting", (Action<bool, List<string>>)((removable, _) => applied = removable)));
        var preference = new Preference(dir);
        string? view = null;
        IDialogParameters? parameters = null;
        // Records the view name and parameters the service asks the dialog service to show; the
        // window it returns is not used.
        var dialogs = Fake<IDialogServiceEx>.Of(("ShowModaless",
            (Func<string, IDialogParameters, Action<IDialogResult>, IDialogWindowEx>)((name, p, _) => { view = name; parameters = p; return null!; })));

        new ServerSettingsViewService(dialogs, events).ShowDialog(Server(preference, session), SettingType.Shared, null);
        var settings = Settings(preference, Policies());
        // The parameters the service built are handed to a separately made view model, as the
        // dialog window would do on opening.
        settings.OnDialogOpened(parameters!);
        var page = Assert.IsType<StorageSharingSettingViewModel>(settings.SelectedItem);
        page.IsSharingAccessRemovable = true;
        settings.OnDialogClosed();

        Assert.Equal(("ServerSettingsView", true, true), (view, applied, new Preference(dir).SharingAccessRemovable));
    }

    // The home folder shared at start, then unshared on the sharing page: its check box is told. (The page's folder list,
    // which its view reads first, is made here: its folder icons are WPF images.)
    [Fact]
    public void Unsharing_the_home_folder_shared_at_start_is_told_to_the_view()
    {
        // Set before the page is built, so the page starts with the home folder shared.
        var preference = new Preference(dir) { SharingHomeDirectory = true };
        var page = new StorageSharingSettingViewModel(preference, null!, Server(preference), Policies(), null!, NullLogger.Instance, localizer);
        // The folder list the page updates is put in by reflection as an empty collection, so the
        // change below has a list to work on.
        typeof(StorageSharingSettingViewModel).GetField("folderItems", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(page, new ObservableCollection<object>());
        var told = new List<string?>();
        page.PropertyChanged += (_, e) => told.Add(e.PropertyName);

        page.IsShareHomeFolder = false;

        // Exactly one change notification, for IsShareHomeFolder, is expected.
        Assert.Equal(["IsShareHomeFolder"], told);
        Assert.False(new Preference(dir).SharingHomeDirectory);
    }

    // Calls sharing switched off on a page made with no server: saved, with no session to tell.
    [Fact]
    public void Calls_sharing_switched_with_no_server_is_saved()
    {
        // Built with no server and no other services: the setter must still save the flag.
        new CallsSharingViewModel(new Preference(dir), null!, null!).WebrtcSharingAllowed = false;

        Assert.False(new Preference(dir).WebrtcSharingAllowed);
    }

    [Fact]
    public void Client_settings_save_the_certificate_check_and_hand_it_to_the_sdk()
    {
        var preference = new Preference(dir);
        var settings = new ClientSettingsViewModel(preference, localizer, null!, Policies(), new ClientService());
        // No parameters means no page was asked for, so the first page, data sharing, is expected
        // as selected.
        settings.OnNavigatedTo(Context(null));

        Assert.IsType<DataSharingViewModel>(settings.SelectedItem);
        // Per the assertions below, the Never verify mode is handed to the SDK as
        // NeverConnectUntrusted and saved as given.
        settings.SettingItems.OfType<SSLSettingViewModel>().Single().CertificateVerification = CertificateVerifyMode.CertCheckModeNever;
        settings.OnNavigatedFrom(null!);

        Assert.Equal(CertificateCheckMode.NeverConnectUntrusted, HorizonClient.Current().CertificateMode);
        Assert.Equal(CertificateVerifyMode.CertCheckModeNever, new Preference(dir).CertificateVerification);
    }

    [Theory]
    [InlineData(SettingType.APP, typeof(ApplicationSettingViewModel))]
    [InlineData(SettingType.Shared, typeof(StorageSharingSettingViewModel))]
    [InlineData(SettingType.GeneralUserSettings, typeof(StorageSharingSettingViewModel))]
    [InlineData(SettingType.Blast, typeof(BlastSettingViewModel))]
    [InlineData(SettingType.RtavMediaOptimization, typeof(RtavSettingViewModel))]
    [InlineData(SettingType.EvtetoIntegratedPrinting, typeof(VIPSettingViewModel))]
    [InlineData(SettingType.CallsSharing, typeof(CallsSharingViewModel))]
    [InlineData(SettingType.GeolocationSharing, typeof(GeolocationSharingSettingViewModel))]
    [InlineData(SettingType.OnScreenKeyboard, typeof(ShortcutsSettingViewModel))]
    [InlineData(SettingType.MultiLaunch, typeof(MultiLaunchSettingViewModel))]
    public void The_page_asked_for_is_the_one_selected(SettingType type, Type page)
    {
        // With no entitlement name, only the SettingType decides the page; Shared and
        // GeneralUserSettings both lead to the sharing page.
        Assert.IsType(page, Open(new Preference(dir), Policies(), type, null).SelectedItem);
    }

    [Theory]
    [InlineData(null, DesktopLayout.ALL_MONITORS, 1)]
    [InlineData("WINDOW_LARGE", DesktopLayout.WINDOW_LARGE, 0)]
    public void A_layout_policy_locks_the_desktop_layout(string? policy, DesktopLayout expected, int sent)
    {
        var layouts = new List<DesktopLayoutChangedEventArgs>();
        events.GetEvent<DesktopLayoutChangedEvent>().Subscribe(layouts.Add);
        var preference = new Preference(dir);
        // A DesktopLayout policy value pins the layout; with no policy the user's choice is free.
        var policies = policy is null ? Policies() : Policies(("DesktopLayout", policy));
        var page = (DesktopSettingViewModel)Open(preference, policies, SettingType.DESKTOP, "Windows 11 Desktop").SelectedItem;

        // Tries to switch to all monitors in both cases.
        page.SelectedDesktopLayout = page.DesktopLayouts.First(l => l.DesktoLayout == DesktopLayout.ALL_MONITORS);

        // With the WINDOW_LARGE policy the choice stays WINDOW_LARGE and the layout control is
        // disabled; without it ALL_MONITORS is taken and the control stays enabled.
        Assert.Equal((expected, policy is null), (page.SelectedDesktopLayout.DesktoLayout, page.DesktopLayoutEnabled));
        // One layout event for desktop-win11 without a policy; none with it, since nothing
        // changed.
        Assert.Equal(sent, layouts.Count(l => l.DesktopLayout == expected && l.Entitlement.Id == "desktop-win11"));
        // With the policy the saved layout is left at FullScreen, so the pinned value is not
        // written to the user's preference.
        Assert.Equal(policy is null ? DesktopLayout.ALL_MONITORS : DesktopLayout.FullScreen,
                     new Preference(dir).GetServer(Address).GetDesktop("desktop-win11").DesktopLayout);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Turning_off_the_last_codec_turns_the_other_back_on(bool blastLast)
    {
        var page = new BlastSettingViewModel(new Preference(dir), null!, Policies(), new ClientService());

        // The order decides which codec was turned off last. Example, blastLast true: H264 off,
        // then Blast off; the expected result is Blast off and H264 on again, so at least one
        // codec stays on.
        if (blastLast)
        {
            page.BlastAllowH264 = false;
            page.BlastAllowBlastCodec = false;
        }
        else
        {
            page.BlastAllowBlastCodec = false;
            page.BlastAllowH264 = false;
        }

        var sdk = HorizonClient.Current();
        Assert.Equal((!blastLast, blastLast), (page.BlastAllowBlastCodec, page.BlastAllowH264));
        // The page, the SDK and the saved file must all agree on the same pair.
        Assert.Equal((!blastLast, blastLast), (sdk.AllowClientBlastCodec, sdk.AllowClientH264));
        Assert.Equal((!blastLast, blastLast), (new Preference(dir).BlastAllowBlastCodec, new Preference(dir).BlastAllowH264));
    }

    // What the client settings saved reaches the SDK when the client starts (policy over preference).
    [Fact]
    public void Saved_blast_proxy_and_protocol_certificate_settings_reach_the_sdk_at_start()
    {
        // Preference values as the client settings would have saved them before start.
        var preference = new Preference(dir) { BlastAllowH264 = false, BlastThroughProxy = true, ProtocolCertCheckMode = ProtocolConnectionCertCheckMode.CertCheckModeNever };

        // Startup hands saved settings and policies to the SDK; the policy value 1 is expected to
        // turn YUV444 on though the preference says nothing of it.
        new ServerService(NullLogger.Instance, events, preference, Policies(("AllowClientH264YUV444", 1))).Startup();

        var sdk = HorizonClient.Current();
        Assert.Equal((false, true, true, CertificateCheckMode.NeverConnectUntrusted),
                     (sdk.AllowClientH264, sdk.AllowClientH264YUV444, sdk.BlastAllowProxy, sdk.ProtocolCertificateMode));
    }

    // Webcams, microphones and the video codecs the Blast page offers come from the machine (the SDK's devices).
    [Fact]
    public void Webcam_and_microphone_listed_by_the_sdk_and_chosen_on_their_page_are_chosen_after_a_restart()
    {
        // The current data file is kept so the finally block can point the SDK back at it.
        var data = Environment.GetEnvironmentVariable("HORIZON_SDK_DATA");
        Environment.SetEnvironmentVariable("HORIZON_SDK_DATA", Path.Combine(AppContext.BaseDirectory, "Data", "devices.json"));
        // Changing the variable alone is not enough; Reload makes the SDK read the devices file.
        HorizonClient.Current().Reload();
        try
        {
            var page = Rtav(new Preference(dir));
            // The list starts with an "All" entry ahead of the devices read from the SDK.
            Assert.Equal(["All", "Front Camera", "Rear Camera"], page.WebcamList.Select(d => d.Id));
            // Index 2 picks "Rear Camera".
            page.PreferredWebcam = page.WebcamList[2];
            page.PreferredMicrophone = page.MicrophoneList.Single(d => d.MicrophoneOption == MicrophoneSelectOption.DefaultDevice);

            // A page over a fresh Preference shows what the first page saved, as after a restart.
            var restarted = Rtav(new Preference(dir));
            Assert.Equal(("Rear Camera", MicrophoneSelectOption.DefaultDevice),
                         (restarted.PreferredWebcam.Id, restarted.PreferredMicrophone.MicrophoneOption));
            var blast = new BlastSettingViewModel(new Preference(dir), null!, Policies(), new ClientService());
            // With this device data HEVC is offered and on, while AV1 is offered disabled.
            Assert.Equal((true, true, false), (blast.BlastAllowHEVC, blast.IsBlastAllowHEVCEnabled, blast.IsBlastAllowAV1Enabled));
        }
        finally
        {
            // Runs even when an assertion fails, so the later tests of the collection see their
            // usual SDK data.
            Environment.SetEnvironmentVariable("HORIZON_SDK_DATA", data);
            HorizonClient.Current().Reload();
        }
    }

    /// <summary>
    /// Both services and the page share the one preference, so a choice made through the page is
    /// saved in the file the next page reads.
    /// </summary>
    private RtavSettingViewModel Rtav(IPreference preference) =>
        new(null!, localizer, new RtavService(localizer, preference), new AudioOutService(localizer, preference), preference, Policies());

    /// <summary>
    /// ToDictionary throws if the same policy name is given twice.
    /// </summary>
    private static GroupPolicies Policies(params (string Name, object Value)[] values) =>
        new(values.ToDictionary(v => v.Name, v => v.Value));

    private static IServer Server(IPreference preference, params ISession[] sessions)
    {
        // Entitlement ids and names the tests look up: two desktops, one with two protocols, and
        // one multi-launch application.
        IEntitlement[] entitlements =
        [
            new Entitlement("desktop-win11", "Windows 11 Desktop") { SupportedProtocols = { RemoteProtocol.BLAST, RemoteProtocol.RDP } },
            new Entitlement("desktop-dev", "Developer Desktop") { SupportedProtocols = { RemoteProtocol.BLAST } },
            new Entitlement("app-notepad", "Notepad") { IsApplication = true, CanMultiLaunch = true, SupportedProtocols = { RemoteProtocol.BLAST } },
        ];
        // Property and method names map to values; GetEntitlements returns the same array whatever
        // arguments it is called with.
        return Fake<IServer>.Of(("ServerPreference", preference.GetServer(Address)), ("Preference", preference),
                                ("GetEntitlements", entitlements), ("Sessions", sessions));
    }

    /// <summary>
    /// Services given null! are ones the tested pages are not expected to use.
    /// </summary>
    private ServerSettingsViewModel Settings(IPreference preference, IGroupPolicies policies) =>
        new(preference, policies, new ClientService(), null!, localizer, NullLogger.Instance, null!, new RtavService(localizer, preference),
            new PrinterService(preference), events, Fake<IMonitorService>.Of(), new AudioOutService(localizer, preference));

    // As an entitlement's Settings does: the service asks for the page, the main window navigates with what it asked.
    private ServerSettingsViewModel Open(IPreference preference, IGroupPolicies policies, SettingType type, string? name)
    {
        NavigationParameters? asked = null;
        // Each call adds its own subscriber to the shared aggregator; only this call's asked is
        // read afterwards.
        events.GetEvent<ServerSettingsNavigationEvent>().Subscribe(p => asked = p);
        new ServerSettingsViewService(null!, events).NavigateToPage(Server(preference), type, name);
        var settings = Settings(preference, policies);
        settings.OnNavigatedTo(Context(asked));
        return settings;
    }

    private static NavigationContext Context(NavigationParameters? parameters) =>
        new(Fake<IRegionNavigationService>.Of(), null!, parameters);

    // An interface answering from named values (a delegate is called with the arguments); set_X keeps X.
    public class Fake<T> : DispatchProxy where T : class
    {
        private Dictionary<string, object?> values = new();

        public static T Of(params (string Name, object? Value)[] values)
        {
            // DispatchProxy.Create returns the proxy typed as T; the cast through object reaches
            // its Fake<T> side to store the values.
            var fake = Create<T, Fake<T>>();
            ((Fake<T>)(object)fake).values = values.ToDictionary(v => v.Name, v => v.Value);
            return fake;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var accessor = method!.Name.StartsWith("get_") || method.Name.StartsWith("set_");
            // Property accessors share one key: "get_Sessions" and "set_Sessions" both map to
            // "Sessions", while methods keep their own name.
            var name = accessor ? method.Name[4..] : method.Name;
            if (method.Name.StartsWith("set_"))
            {
                // A setter stores the value, so a later getter of the same property returns what
                // the page set.
                values[name] = args![0];
                return null;
            }
            return values.TryGetValue(name, out var value) ? (value is Delegate d ? d.DynamicInvoke(args) : value)
                 : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>
    /// Returns each key as its own text, so tests can compare against the key names.
    /// </summary>
    internal sealed class Localizer : IStringLocalizer
    {
        public LocalizedString this[string name] => new(name, name);
        public LocalizedString this[string name, params object[] arguments] => new(name, name);
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }
}
