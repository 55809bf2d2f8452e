using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.SdkExtensions;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Properties;
using EvteTo.Horizon.Client.UI.ViewModels;
using EvteTo.Horizon.Client.UI.Views;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.UI.Services
{
   /// <summary>
   /// Kiosk flow. It shows the main window, connects, and launches the first non-collaboration
   /// entitlement once. On any error it records an exit code, title and message, then shuts the
   /// server down. OnClientQuit shows the recorded error briefly before exiting.
   /// </summary>
   internal class KioskAppService : BaseApplicationService
   {
      private const int CloseErrorDialogDelayMS = 2000;     // Delay in ms

      private bool alreadyLaunched;
      private string errorTitle = string.Empty;
      private string errorMessage = string.Empty;

      private readonly IEventAggregator eventAggregator;
      private readonly IRegionService regionService;
      private readonly IContentDialogService contentDialogService;
      private readonly INotificationService notificationService;
      private readonly ILogger logger;
      private readonly IStringLocalizer localizer;

      protected override ILogger Logger => logger;

      public KioskAppService(IApplication app,
                             IRegionService regionService,
                             IContentDialogService contentDialogService,
                             INotificationService notificationService,
                             IClientService clientService,
                             IServerService serverService,
                             IEventAggregator eventAggregator,
                             IStringLocalizer localizer) : base(app, clientService, serverService)
      {
         logger = app.GetLogger<KioskAppService>();
         this.eventAggregator = eventAggregator;
         this.regionService = regionService;
         this.contentDialogService = contentDialogService;
         this.notificationService = notificationService;
         this.localizer = localizer;
      }

      private async Task<ContentDialogResult> ShowContentDialogAsync(ContentDialog dialog, bool showInTaskbar = true)
      {
         // MainWindow is passed as both owner and category, so only one kiosk dialog shows at a
         // time. A new one hides the previous.
         return await contentDialogService.ShowAsync(dialog, MainWindow, MainWindow, false, showInTaskbar).ConfigureAwait(true);
      }

      public override void Startup()
      {
         if (MainWindow is ModernWindow win)
         {
            // Sets the settings to avoid end user could manipulate the window size and cause unexpected result.
            win.CanClose = false;
            win.CanResize = false;
         }
         // The window is shown before reading its handle. With no window the handle is zero, and
         // the client quits without starting the server.
         MainWindow?.Show();

         logger.For().Debug("Starting {service} ...", nameof(KioskAppService));
         IntPtr hwnd = MainWindow?.Handle() ?? IntPtr.Zero;
         clientService.MainWindowHandle = hwnd;
         // startup client service.
         if (hwnd == IntPtr.Zero || !clientService.Initialize())
         {
            OnClientQuit();
            return;
         }
         // startup server service.
         serverService.Startup();
      }

      public override void Shutdown()
      {
         // Error handlers set exitCode, errorTitle and errorMessage before calling this, so
         // OnClientQuit finds them already set.
         serverService.Shutdown(true);
      }

      public override void OnClientQuit()
      {
         // error during occurred during running
         if (!string.IsNullOrEmpty(errorMessage) && !string.IsNullOrEmpty(errorTitle))
         {
            logger.For().Error("Client is about to quit due to\r\n{title}\r\n{error}", errorTitle, errorMessage);
            var context = new ContentDialogContextView()
            {
               DataContext = new ContentDialogContextViewModel(groupPolicies, errorMessage)
            };
            var dialog = contentDialogService.CreateReadableContentDialog(errorTitle, context);
            dialog.PrimaryButtonText = Resources.OK_Text;
            dialog.DefaultButton = ContentDialogButton.Primary;

            // workaround the dialog is the topmost window, and we need to wait 'a short period' of time to exit the client.
            _ = ShowContentDialogAsync(dialog).ConfigureAwait(true);
            _ = Task.Delay(CloseErrorDialogDelayMS).ContinueWith((task, args) =>
            {
               // The continuation may run off the UI thread, so Shutdown is marshalled back to it.
               app.RunOnUIThread(() =>
               {
                  app.Shutdown(exitCode);
               });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
         }
         else
         {
            // normal shutdown.
            app.Shutdown(exitCode);
         }
      }

      public override void OnServerAuthenticate(IAuthenticationScreen screen)
      {
         string errMsg;
         var keepPaths = new List<string> { "AnonymousAuth",
                                            "SmartCardAuth",
                                            "SmartCardReAuth" };
         if (screen.AutoLogin(groupPolicies, out errMsg, keepPaths, true))
         {
            // let broker do the authentication ...
         }
         else
         {
            logger.For().Error("{Error}", errMsg);

            exitCode = ExitCode.AuthenticationFailed;
            errorTitle = Resources.AuthenticationFailed_Text;
            errorMessage = errMsg;
            // login failed, there is no chance for broker to authenticate, terminating the client now.
            Shutdown();
         }
      }

      public override void OnServerAuthenticationFailed(Events.ServerAuthenticationFailedEventArgs args)
      {
         base.OnServerAuthenticationFailed(args);

         exitCode = ExitCode.AuthenticationFailed;
         errorTitle = Resources.AuthenticationFailed_Text;
         errorMessage = args.Error;
         // login failed, there is no chance for broker to authenticate, terminating the client now.
         Shutdown();
      }

      public override void OnServerCertificateError(Events.ServerCertificateErrorEventArgs args)
      {
         // no one is there to trust the certificate: only a client set not to verify certificates passes it.
         if ((args.PeerCertificateErrorCode == PeerCertificateErrorCode.ErrUntrustedSelfSigned ||
              args.PeerCertificateErrorCode == PeerCertificateErrorCode.ErrCertificateName) &&
             (groupPolicies.CertificateVerification ?? preference.CertificateVerification) == CertificateVerifyMode.CertCheckModeNone)
         {
            logger.For().Warn("Self-signed certificate detected in '{ServerURL}'.", args.Url);
            // server is self-signed certificate, proceed ...
            args.Server?.ProceedToConnection(args.SecondaryConnection);
         }
         else
         {
            logger.For().Error("Failed to connect to '{ServerURL}' for error '{Error}'", args.Url, args.Error);
            exitCode = ExitCode.CertificateError;
            errorTitle = Resources.CertificateError_Text;
            errorMessage = args.Error;

            // application will be terminated since the certificate error dialog is never displayed.
            // to force the error to be caught by the tenant user, we force it on an error dialog briefly before closing.
            Shutdown();
         }
      }

      public override void OnServerConnecting(IServer server)
      {
         base.OnServerConnecting(server);
         regionService.NavigateTo("KioskConnectingView", "MainRegion",
                                  new NavigationParameters { { "server", server } });
         // show the window on OnServerConnecting event.
         MainWindow?.Show();
      }

      public override void OnServerConnectionFailed(Events.ConnectionFailedEventArgs args)
      {
         base.OnServerConnectionFailed(args);

         exitCode = ExitCode.ServerConnectionError;
         errorTitle = Resources.ConnectionFailed_Text;
         errorMessage = args.Error;
         // login failed, terminating the client now.
         Shutdown();
      }

      public override void OnServerError(Events.ServerGeneralErrorEventArgs args)
      {
         base.OnServerError(args);
         exitCode = args.ExitCode;
         errorTitle = args.Kind.GetDescription();
         errorMessage = args.Message;
         // termitate the application
         Shutdown();
      }

      public override void OnServerLoaded(IServer server)
      {
         base.OnServerLoaded(server);
         if (alreadyLaunched)
         {
            logger.LogDebug("Don't request launch when entitlements loaded that may cause multiple time launch.");
            return;
         }
         // The flag is set before launching, even when nothing is found, so a later entitlement
         // reload cannot launch a second time.
         alreadyLaunched = true;
         // Collaboration entitlements are skipped, and the first remaining one is launched.
         var entitlement = server.GetEntitlements().FirstOrDefault(e => !e.IsCollaboration);
         if (entitlement != null)
         {
            logger.For().Debug("Launch first entitlement {name} in unattended (kiosk) mode.", entitlement.Name);
            serverService.RequestEntitlementAction(new EntitlementLaunchRequest(serverService)
            {
               Entitlement = entitlement.Id,
               ParametricPreference = server.ParametricPreference
            });
         }
         else
         {
            logger.For().Error("No entitlement for unattended (kiosk) mode launch.");
            OnServerEntitlementNotFound();
         }
      }

      public override void OnServerTimeout(Events.BrokerTimeoutEventArgs args)
      {
         base.OnServerTimeout(args);
         // A running forever session keeps the client alive past a broker timeout.
         if (args.Server.HasMeaningfulForeverSession)
         {
            logger.For().Info("Don't quit client as there is meaningful forever session running.");
         }
         else
         {
            exitCode = ExitCode.ServerSessionTimedOut;
            errorTitle = Resources.BrokerSessionTimedout_Title;
            errorMessage = Resources.BrokerSessionTimedout_Text;
            // termitate the application
            Shutdown();
         }
      }

      public override async void OnServerTimeoutWarn(Events.BrokerSessionTimeoutWarningEventArgs args)
      {
         base.OnServerTimeoutWarn(args);
         // A non-positive warning time shows nothing.
         if (args.WarningTime > 0)
         {
            // show user notification.
            var dialog = new BrokerSessionTimeoutWarningView()
            {
               DataContext = new BrokerSessionTimeoutWarningViewModel(localizer, args.WarningTime, args.WarningMessage)
            };
            await ShowContentDialogAsync(dialog).ConfigureAwait(true);
         }
      }

      public override async void OnServerSwitchProtocol(Events.SwitchProtocolEventArgs args)
      {
         base.OnServerSwitchProtocol(args);
         var dialog = new SwitchProtocolView()
         {
            DataContext = new SwitchProtocolViewModel(args.EntitlementId, args.ExistingProtocol, args.Server)
         };
         // ALWAYS prompt for disconnecting session in kiosk mode.
         await contentDialogService.ShowAsync(dialog, MainWindow, MainWindow, false, false).ConfigureAwait(true);
      }

      public override void OnSessionConnected(ISession session)
      {
         // Once the session is up, the kiosk window is hidden.
         app.MainWindow?.Hide();
         // we don't care about the subsequent broker notification When it arrives, but keep the connection for future usage.
         serverService.IsBackground = true;
      }

      public override void OnSessionDisconnected(Events.SessionDisconnectedEventArgs args)
      {
         base.OnSessionDisconnected(args);
         // an error that cause the auto-disconnect
         if (!string.IsNullOrEmpty(args.Error))
         {
            exitCode = ExitCode.LaunchFailed;
            errorTitle = Resources.GeneralError_Title;
            errorMessage = args.Error;
            // termitate the application
            Shutdown();
         }
      }

      public override void OnSessionLaunchFailed(Events.LaunchFailedEventArgs args)
      {
         base.OnSessionLaunchFailed(args);
         exitCode = ExitCode.LaunchFailed;
         errorTitle = Resources.LaunchFailed_Text;
         errorMessage = args.ErrorMessage;
         // termitate the application
         Shutdown();
      }

      public override void OnServerEntitlementNotFound()
      {
         base.OnServerEntitlementNotFound();
         exitCode = ExitCode.EntitlementNotFound;
         errorTitle = Resources.NotEntitledError_Title;
         errorMessage = Resources.EntitlementNotFound_Text;
         // termitate the application
         Shutdown();
      }

      public override void OnSessionLaunching(Events.SessionLaunchingEventArgs args)
      {
         base.OnSessionLaunching(args);
         regionService.NavigateTo("KioskLaunchingView", "MainRegion",
                                  new NavigationParameters
                                  {
                                     { "server", args.Server },
                                     { "launchItem", args.Entitlement }
                                  });
      }

      public override void OnSessionLaunchCancelled(IServer server)
      {
         base.OnSessionLaunchCancelled(server);

         // Don't quit UA/Kiosk client because the application model is changed
         // to stay always-on. As a result, the kiosk client will stay on the
         // Connecting screen to simplify the configuration. But in the old
         // application model, the connecting screen might fade out and then show
         // a list of desktops and applications.

         serverService.Shutdown(false);
      }
   }
}
