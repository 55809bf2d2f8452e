/*
 * This ModernWpf ContentDialog takes all of its content from XAML.
 */
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class ServerLogOffConfirmView : ContentDialog
    {
        public ServerLogOffConfirmView()
        {
            InitializeComponent();
        }
    }

}
