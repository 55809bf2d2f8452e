// Stand-in for ModernWpfUI (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls.Primitives;

// Windows keep the plain WPF chrome in the stand-in: the flag is kept on the window for whoever reads it.
public static class WindowHelper
{
    public static readonly DependencyProperty UseModernWindowStyleProperty =
        DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false));

    public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);
}

// A flyout is a light-dismiss popup placed under its target.
public abstract class FlyoutBase : DependencyObject
{
    // Made with the flyout, so that its content is in the popup's tree (bindings there find the popup) before it shows.
    protected Popup Popup { get; } = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

    public void ShowAt(FrameworkElement placementTarget)
    {
        Popup.PlacementTarget = placementTarget;
        Popup.DataContext = placementTarget.DataContext;
        Popup.IsOpen = true;
    }

    public void Hide() => Popup.IsOpen = false;
}
