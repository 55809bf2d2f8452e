/*
 * A ModernWpf content dialog; its constructor only loads its XAML markup.
 */
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.UI.Views;

public partial class BrokerSessionTimeoutView : ContentDialog
{
    public BrokerSessionTimeoutView()
    {
        InitializeComponent();
    }
}
