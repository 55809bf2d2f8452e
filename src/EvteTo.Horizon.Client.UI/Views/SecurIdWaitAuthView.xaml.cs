/*
 * This code-behind only loads the SecurIdWait authentication view's XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class SecurIdWaitAuthView : UserControl
    {
        public SecurIdWaitAuthView()
        {
            InitializeComponent();
        }
    }

}
