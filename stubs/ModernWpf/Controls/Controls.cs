// Stand-in for ModernWpfUI (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls;

public enum PasswordRevealMode
{
    Peek,
    Hidden,
    Visible,
}

[ContentProperty(nameof(Content))]
public class Flyout : FlyoutBase
{
    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(nameof(Content), typeof(UIElement), typeof(Flyout));

    public UIElement Content
    {
        get => (UIElement)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    protected override UIElement CreatePresenter() => new Border
    {
        Background = SystemColors.ControlBrush,
        BorderBrush = SystemColors.ActiveBorderBrush,
        BorderThickness = new Thickness(1),
        Padding = new Thickness(12),
        Child = Content,
    };
}

// A button that shows its label (when it has no content) and opens its flyout when clicked.
public class AppBarButton : Button
{
    public static readonly DependencyProperty FlyoutProperty =
        DependencyProperty.Register(nameof(Flyout), typeof(FlyoutBase), typeof(AppBarButton));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(AppBarButton), new PropertyMetadata(null, OnLabelChanged));

    public FlyoutBase Flyout
    {
        get => (FlyoutBase)GetValue(FlyoutProperty);
        set => SetValue(FlyoutProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (AppBarButton)d;
        if (button.Content == null || Equals(button.Content, e.OldValue))
        {
            button.Content = e.NewValue;
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        Flyout?.ShowAt(this);
    }
}
