using System.Windows;

namespace EvteTo.Horizon.Client.UI.Views;

// The software update window (AutoUpdateViewModel), opened from the entitlement list.
public partial class AutoUpdateView : Window
{
    public AutoUpdateView()
    {
        // Builds the window's content from the matching XAML markup.
        InitializeComponent();
    }
}
