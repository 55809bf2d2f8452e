/*
 * Drives the SecurID PIN-change sign-in screen. When Prism navigates here with a "screen"
 * parameter named SecurIdPinChange, OnNavigatedTo takes that screen, resets both PIN fields,
 * copies its error, and reads the pre-filled new PIN and its read-only flag from the screen's
 * "@newPin" and "@newPinReadOnly" values. The bound PIN boxes feed NewPin and ConfirmPin, and
 * LoginCommand stays disabled until NewPin holds at least one character. Running LoginCommand
 * publishes ServerConnectingEvent for the screen's server, submits both PINs to that server, and
 * then empties and drops them; CancelCommand disconnects the server instead.
 */
using ModernWpf.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Security;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class SecurIdPinChangeAuthViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IGroupPolicies groupPolicies;

        private DelegateCommand cancelCommand;
        private DelegateCommand loginCommand;

        /// <summary>
        /// Replaced on each OnNavigatedTo and null before the first one; the server-facing getters
        /// treat null as having no server.
        /// </summary>
        private IAuthenticationScreen screen;
        private string error;
        private SecureString newPin;
        private SecureString confirmPin;
        private bool isErrorFooterVisible;

        [Obsolete("SecurIdPinChange behavior has not been reviewed to work with the app.")]
        private bool newPinBoxEnabled = true;
        [Obsolete("SecurIdPinChange behavior has not been reviewed to work with the app.")]
        private PasswordRevealMode pinBoxRevealMode = PasswordRevealMode.Hidden;
        public SecurIdPinChangeAuthViewModel(
            IEventAggregator eventAggregator, 
            IGroupPolicies groupPolicies)
        {
            this.eventAggregator = eventAggregator;
            this.groupPolicies = groupPolicies;
        }

        /// <summary>
        /// A null NewPin gives null &gt; 0, which is false. ConfirmPin is not checked, and its
        /// setter raises no re-check.
        /// </summary>
        private bool CanLogin()
        {
            return NewPin?.Length > 0;
        }

        /// <summary>
        /// Passes the backing fields, so the overload receives the same SecureString instances that
        /// the view bound.
        /// </summary>
        private void Login()
        {
            Login(newPin, confirmPin);
        }

        /// <summary>
        /// Without a screen nothing is submitted, but the PINs are still emptied.
        /// </summary>
        private void Login(SecureString newPin, SecureString confirmPin)
        {
            if (screen != null)
            {
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.SubmitSecurIdPinChange(newPin, confirmPin);
            }

            // Empties the instances that were just passed to SubmitSecurIdPinChange and then drops
            // them. Assigning null through NewPin also re-runs CanLogin, which disables
            // LoginCommand.
            NewPin?.Clear();
            ConfirmPin?.Clear();
            NewPin = null;
            ConfirmPin = null;
        }

        public string ServerUrl => screen?.Server.Uri.ToString();

        public bool IsHideServerInfo
        {
            get => screen?.Server?.IsHideServerInfo == true;
        }

        /// <summary>
        /// Reports NotTrusted when no screen has arrived yet.
        /// </summary>
        public CertificateState ServerTrustState
        {
            get
            {
                if (screen != null)
                {
                    return screen.Server.ServerTrustState;
                }

                return CertificateState.NotTrusted;
            }
        }

        public SecureString NewPin
        {
            get
            {
                return newPin;
            }
            set
            {
                SetProperty(ref newPin, value);
                // CanLogin is re-evaluated whenever the NewPin object is replaced.
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public SecureString ConfirmPin
        {
            get
            {
                return confirmPin;
            }

            set
            {
                SetProperty(ref confirmPin, value);
            }
        }

        public bool NewPinBoxEnabled
        {
            get
            {
                return newPinBoxEnabled;
            }
            
            private set
            {
                SetProperty(ref newPinBoxEnabled, value);
            }
        }

        public PasswordRevealMode PinBoxRevealMode
        {
            get
            {
                return pinBoxRevealMode;
            }

            private set
            {
                SetProperty(ref pinBoxRevealMode, value);
            }
        }

        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                // The footer flag is computed from the incoming value before it is stored, and it
                // is true only when the policy footer text and the new error are both non-empty.
                // For example, a non-empty footer text with a null error gives false.
                IsErrorFooterVisible = !string.IsNullOrEmpty(ErrorFooterText) && !string.IsNullOrEmpty(value);
                
                SetProperty(ref error, value);
            }
        }

        public string ErrorFooterText => groupPolicies.ErrorFooterText;

        public bool IsErrorFooterVisible
        {
            get => this.isErrorFooterVisible;
            set => SetProperty (ref this.isErrorFooterVisible,  value);
        }

        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new Prism.Commands.DelegateCommand(() =>
        {
            screen.Server.Disconnect(false);
        }));

        /// <summary>
        /// CanLogin decides whether the command is enabled, and NewPin's setter triggers the
        /// re-check.
        /// </summary>
        public DelegateCommand LoginCommand => loginCommand ?? (loginCommand = new Prism.Commands.DelegateCommand(Login, CanLogin));

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // A missing parameter gives a null Name, so the method returns false.
            if (navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen")?.Name == "SecurIdPinChange")
            {
                return true;
            }

            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen");
            // Clears PINs left over from an earlier visit before the screen's values are read.
            NewPin = null;
            ConfirmPin = null;
            Error = screen.Error;

            // The new-PIN box is editable unless the screen marks the PIN as read-only.
            NewPinBoxEnabled = !screen.GetValue<bool>("@newPinReadOnly");
            NewPin = screen.GetValue<SecureString>("@newPin");
            // Reads the field that NewPin just set. A pre-filled PIN is shown in clear text, while
            // a null or empty PIN stays hidden.
            PinBoxRevealMode = (newPin?.Length > 0) ? PasswordRevealMode.Visible : PasswordRevealMode.Hidden;

            // These getters read screen, which was assigned without a notifying setter, so the
            // bindings must be told to refresh.
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(ServerTrustState));

            // Error is raised again because SetProperty does not notify when the new error equals
            // the old one.
            RaisePropertyChanged(nameof(Error));
            RaisePropertyChanged(nameof(IsHideServerInfo));
        }
    }
}
