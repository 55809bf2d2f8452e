// Stand-in for ModernWpfUI (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls;

public enum PasswordRevealMode
{
    Hidden,
    Visible,
}

// A flyout that shows its content in a bordered box.
[ContentProperty(nameof(Content))]
public class Flyout : FlyoutBase
{
    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(nameof(Content), typeof(UIElement), typeof(Flyout), new PropertyMetadata(null, OnContentChanged));

    public UIElement Content
    {
        get => (UIElement)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((Flyout)d).Popup.Child = new Border
    {
        Background = SystemColors.ControlBrush,
        BorderBrush = SystemColors.ActiveBorderBrush,
        BorderThickness = new Thickness(1),
        Padding = new Thickness(12),
        Child = (UIElement)e.NewValue,
    };
}

// A button that opens its flyout when clicked.
public class AppBarButton : Button
{
    public static readonly DependencyProperty FlyoutProperty =
        DependencyProperty.Register(nameof(Flyout), typeof(FlyoutBase), typeof(AppBarButton));

    public FlyoutBase Flyout
    {
        get => (FlyoutBase)GetValue(FlyoutProperty);
        set => SetValue(FlyoutProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        Flyout?.ShowAt(this);
    }
}
