/*
 * Opens a server's settings at a chosen setting type and optional item, either as a page or as a
 * dialog whose window is returned.
 */
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IServerSettingsViewService
{
    void NavigateToPage(IServer server, SettingType pages, string? parameter);

    IDialogWindowEx ShowDialog(IServer server, SettingType pages, string? parameter);
}
