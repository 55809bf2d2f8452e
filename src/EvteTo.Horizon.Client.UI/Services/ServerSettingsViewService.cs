/*
 * Both methods build the same three parameters from the server, the setting type and the optional
 * item name. NavigateToPage hands them to the subscribers of a Prism event and returns nothing.
 * ShowDialog passes them to the dialog service under a fixed view name and returns the window it
 * opened.
 */
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

// Opens the server settings as a page (ServerSettingsNavigationEvent) or as a modeless dialog, with the
// parameters ServerSettingsViewModel reads: "server", "selectedItemType", "selectedItemName".
public class ServerSettingsViewService : IServerSettingsViewService
{
    /// <summary>
    /// The name the dialog is registered under. Only ShowDialog uses it; the page path leaves
    /// choosing the view to the event's subscribers.
    /// </summary>
    private const string ViewName = "ServerSettingsView";

    private readonly IDialogServiceEx dialogService;
    private readonly IEventAggregator eventAggregator;

    public ServerSettingsViewService(IDialogServiceEx dialogService, IEventAggregator eventAggregator)
    {
        this.dialogService = dialogService;
        this.eventAggregator = eventAggregator;
    }

    public void NavigateToPage(IServer server, SettingType pages, string? parameter)
    {
        var parameters = new NavigationParameters
        {
            { "server", server },
            { "selectedItemType", pages },
            { "selectedItemName", parameter },
        };

        // Publishing does not navigate by itself; nothing is shown unless a subscriber acts on the
        // event.
        eventAggregator.GetEvent<ServerSettingsNavigationEvent>().Publish(parameters);
    }

    public IDialogWindowEx ShowDialog(IServer server, SettingType pages, string? parameter)
    {
        var parameters = new DialogParameters
        {
            { "server", server },
            { "selectedItemType", pages },
            { "selectedItemName", parameter },
        };

        return dialogService.ShowModaless(ViewName, parameters);
    }
}
