/*
 * View model for an anonymous login screen that lets the user pick an account from a list and may
 * log in without waiting for the user. OnNavigatedTo takes the authentication screen from the
 * navigation parameters, builds one entry per anonymous account, chooses the one to select and can
 * call Login at once. Login writes the prompt preference, publishes a connecting event, submits
 * the chosen user name and remembers it as the last anonymous user. The server properties read
 * through the screen, so they return null, false or Unknown until navigation has set it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.Localization;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class AnonymousLoginViewModel : BindableBase, INavigationAware, INotifyPropertyChanged
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IGroupPolicies groupPolicies;
        private IStringLocalizer localizer;
        private DelegateCommand loginCommand;
        private DelegateCommand cancelCommand;
        private IAuthenticationScreen screen;
        private string account;
        private string defaultAccount;
        private IList<string> accounts;
        private UserNameViewModel selectedAccount;
        private IList<UserNameViewModel> anonymousAccounts;
        private string error;
        private bool isErrorFooterVisible;
        private bool alwaysUseThisAccount;

        public string ServerUrl
        {
            get { return screen?.Server.Uri.ToString(); }
        }
        public bool IsHideServerInfo
        {
            get { return screen?.Server?.IsHideServerInfo == true; }
        }
        public CertificateState ServerTrustState
        {
            get { return screen != null ? screen.Server.ServerTrustState : CertificateState.Unknown; }
        }
        public string Error
        {
            get { return error; }
            set
            {
                // Visibility is computed from the incoming value before it is stored, so the
                // footer shows only when group policy supplies footer text and the new error is
                // non-empty.
                IsErrorFooterVisible = !string.IsNullOrEmpty(ErrorFooterText) && !string.IsNullOrEmpty(value);
                SetProperty(ref error, value);
            }
        }
        public string ErrorFooterText
        {
            get { return groupPolicies.ErrorFooterText; }
        }
        public bool IsErrorFooterVisible
        {
            get { return isErrorFooterVisible; }
            set { SetProperty(ref isErrorFooterVisible, value); }
        }
        public UserNameViewModel SelectedAccount
        {
            get { return selectedAccount; }
            set { SetProperty(ref selectedAccount, value); }
        }
        public IList<UserNameViewModel> AnonymousAccounts
        {
            get { return anonymousAccounts; }
        }
        public bool AlwaysUseThisAccount
        {
            get { return alwaysUseThisAccount; }
            set { SetProperty(ref alwaysUseThisAccount, value); }
        }
        public string LastAnonymousUser
        {
            get { return screen?.Server.ServerPreference.LastAnonymousUser; }
            set
            {
                if (screen != null)
                {
                    screen.Server.ServerPreference.LastAnonymousUser = value;
                }
            }
        }
        public DelegateCommand LoginCommand
        {
            // Created on first access and reused after that.
            get { return loginCommand ?? (loginCommand = new DelegateCommand(Login)); }
        }
        public DelegateCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new DelegateCommand(
                    () => { screen.Server.CancelLogin(screen.IsReAuthentication); }));
            }
        }
        private void Login()
        {
            if (screen != null)
            {
                // Stored inverted: ticking "always use this account" turns the prompt off, and
                // OnNavigatedTo reads the flag back on the next visit to restore the tick.
                screen.Server.ServerPreference.AnonymousPrompt = !alwaysUseThisAccount;
                // The connecting event is published before the login is submitted; the user name
                // is saved afterwards and becomes the first choice on the next navigation.
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.SubmitAnonymousLogin(SelectedAccount.UserName);
                LastAnonymousUser = SelectedAccount.UserName;
            }
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        private void CreateAnonymousAccounts()
        {
            anonymousAccounts = new List<UserNameViewModel>();
            foreach (var userName in accounts)
            {
                // The default flag uses case-sensitive Equals, whereas the account matching in
                // OnNavigatedTo ignores case.
                anonymousAccounts.Add(new UserNameViewModel(userName, userName.Equals(defaultAccount), localizer));
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Later steps dereference the screen without a null check, so a screen parameter is
            // required here.
            this.screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>(Keys.Screen);
            this.Error = this.screen.Error;
            var parametricPreference = screen.Server?.ParametricPreference;
            AlwaysUseThisAccount = screen?.Server.ServerPreference.AnonymousPrompt == false;
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(IsHideServerInfo));
            RaisePropertyChanged(nameof(ServerTrustState));
            RaisePropertyChanged(nameof(Error));
            this.accounts = screen.GetValue<IList<string>>(Keys.AnonymousAccounts);
            this.defaultAccount = screen.GetValue<string>(Keys.AnonymousDefaultAccount);
            // Preference order is last anonymous user, then default account, then the first listed
            // account; First throws if both are null and the list is empty.
            this.account = LastAnonymousUser ?? defaultAccount ?? this.accounts.First();
            // A non-empty group policy account wins over the parametric preference; for example, a
            // policy value of "guest" is used even when the preference names another account.
            var unauthenticatedAccount = !string.IsNullOrEmpty(groupPolicies.UnauthenticatedAccessAccount) ? groupPolicies.UnauthenticatedAccessAccount : parametricPreference?.UnauthenticatedAccessAccount;
            // Compared ignoring case, so "Guest" matches a listed "guest" and replaces the account
            // chosen above.
            var existedUnauthenticatedAccount = !string.IsNullOrEmpty(unauthenticatedAccount) && accounts.Contains(unauthenticatedAccount, StringComparer.OrdinalIgnoreCase);
            if (existedUnauthenticatedAccount)
            {
                account = unauthenticatedAccount;
            }

            CreateAnonymousAccounts();
            // Falls back to the first entry when no name matches the chosen account, ignoring
            // case.
            this.SelectedAccount = anonymousAccounts.FirstOrDefault(item => item.UserName.CompareNoCase(account) == 0) ?? anonymousAccounts.First();
            RaisePropertyChanged(nameof(AnonymousAccounts));

            // A configured account that is missing from the list shows an error and blocks the
            // automatic login. Otherwise login starts at once when a remembered user has "always
            // use" set, when the configured account exists, or when there is only one account,
            // e.g. a list of just ["guest"].
            if (!string.IsNullOrEmpty(unauthenticatedAccount) && !existedUnauthenticatedAccount)
            {
                this.Error = string.Format(Properties.Resources.UnauthenticateddAccountNotFound_Format, unauthenticatedAccount);
            }
            else if ((LastAnonymousUser != null && AlwaysUseThisAccount) || existedUnauthenticatedAccount || accounts.Count == 1)
            {
                Login();
            }
        }

        /// <summary>
        /// The localizer is passed on to every account entry built in CreateAnonymousAccounts.
        /// </summary>
        public AnonymousLoginViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies, IStringLocalizer localizer)
        {
            this.eventAggregator = eventAggregator;
            this.groupPolicies = groupPolicies;
            this.localizer = localizer;
        }
    }
}
