/*
 * Backs a settings page that lists three setting sections and loads and saves preferences around
 * navigation. Reaching the page reloads the shared preference object, keeps the navigation journal
 * for the back command and selects the first section. Leaving the page saves the preference
 * object.
 */
using EvteTo.Horizon.Client.UI.ViewModels.Settings;
using Microsoft.Extensions.Localization;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Linq;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class ClientSettingsViewModel : BindableBase, INavigationAware
    {
        private IStringLocalizer localizer;
        private IPreference preference;
        private IApplicationResources applicationResources;
        private object selectedItem;
        private DelegateCommand goBackCommand;
        private ObservableCollection<object> settingItems;
        private IRegionNavigationJournal journal;
        private IGroupPolicies groupPolicies;
        private IClientService clientService;

        public ObservableCollection<object> SettingItems
        {
            // Built once on first access and reused on later visits. All three sections receive
            // the same preference, policy and resource objects, and their order decides which one
            // is selected first.
            get => this.settingItems ??= new ObservableCollection<object>()
                                                              {
                                                                  new DataSharingViewModel(preference, applicationResources, groupPolicies, clientService),
                                                                  new SSLSettingViewModel(preference, localizer, applicationResources, groupPolicies),
                                                                  new BlastSettingViewModel(preference, applicationResources, groupPolicies, clientService)
                                                              };
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        public DelegateCommand GoBackCommand
        {
            // Uses the journal captured in OnNavigatedTo, so going back only works after the page
            // has been navigated to.
            get => goBackCommand ??= new DelegateCommand(() => journal.GoBack());
        }

        public ClientSettingsViewModel(IPreference preference, IStringLocalizer localizer, IApplicationResources applicationResources, IGroupPolicies groupPolicies, IClientService clientService)
        {
            this.localizer = localizer;
            this.preference = preference;
            this.applicationResources = applicationResources;
            this.groupPolicies = groupPolicies;
            this.clientService = clientService;
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.journal = navigationContext.NavigationService.Journal;
            // Reloaded on every visit so the sections start from the stored values.
            preference.Load();

            this.SelectedItem = this.SettingItems.FirstOrDefault();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the page by any navigation, including GoBackCommand, writes the edited
            // values.
            preference.Save();
        }
    }
}
