/*
 * This code-behind only loads the SecurIdNextTokencode authentication view's XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class SecurIdNextTokencodeAuthView : UserControl
    {
        public SecurIdNextTokencodeAuthView()
        {
            InitializeComponent();
        }
    }

}
