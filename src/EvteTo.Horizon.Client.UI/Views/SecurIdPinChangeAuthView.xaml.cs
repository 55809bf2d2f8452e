/*
 * This code-behind only loads the SecurIdPinChange authentication view's XAML.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class SecurIdPinChangeAuthView : UserControl
    {
        public SecurIdPinChangeAuthView()
        {
            InitializeComponent();
        }
    }

}
