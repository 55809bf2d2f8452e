/*
 * A ModernWpf content dialog; its constructor only loads its XAML markup.
 */
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.UI.Views;

public partial class SwitchProtocolView : ContentDialog
{
    public SwitchProtocolView()
    {
        InitializeComponent();
    }
}
