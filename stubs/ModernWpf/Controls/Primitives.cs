// Stand-in for ModernWpfUI (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls.Primitives;

// Windows keep the plain WPF chrome in the stand-in: the flag is kept on the window for whoever reads it.
public static class WindowHelper
{
    public static readonly DependencyProperty UseModernWindowStyleProperty =
        DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false));

    public static bool GetUseModernWindowStyle(Window window) => (bool)window.GetValue(UseModernWindowStyleProperty);

    public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);
}

// A flyout is a light-dismiss popup placed under its target.
public abstract class FlyoutBase : DependencyObject
{
    private Popup popup;

    protected abstract UIElement CreatePresenter();

    public void ShowAt(FrameworkElement placementTarget)
    {
        popup ??= new Popup { StaysOpen = false, Placement = PlacementMode.Bottom, Child = CreatePresenter() };
        popup.PlacementTarget = placementTarget;
        popup.DataContext = placementTarget.DataContext;
        popup.IsOpen = true;
    }

    public void Hide()
    {
        if (popup != null)
        {
            popup.IsOpen = false;
        }
    }
}

public static class FlyoutService
{
    public static readonly DependencyProperty FlyoutProperty =
        DependencyProperty.RegisterAttached("Flyout", typeof(FlyoutBase), typeof(FlyoutService), new PropertyMetadata(null, OnFlyoutChanged));

    public static FlyoutBase GetFlyout(Button button) => (FlyoutBase)button.GetValue(FlyoutProperty);

    public static void SetFlyout(Button button, FlyoutBase value) => button.SetValue(FlyoutProperty, value);

    private static void OnFlyoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Button button && e.OldValue == null)
        {
            button.Click += (_, _) => GetFlyout(button)?.ShowAt(button);
        }
    }
}
