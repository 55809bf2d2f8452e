/*
 * This navigation view defines all of its layout in XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class RefreshingView : UserControl
    {
        public RefreshingView()
        {
            InitializeComponent();
        }
    }

}
