/*
 * Items is rebuilt from the preference's saved servers on each navigation here and after each
 * delete. It holds one ServerItem per server, resolved through the server service, followed by the
 * single shared add-server tile. The add, settings and about commands only publish events for
 * others to act on, and leaving the page saves the preference.
 */
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// The saved servers (ServerItem) followed by the add-server tile (AddServerItem).
internal class ServersViewModel : BindableBase, INavigationAware
{
    private readonly IServerService serverService;
    private readonly IPreference preference;
    private readonly IEventAggregator eventAggregator;
    /// <summary>
    /// One instance reused by every Load, so the tile keeps its identity across rebuilds.
    /// </summary>
    private readonly AddServerItem addServerItem = new();
    private DelegateCommand addServerCommand;
    private DelegateCommand<ServerItem> deleteCommand;
    private DelegateCommand settingsCommand;
    private DelegateCommand aboutCommand;

    public ServersViewModel(IServerService serverService, IPreference preference, IEventAggregator eventAggregator)
    {
        this.serverService = serverService;
        this.preference = preference;
        this.eventAggregator = eventAggregator;
    }

    public ObservableCollection<object> Items { get; } = new();

    public DelegateCommand AddServerCommand => addServerCommand ??= new DelegateCommand(() => eventAggregator.GetEvent<NewServerAddingEvent>().Publish());

    /// <summary>
    /// The item deletes itself. The whole list is then reloaded from the preference rather than
    /// just dropping the item, so it matches the preference's servers.
    /// </summary>
    public DelegateCommand<ServerItem> DeleteCommand => deleteCommand ??= new DelegateCommand<ServerItem>(item =>
    {
        item?.DeleteCommand.Execute();
        Load();
    });

    public DelegateCommand SettingsCommand => settingsCommand ??= new DelegateCommand(() => eventAggregator.GetEvent<ClientSettingsNavigationEvent>().Publish());

    public DelegateCommand AboutCommand => aboutCommand ??= new DelegateCommand(() => eventAggregator.GetEvent<AboutViewNavigationEvent>().Publish());

    private void Load()
    {
        Items.Clear();
        // ToList iterates a snapshot of the saved servers rather than the live collection.
        foreach (var serverPreference in preference.Servers.ToList())
        {
            Items.Add(new ServerItem(serverService.Resolve(serverPreference.Uri), serverService, preference));
        }

        Items.Add(addServerItem);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Saves the preference when the page is left, including any deletes made on it.
        preference.Save();
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        Load();
    }
}
