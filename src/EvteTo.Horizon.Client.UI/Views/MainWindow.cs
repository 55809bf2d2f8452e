/*
 * The main application window shows a centered placeholder image until it loads. It then swaps in
 * a Prism "MainRegion" content control and registers the dialog and navigation views with the
 * application container. On load it either sends the region to the servers view, if the
 * application is already running, or starts the application and shuts it down if starting fails. A
 * close request is cancelled and becomes a hide once the content dialog service has hidden its
 * dialog, with isClosing blocking re-entry. Destroy is the path that really closes the window, and
 * OnClosed then schedules a forced application shutdown five seconds later.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using Prism.Regions;
using EvteTo.Horizon.Client.Controls;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.UI.Controls;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.Views
{

    public class MainWindow : ModernWindow
    {

        private MainApplication app;
        private ILogger logger;

        /// <summary>
        /// The window is sized to the 900x720 default but never beyond the work area; for example,
        /// a 1366x680 work area gives a 900x680 window.
        /// </summary>
        public MainWindow(MainApplication app)
        {
            this.app = app;
            this.logger = app.GetLogger<MainWindow>();

            this.Loaded += OnLoaded;
            this.Closing += OnClosing;

            // The services are resolved on first access to Value, so they do not have to exist
            // when the window is built; callers treat a null Value as an absent service.
            this.contentDialogService = new(() => app.Container.TryResolve<IContentDialogService>());
            this.regionService = new(() => app.Container.TryResolve<IRegionService>());

            this.Title = Properties.Resources.ApplicationName;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Rect display = SystemParameters.WorkArea;
            this.Width = Math.Min(DefaultWidth, display.Width);
            this.Height = Math.Min(DefaultHeight, display.Height);

            this.Icon = app.Icon;

            SetInitialContent();
        }

        /// <summary>
        /// ForceClose also uses this to drop the region host before the window closes.
        /// </summary>
        private void SetInitialContent()
        {
            this.Content = new Image()
            {
                Width = 64,
                Height = 64,
                Source = new BitmapImage(new Uri("pack://application:,,,/Assets/viewclient.png")),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new(0, 0, 0, 64),
            };
        }

        private void SetRegion()
        {
            // This guard lets both OnLoaded and EnsureLoaded call SetRegion without creating the
            // region or registering the views twice.
            if (RegionManager.GetRegionName(this.Content as DependencyObject) == "MainRegion")
            {
                logger.For().Debug("The {Region} on main window is already set.", "MainRegion");
                return;
            }

            logger.For().Debug("Set {Region} on main window.", "MainRegion");

            var mainRegion = new ContentControl();
            RegionManager.SetRegionName(mainRegion, "MainRegion");
            this.Content = mainRegion;

            // Registration runs only when the region is newly created, so the early return above
            // also skips re-registration.
            RegisterTypes(app.Container);
        }

        /// <summary>
        /// Navigation views added without a key are registered under their type name. The
        /// authentication views use the given keys, and SmartCardAuthView answers to two of them.
        /// AboutView and ServerSettingsView are registered both as dialogs and as navigation
        /// targets.
        /// </summary>
        private void RegisterTypes(IContainerExtension container)
        {
            logger.For().Info("Registering types and views...");

            // content dialogs
            container.RegisterDialog<AboutView>(nameof(AboutView));
            container.RegisterDialog<FileInstallationView>(nameof(FileInstallationView));
            container.RegisterDialog<ServerSettingsView>(nameof(ServerSettingsView));

            // navigation regions
            container.RegisterForNavigation<RefreshingView>();
            container.RegisterForNavigation<ServersView>();
            container.RegisterForNavigation<NewServerView>();
            container.RegisterForNavigation<ConnectingView>();
            container.RegisterForNavigation<AuthenticatingView>();
            container.RegisterForNavigation<ConnectFailedView>();
            container.RegisterForNavigation<AuthenticationFailedView>();
            container.RegisterForNavigation<EntitlementsView>();
            container.RegisterForNavigation<LaunchingView>();
            container.RegisterForNavigation<LaunchFailedView>();
            container.RegisterForNavigation<LoggingOutView>();
            container.RegisterForNavigation<LoggedOutView>();
            container.RegisterForNavigation<NotInComplianceErrorView>();
            container.RegisterForNavigation<CertificateErrorView>();
            container.RegisterForNavigation<KioskConnectingView>();
            container.RegisterForNavigation<KioskLaunchingView>();
            container.RegisterForNavigation<ClientSettingsView>();
            container.RegisterForNavigation<ServerSettingsView>();
            container.RegisterForNavigation<AboutView>();

            // server authentication regions
            container.RegisterForNavigation<AnonymousLoginView>("AnonymousAuth");
            container.RegisterForNavigation<DisclaimerView>("Disclaimer");
            container.RegisterForNavigation<SecurIdPasscodeAuthView>("SecurIdPasscode");
            container.RegisterForNavigation<SecurIdNextTokencodeAuthView>("SecurIdNextTokencode");
            container.RegisterForNavigation<SecurIdPinChangeAuthView>("SecurIdPinChange");
            container.RegisterForNavigation<SecurIdWaitAuthView>("SecurIdWait");
            container.RegisterForNavigation<OAuthCodeView>("OAuthCode");
            container.RegisterForNavigation<PeerCertificateView>("PeerCertificate");
            container.RegisterForNavigation<SmartCardAuthView>("SmartCardAuth");
            container.RegisterForNavigation<SmartCardAuthView>("SmartCardReAuth");
            container.RegisterForNavigation<WindowsPasswordAuthView>("WindowsPassword");
            container.RegisterForNavigation<WindowsPasswordChangeAuthView>("WinPwdChange");
        }

        private void ApplyHWAccelerationPolicies()
        {
            // The pattern "is not true" treats both false and a null policy value as disabled. The
            // render mode is process-wide and is never switched back to hardware here.
            if (app.Policies.EnableHWAcceleration is not true)
            {
                logger.For().Info("The hardware acceleration is disabled.");
                // Force software rendering for WPF UI
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            logger.For().Info("The main window loaded.");

            // The property is read and discarded only so that its getter runs before the region is
            // set up.
            var _ = app.AppResources;

            this.app.RunOnUIThread(() =>
            {
                SetRegion();

                if (app.IsRunning)
                {
                    // application is already running, just go to the ServersView
                    this.regionService.Value?.SetReady("MainRegion", nameof(ServersView));
                }
                else
                {
                    // When Run returns false, the application is shut down instead of being left
                    // with an empty region.
                    if (app.Run() == false)
                    {
                        app.Shutdown();
                    }
                }
            }, true);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The minimum size is applied only after the first render, not in the constructor.
            this.MinWidth = MinimumWidth;
            this.MinHeight = MinimumHeight;

            ApplyHWAccelerationPolicies();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is always cancelled, so this handler never lets the window close itself. A
            // real close goes through ForceClose, which first unhooks this handler.
            e.Cancel = true;

            // A second close request arriving before the dialog hide finishes is ignored.
            if (this.isClosing == true)
            {
                logger.For().Debug("The main window is alrady going to closing.");
                return;
            }

            this.isClosing = true;

            logger.For().Info("The main window is closing.");

            this.contentDialogService.Value?.Hide(this, () =>
            {
                logger.For().Info("The main window is hidden instead of closed.");
                // Just hide the main window instead of closing
                Hide();

                // The application's closing logic runs after the window is hidden.
                this.app.RunOnUIThread(() =>
                {
                    app.OnClosing();
                }, true);

                // The flag is cleared only inside the hide callback, so the window can be hidden
                // again after it is shown later.
                this.isClosing = false;
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            logger.For().Info("The main window closed.");

            base.OnClosed(e);

            // After a five-second grace period, Shutdown is queued on the application dispatcher.
            // The null checks on Current cover the case where the application is already gone.
            Task.Delay(5000).ContinueWith((task, args) =>
            {
                logger.For().Info("Forcely shutdown the client application...");
                System.Windows.Application.Current?.Dispatcher.InvokeAsync(() => System.Windows.Application.Current?.Shutdown());
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Destroy is the counterpart to OnClosing: it actually closes the window.
        /// </summary>
        public void Destroy()
        {
            logger.For().Info("The main window is going to be destroyed.");

            // The flag is set first so that any OnClosing raised during teardown returns early.
            this.isClosing = true;

            if (this.contentDialogService.Value is not null)
            {
                logger.For().Debug("Close the content dialog...");

                // When the service exists, the close waits until the service has hidden its dialog
                // for this window.
                this.contentDialogService.Value.Hide(this, () =>
                {
                    ForceClose();
                });
            }
            else
            {
                ForceClose();
            }
        }

        /// <summary>
        /// EnsureLoaded performs the region and rendering setup that the Loaded and ContentRendered
        /// handlers would do. It does nothing once the window is loaded, because those handlers
        /// have already run.
        /// </summary>
        public void EnsureLoaded()
        {
            if (this.IsLoaded)
            {
                logger.For().Debug("The main window is already loaded.");
                return;
            }

            SetRegion();
            ApplyHWAccelerationPolicies();
        }

        private void ForceClose()
        {
            logger.For().Debug("Destroying the main window...");

            try
            {
                SetInitialContent();
                // Without this unhook, the unconditional cancel in OnClosing would stop this
                // Close.
                this.Closing -= OnClosing;
                Close();
            }
            catch (Exception e)
            {
                // If closing throws, the application is exited and shut down directly instead.
                logger.For().Exception(e, "Failed to close main window.");

                app.OnExit();
                app.Current.Shutdown();
            }
        }

        /// <summary>
        /// These sizes are in WPF device-independent units. The defaults are capped by the work
        /// area in the constructor, and the minimums are applied after the first render.
        /// </summary>
        private const double DefaultWidth = 900.0;
        private const double DefaultHeight = 720.0;
        private const double MinimumWidth = 600.0;
        private const double MinimumHeight = 480.0;

        private Lazy<IContentDialogService?> contentDialogService;
        private Lazy<IRegionService?> regionService;
        /// <summary>
        /// This flag is shared by OnClosing and Destroy so that overlapping close requests collapse
        /// into one.
        /// </summary>
        private bool isClosing = false;
    }

}
