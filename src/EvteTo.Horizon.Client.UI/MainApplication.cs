/*
 * Hosts the client's application object. The constructor sets up group policies, logging and
 * security hooks, and the rest drives startup, command-line handling, mode selection and shutdown.
 * Startup with no arguments only enforces the single-instance rule and shows the main window. With
 * arguments it calls Run, which registers types, settles the login-as-current-user preference,
 * parses the command line, registers an IApplicationService implementation for the chosen mode,
 * and forwards many Prism events to that service on the UI thread. AppExitCode is shared state:
 * once it is set by the command line or the instance check, Run skips mode setup. UI work from
 * other threads goes through the synchronization context captured in Startup, so Startup must run
 * on the UI thread first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Prism.Ioc;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Config;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Services;
using EvteTo.Horizon.Client.UI.Views;
using Windows.Win32;
using Windows.Win32.UI.WindowsAndMessaging;

namespace EvteTo.Horizon.Client.UI
{
    public partial class MainApplication : IApplication, IDisposable
    {
        #region Local attribute
        /// <summary>
        /// Delay in milliseconds before the logging policies are applied; the log message divides
        /// it by 1000, so it reports 10 seconds.
        /// </summary>
        private const int LogPolicyDelayMS = 10000;

        /// <summary>
        /// Read once in the constructor and consulted throughout; a non-null policy value overrides
        /// the matching preference or command-line value, as in NonInteractive and
        /// LoginAsCurrentUser.
        /// </summary>
        private readonly IGroupPolicies policies;
        private readonly LogConfig logConfig;
        private readonly Microsoft.Extensions.Logging.ILogger logger;

        /// <summary>
        /// Filled from Prism's ContainerLocator the first time the Container property is read, then
        /// reused.
        /// </summary>
        private Prism.Ioc.IContainerExtension container;
        private Prism.Events.IEventAggregator eventAggregator;
        private IApplicationService appService;

        /// <summary>
        /// Captured in Startup; RunOnUIThread posts or sends work through it, so Startup must have
        /// run on the UI thread before RunOnUIThread is used.
        /// </summary>
        private SynchronizationContext uiSyncContext;
        private MainWindow mainWindow;
        private System.Windows.Media.ImageSource icon;
        /// <summary>
        /// Backing value set from the command line; the NonInteractive getter returns it only when
        /// the policy value is null.
        /// </summary>
        private bool nonInteractive;
        private string appDataDir;
        private string localAppDataDir;
        /// <summary>
        /// Tokens for every subscription made in SubscribeEvents, kept so a repeated call can
        /// dispose the earlier ones before subscribing again.
        /// </summary>
        private List<Prism.Events.SubscriptionToken> subscriptions;
        /// <summary>
        /// Created on the first CheckSingleInstancePolicy call and reused, so later checks ask the
        /// same object whether this process is the first instance; released in Dispose.
        /// </summary>
        private ApplicationInstance appInstance;
        private ApplicationResources appResources;
        /// <summary>
        /// Makes Dispose release appInstance only once, however often it is called.
        /// </summary>
        private bool disposed;
        #endregion

        #region IApplication
        public int ProcessId => Environment.ProcessId;

        public Application Current => Application.Current;

        public Window MainWindow => mainWindow;

        /// <summary>
        /// The decoded icon is cached after the first successful read. When UriParser does not know
        /// the pack scheme, nothing is decoded, null is returned, and the next read tries again.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                if (icon is not null)
                {
                    return icon;
                }

                if (UriParser.IsKnownScheme("pack"))
                {
                    var decoder = BitmapDecoder.Create(new Uri("pack://application:,,,/Assets/evteto-view.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
                    
                    // Get the ICON size using P/Invoke rather than WindowsForms
                    int iconSize = PInvoke.GetSystemMetrics(SYSTEM_METRICS_INDEX.SM_CXSMICON);
                    // Prefers the frame whose width equals the system small-icon width from
                    // SM_CXSMICON; when no frame matches, the narrowest frame is used instead.
                    icon = decoder.Frames.SingleOrDefault(f => f.Width == iconSize);

                    if (icon is null)
                    {
                        icon = decoder.Frames.OrderBy(f => f.Width).First();
                    }
                }

                return icon;
            }
        }

        /// <summary>
        /// The locator's container is taken on first use and cached, so later reads return that
        /// same instance.
        /// </summary>
        public Prism.Ioc.IContainerExtension Container => container ?? (container = Prism.Ioc.ContainerLocator.Current);

        public IGroupPolicies Policies => policies;

        public IPreference Preference { get; private set; }

        /// <summary>
        /// Created on first access with this instance as its owner, then reused.
        /// </summary>
        public IApplicationResources AppResources => appResources ?? (appResources = new ApplicationResources(this));

        /// <summary>
        /// Resolved from the container on first access; SubscribeEvents and OnServerError both use
        /// this cached aggregator.
        /// </summary>
        public Prism.Events.IEventAggregator EventAggregator => eventAggregator ?? (eventAggregator = Container.Resolve<Prism.Events.IEventAggregator>());

        public Microsoft.Extensions.Logging.ILogger GetLogger(string name)
        {
            // A null or empty name returns LogConfig's root logger; any other name creates a named
            // logger, so GetLogger<MainAppService>() yields one named "MainAppService".
            return string.IsNullOrEmpty(name) ? logConfig.Logger : logConfig.CreateLogger(name);
        }

        public Microsoft.Extensions.Logging.ILogger GetLogger<T>()
        {
            return GetLogger(typeof(T).Name);
        }

        /// <summary>
        /// Reads and writes go straight to LogConfig, so the level lives there and not in this
        /// class.
        /// </summary>
        public Microsoft.Extensions.Logging.LogLevel MinimumLevel
        {
            get => logConfig.MinimumLevel;
            set => logConfig.MinimumLevel = value;
        }

        public string LogFile => logConfig.LogFile;

        public string LanguageName => Properties.Resources.LanguageName_ISO639;

        public string UserModelId => "EvteTo.Horizon.Client";

        /// <summary>
        /// The roaming application-data path with the two subfolder names is built by the Create
        /// extension on first use and cached.
        /// </summary>
        public string AppDataDir => appDataDir ?? (appDataDir = Environment.SpecialFolder.ApplicationData.Create("EvteTo", "EvteTo Horizon View Client"));

        /// <summary>
        /// Same pattern as AppDataDir, under the local (non-roaming) application-data folder.
        /// </summary>
        public string LocalAppDataDir => localAppDataDir ?? (localAppDataDir = Environment.SpecialFolder.LocalApplicationData.Create("EvteTo", "EvteTo Horizon View Client"));

        public ParametricType ParametricType { get; private set; }

        public bool IsLaunchMinimized { get; private set; }

        public bool InstallShortcutsThenQuit { get; private set; }

        public bool Unattended { get; private set; }

        /// <summary>
        /// A non-null NonInteractiveEnabled policy wins over the command line: a policy of false
        /// keeps the app interactive even when the command line asked for non-interactive mode.
        /// </summary>
        public bool NonInteractive
        {
            get => policies.NonInteractiveEnabled ?? nonInteractive;
            private set => nonInteractive = value;
        }

        public ExitCode? AppExitCode { get; private set; }

        public bool IsRunning { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: policies come first because LogConfig reads the log directory and level
        /// from them, and the logger must exist before SecurityConfig takes it. FIPS mode follows
        /// the policy and is off when the policy is unset. The main window is created last and is
        /// given this instance.
        /// </summary>
        public MainApplication()
        {
            policies = new GroupPolicies();
            logConfig = new LogConfig(policies.LogFileDirectory, policies.LogLevel);
            logger = logConfig.CreateLogger(nameof(MainApplication));

            // The application is required to call this function to wire up FIPS and protection hooks
            var securityConfig = new SecurityConfig(logger);
            securityConfig.InstallFIPSModule(Policies.EnableFIPSMode ?? false);
            securityConfig.InstallProtectionHooks();

            mainWindow = new MainWindow(this);
        }
        #endregion

        #region Event subscription
        /// <summary>
        /// Resolves IApplicationService from the locator, so it must run after SetApplicationMode
        /// has registered the mode's implementation. Every handler calls into that service with
        /// ThreadOption.UIThread, so it runs on the UI thread whatever thread publishes the event.
        /// Disposing the old tokens first keeps a second call from delivering each event twice.
        /// </summary>
        private void SubscribeEvents()
        {
            appService = Prism.Ioc.ContainerLocator.Container.Resolve<IApplicationService>();

            // Remove any previously subscribed events if any
            subscriptions?.ForEach(t => t.Dispose());
            subscriptions = new List<Prism.Events.SubscriptionToken>();

            subscriptions.Add(EventAggregator.GetEvent<ClientQuitEvent>().Subscribe(() => appService.OnClientQuit(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ClientShowEvent>().Subscribe(() => appService.OnClientShow(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ClientHideEvent>().Subscribe(() => appService.OnClientHide(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<AboutViewNavigationEvent>().Subscribe(() => appService.OnClientAbout(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ClientSettingsNavigationEvent>().Subscribe(() => appService.OnClientSettings(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<IdleTimeoutWarningEvent>().Subscribe((IdleTimeoutWarningEventArgs args) => appService.OnServerIdleTimeoutWarn(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<IdleTimeoutEvent>().Subscribe((IServer args) => appService.OnServerIdleTimeout(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<BrokerSessionTimeoutWarningEvent>().Subscribe((BrokerSessionTimeoutWarningEventArgs args) => appService.OnServerTimeoutWarn(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<BrokerTimeoutEvent>().Subscribe((BrokerTimeoutEventArgs args) => appService.OnServerTimeout(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ShortcutsInstallConfirmEvent>().Subscribe((IServer args) => appService.OnServerShortcutsConfirm(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<EntitlementNotFoundEvent>().Subscribe(() => appService.OnServerEntitlementNotFound(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<SmartCardRemovedEvent>().Subscribe((IServer args) => appService.OnSmartCardRemoved(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerDisconnectRequestEvent>().Subscribe((ServerDisconnectRequestEventArgs args) => appService.OnServerDisconnectRequest(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<LogoffDesktopRequestEvent>().Subscribe((LogoffDesktopRequestEventArgs args) => appService.OnServerLoggingOffDesktop(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ResetDesktopRequestEvent>().Subscribe((ResetDesktopRequestEventArgs args) => appService.OnServerResetingDesktop(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<RestartDesktopRequestEvent>().Subscribe((RestartDesktopRequestEventArgs args) => appService.OnServerRestartingDesktop(args), Prism.Events.ThreadOption.UIThread));
            // General server errors go through OnServerError instead of a direct lambda, so a hook
            // can intercept them before the service sees them.
            subscriptions.Add(EventAggregator.GetEvent<ServerGeneralErrorEvent>().Subscribe(OnServerError, Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerGeneralWarningEvent>().Subscribe((ServerGeneralWarningEventArgs args) => appService.OnServerWarning(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<SwitchProtocolEvent>().Subscribe((SwitchProtocolEventArgs args) => appService.OnServerSwitchProtocol(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ClientVersionWarningEvent>().Subscribe((ClientVersionWarningEventArgs args) => appService.OnServerRestrictClientVersionWarn(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerConnectingEvent>().Subscribe((IServer args) => appService.OnServerConnecting(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerConnectedEvent>().Subscribe((IServer args) => appService.OnServerConnected(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerConnetionFailedEvent>().Subscribe((ConnectionFailedEventArgs args) => appService.OnServerConnectionFailed(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerAuthenticateEvent>().Subscribe((IAuthenticationScreen args) => appService.OnServerAuthenticate(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerAuthenticationFailedEvent>().Subscribe((ServerAuthenticationFailedEventArgs args) => appService.OnServerAuthenticationFailed(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<EntitlementLoadedEvent>().Subscribe((IServer args) => appService.OnServerLoaded(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerLoggedInEvent>().Subscribe((IServer args) => appService.OnServerLoggedIn(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerLoggingOutEvent>().Subscribe((IServer args) => appService.OnServerLoggingOut(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerAuthenticatingEvent>().Subscribe((ServerAuthenticatingEventArgs args) => appService.OnServerAuthenticating(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerLoggedOutEvent>().Subscribe((IServer args) => appService.OnServerLoggedOut(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<SessionLaunchingEvent>().Subscribe((SessionLaunchingEventArgs args) => appService.OnSessionLaunching(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<LaunchFailedEvent>().Subscribe((LaunchFailedEventArgs args) => appService.OnSessionLaunchFailed(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<SessionConnectedEvent>().Subscribe((ISession args) => appService.OnSessionConnected(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<SessionDisconnectedEvent>().Subscribe((SessionDisconnectedEventArgs args) => appService.OnSessionDisconnected(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<NotInComplianceErrorEvent>().Subscribe((NotInComplianceErrorEventArgs args) => appService.OnServerNotInComplianceError(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerCertificateErrorEvent>().Subscribe((ServerCertificateErrorEventArgs args) => appService.OnServerCertificateError(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerReAuthCanceledEvent>().Subscribe((IServer args) => appService.OnServerReAuthCanceled(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<EntitlementLaunchCancelledEvent>().Subscribe((IServer args) => appService.OnSessionLaunchCancelled(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<NewServerAddingEvent>().Subscribe(() => appService.OnNewServerAdding(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<NewServerCancelledEvent>().Subscribe(() => appService.OnNewServerCancelled(), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerSettingsNavigationEvent>().Subscribe((Prism.Regions.NavigationParameters args) => appService.OnServerSettings(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ShowEntitlementsEvent>().Subscribe((IServer args) => appService.OnServerEntitlements(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<EntitlementRefreshEvent>().Subscribe((IServer args) => appService.OnServerRefreshed(args), Prism.Events.ThreadOption.UIThread));
            subscriptions.Add(EventAggregator.GetEvent<ServerUnlockingEvent>().Subscribe((IServer args) => appService.OnServerUnlocking(args), Prism.Events.ThreadOption.UIThread));
        }

        /// <summary>
        /// When the event's Hook extension returns true for these arguments, the error counts as
        /// handled and the service is not called; otherwise the service handles it as usual.
        /// </summary>
        private void OnServerError(ServerGeneralErrorEventArgs args)
        {
            if (!EventAggregator.GetEvent<ServerGeneralErrorEvent>().Hook(args))
            {
                appService.OnServerError(args);
            }
        }

        #endregion

        #region Life cycle
        /// <summary>
        /// Captures the UI synchronization context before anything else. With no arguments it only
        /// applies the single-instance rule and shows the main window, without calling Run. With
        /// arguments it returns Run's result, and false reports that startup did not go ahead.
        /// </summary>
        public bool Startup(string[] args)
        {
            uiSyncContext = SynchronizationContext.Current;

            if (!args.Any())
            {
                if (!CheckSingleInstancePolicy())
                {
                    return false;
                }

                logger.For().Debug("Showing main window ...");

                mainWindow.Show();

                return true;
            }

            return Run(args);
        }

        /// <summary>
        /// IsRunning is set before the remaining steps, so any later call returns true at once,
        /// even when this call returned false.
        /// </summary>
        public bool Run(string[] args = null)
        {
            if (IsRunning)
            {
                return true;
            }

            logger.For().Debug("The application is started ...");

            IsRunning = true;

            RegisterTypes();

            // The default policy only seeds the preference the first time. An enforced policy then
            // overrides it on every run: with a default of true, a stored false and an enforced
            // false, the result is false.
            if (!Preference.LoginAsCurrentUserInitialized)
            {
                Preference.LoginAsCurrentUser = Policies.LogInAsCurrentUserDefault ?? false;
            }

            if (Policies.LogInAsCurrentUser is not null)
            {
                Preference.LoginAsCurrentUser = Policies.LogInAsCurrentUser ?? false;
            }

            // Handle command line
            if (!ProcessCommandLine(args) || !CheckSingleInstancePolicy())
            {
                return false;
            }

            // A set exit code means the command line asked to quit, or an error dialog is waiting.
            // In that case mode registration, event subscriptions and service startup are all
            // skipped.
            if (AppExitCode is null)
            {
                // Must come before SubscribeEvents, which resolves the service that this call
                // registers.
                SetApplicationMode();

                SubscribeEvents();

                appService.Startup();

                // Ensure main window is loaded so that all UI components can subscribe events
                // Window must be loaded before logging in, otherwise client UI is not displayed properly (#HVCLIENT-68881, #95942)
                mainWindow.EnsureLoaded();

                // Not awaited; the logging policies are applied later in the background while Run
                // returns.
                ApplyLoggingPoliciesAsync();
            }
            else
            {
                logger.For().Debug("The application will exit soon with {exitcode}", AppExitCode);
            }

            return true;
        }

        /// <summary>
        /// AppExitCode is replaced only when a code is given, so a parameterless call keeps an exit
        /// code set earlier, such as the one left after the command-line error dialog.
        /// </summary>
        public void Shutdown(ExitCode? code = default)
        {
            logger.For().Info("Shutting down the application.");

            if (code is not null)
            {
                AppExitCode = code;
            }

            // Destroying the main window is how this method ends the UI; it does nothing else
            // besides recording the code.
            mainWindow?.Destroy();
        }

        /// <summary>
        /// Once Run has resolved a service, closing is delegated to it; otherwise, as on Startup's
        /// no-argument path, the app shuts down directly.
        /// </summary>
        public void OnClosing()
        {
            if (appService is not null)
            {
                appService.Shutdown();
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Dispose releases the instance object before the service's OnExit runs. Clearing the
        /// field afterwards means a later OnClosing falls back to a plain Shutdown.
        /// </summary>
        public void OnExit()
        {
            logger.For().Info("The application is about to exit ...");

            Dispose();

            appService?.OnExit();
            appService = null;
        }
        #endregion

        /// <summary>
        /// Null or empty arguments change nothing and return true. An exit code without an error
        /// text returns false, so Run stops. An exit code with an error logs it, queues a dialog
        /// and returns true, so Run goes on with AppExitCode set and skips mode setup. Otherwise
        /// the launch flags are copied, and each nullable flag compared with true becomes false
        /// when null.
        /// </summary>
        private bool ProcessCommandLine(string[] args)
        {
            var parametricLauncher = Container.Resolve<IParametricLauncher>();

            if (args?.Any() == true)
            {
                var parametricPreference = parametricLauncher.Invoke(args, initializeMode: true);

                if (parametricPreference.ExitCode is not null)
                {
                    // Terminate the application if returned exit code
                    AppExitCode = parametricPreference.ExitCode;

                    if (!string.IsNullOrEmpty(parametricPreference.Error))
                    {
                        logger.For().Error(parametricPreference.Error);

                        // It's safe to aquire UI thread now
                        RunOnUIThread(async () =>
                        {
                            var service = Container.Resolve<IContentDialogService>();
                            var dialog = service.CreateReadableContentDialog(Properties.Resources.ApplicationName, parametricPreference.Error);

                            dialog.PrimaryButtonText = Properties.Resources.OK_Text;
                            dialog.DefaultButton = ModernWpf.Controls.ContentDialogButton.Primary;

                            await service.ShowAsync(dialog, MainWindow, isFullScreen: false, isResizable: true, isMinimizable: false);

                            // Postpone the exit until user clicks OK
                            Shutdown();
                        }, runAsync: true);

                        return true;
                    }

                    return false;
                }
                else
                {
                    ParametricType = parametricPreference.ParametricType;
                    IsLaunchMinimized = parametricPreference.LaunchMinimized == true;
                    InstallShortcutsThenQuit = parametricPreference.InstallShortcutsThenQuit == true;
                    Unattended = parametricPreference.Unattended == true;
                    // Stores the command-line value; a non-null policy still overrides it when
                    // NonInteractive is read.
                    NonInteractive = parametricPreference.NonInteractive == true;
                }
            }

            return true;
        }

        /// <summary>
        /// With runAsync the action is always posted and the call returns at once, even on the UI
        /// thread. Otherwise it runs inline when the main window's dispatcher has access. In any
        /// other case Send blocks until the action finishes, and that includes a null main window.
        /// </summary>
        public void RunOnUIThread(Action action, bool runAsync = false)
        {
            if (runAsync)
            {
                uiSyncContext.Post(p => action(), null);
                return;
            }

            if (MainWindow?.Dispatcher?.CheckAccess() == true)
            {
                action();
            }
            else
            {
                uiSyncContext.Send(p => action(), null);
            }
        }

        /// <summary>
        /// Priority is shortcuts-then-quit, then unattended, then non-interactive, then normal, so
        /// a launch that is both unattended and non-interactive gets the Kiosk service. Each
        /// service is registered as a singleton, so the resolve in SubscribeEvents returns one
        /// shared instance.
        /// </summary>
        private void SetApplicationMode()
        {
            if (InstallShortcutsThenQuit)
            {
                // Use the app management mode service when installing shortcuts then quit
                Container.RegisterSingleton<IApplicationService, AppMgtAppService>();

                logger.For().Info("The application is in app management mode.");
            }
            else if (Unattended)
            {
                // Use the Kiosk mode service when running in Kiosk mode
                Container.RegisterSingleton<IApplicationService, KioskAppService>();

                logger.For().Info("The application is in Kiosk mode.");
            }
            else if (NonInteractive)
            {
                // Use the silent mode service when running in non interactive mode
                Container.RegisterSingleton<IApplicationService, NonInteractiveAppService>();

                logger.For().Info("The application is in non interactive mode.");
            }
            else
            {
                Container.RegisterSingleton<IApplicationService, MainAppService>();

                logger.For().Info("The application is in normal mode.");
            }
        }

        /// <summary>
        /// Blocks only when this is not the first instance and either BlockMultipleInstances is
        /// true or the launch is a URI. In that case the process arguments, minus element 0 (the
        /// executable path), go to the existing instance. In non-interactive or unattended runs an
        /// exit code is also set, a URI-specific one for URI launches, because no window is shown.
        /// Returns false when blocked.
        /// </summary>
        private bool CheckSingleInstancePolicy()
        {
            if (appInstance is null)
            {
                appInstance = new ApplicationInstance();
            }

            // Check the single instance policy
            if (!appInstance.IsFirst && (Policies.BlockMultipleInstances == true || ParametricType is ParametricType.URI))
            {
                logger.For().Info("An existing instance is detected, client quits due to policy 'BlockMultipleInstances' is enabled.");
                ProcessIdentity.Send(Environment.GetCommandLineArgs()[1..]);

                if (NonInteractive || Unattended)
                {
                    // Prompt exit code in hidden mode because main window is hidden
                    AppExitCode = ParametricType is ParametricType.URI ? ExitCode.MultipleInstances_URI : ExitCode.MultipleInstances;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Logging policy related settings are not quick enough when handling device arrival events.
        /// Delay the application of these settings.
        /// </summary>
        private async void ApplyLoggingPoliciesAsync()
        {
            // 10000 / 1000 gives the 10 seconds shown in the log.
            logger.For().Info("Scheduled a task to apply logging policy that will run in {delay} seconds.", LogPolicyDelayMS / 1000);

            // The continuation runs only if the delay completes normally. It keeps 10 debug logs
            // and 7 days of logs when those policies are unset.
            await Task.Delay(LogPolicyDelayMS).ContinueWith(
                (task, args) =>
                {
                    // Cleanup
                    logConfig.ApplyLoggingPolicies(policies.MaxDebugLogs ?? 10, policies.MaxDaysKept ?? 7);
                },
                TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        #region Destructor
        /// <summary>
        /// Only the managed appInstance is released, and only when disposing is true; the flag is
        /// set either way, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    appInstance?.Dispose();
                    appInstance = null;
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Only true changes the launch type, to API; false leaves any earlier value, such as URI,
        /// as it is.
        /// </summary>
        public void SetParametricLaunchedByAPI(bool launchedByAPI)
        {
            if (launchedByAPI)
            {
                ParametricType = ParametricType.API;
            }
        }
        #endregion

        #region Exception handling
        /// <summary>
        /// Logs the exception, backs up the current log file, then shuts down with OperationFailed,
        /// which replaces any earlier exit code.
        /// </summary>
        public void OnUnhandledException(string source, Exception e)
        {
            logger.For().Exception(e, source);

            // Make backup for the log file
            logConfig.BackupLogFile();

            Shutdown(ExitCode.OperationFailed);
        }
        #endregion
    }
}
