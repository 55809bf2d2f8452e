/*
 * This code-behind builds this NotifyIcon subclass from its XAML markup.
 */
using EvteTo.Horizon.Client.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class NotifyIconHost : NotifyIcon
    {
        public NotifyIconHost()
        {
            InitializeComponent();
        }
    }

}
