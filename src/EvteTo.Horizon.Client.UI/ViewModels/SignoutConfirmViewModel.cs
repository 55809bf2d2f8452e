/*
 * Backs the dialog that confirms signing out of one server. It shows that server's name, and its
 * confirm command, built on first read and reused afterwards, disconnects the server.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// Confirms signing out of a server (EntitlementsViewModel.SignOutCommand).
public class SignoutConfirmViewModel : BindableBase
{
    private readonly IServer server;
    private DelegateCommand signOutServer;

    public SignoutConfirmViewModel(IServer server)
    {
        this.server = server;
    }

    public string ServerName => server.Name;

    public ICommand SignOutConfirmed => signOutServer ??= new DelegateCommand(() => server?.Disconnect(false));
}
