/*
 * Wraps one server for a reconnect prompt. Its command is created once on first read and calls
 * GetStuffBack on the server passed to the constructor.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class ReconnectConfirmViewModel : BindableBase
    {
        private IServer server = null;
        private DelegateCommand reconnectToServer;

        public ICommand ReconnectToServer => reconnectToServer ?? (reconnectToServer = new DelegateCommand(() => { server.GetStuffBack(); }));

        public ReconnectConfirmViewModel(IServer server)
        {
            this.server = server;
        }
    }
}
