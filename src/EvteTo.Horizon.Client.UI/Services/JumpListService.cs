using System.Windows;
using System.Windows.Shell;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.Services;

// The taskbar jump list: one task per saved server, starting the client with its URI "evteto-horizon-client://server/"
// (a running client is handed the URI and connects).
public class JumpListService : IJumpListService
{
    private readonly IPreference preference;

    public JumpListService(IPreference preference)
    {
        this.preference = preference;
    }

    public Task SetUpAsync()
    {
        var list = new JumpList { ShowFrequentCategory = false, ShowRecentCategory = false };
        foreach (var server in preference.Servers)
        {
            list.JumpItems.Add(new JumpTask
            {
                Title = server.Uri.Authority,
                ApplicationPath = Environment.ProcessPath,
                Arguments = $"{ParametricLauncher.UriScheme}://{server.Uri.Authority}/",
            });
        }

        JumpList.SetJumpList(Application.Current, list);
        list.Apply();
        return Task.CompletedTask;
    }
}
