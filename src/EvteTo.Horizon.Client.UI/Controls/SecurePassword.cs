using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Controls;

// A PasswordBox cannot bind its password: SecurePassword.Value="{Binding Passcode}" hands a copy of the typed
// SecureString to the view model on each change, and clears the box when the view model sets null.
public static class SecurePassword
{
    // The default is a sentinel, so that the first bound value (null) also hooks the box.
    private static readonly SecureString Unset = new();
    private static bool updating;

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.RegisterAttached("Value", typeof(SecureString), typeof(SecurePassword),
                                            new FrameworkPropertyMetadata(Unset, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public static SecureString GetValue(DependencyObject element) => (SecureString)element.GetValue(ValueProperty);

    public static void SetValue(DependencyObject element, SecureString value) => element.SetValue(ValueProperty, value);

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PasswordBox box || updating)
        {
            return;
        }

        box.PasswordChanged -= OnPasswordChanged;
        box.PasswordChanged += OnPasswordChanged;

        if (e.NewValue is not SecureString { Length: > 0 } && box.SecurePassword.Length > 0)
        {
            updating = true;
            box.Clear();
            updating = false;
        }
    }

    private static void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (updating)
        {
            return;
        }

        updating = true;
        var box = (PasswordBox)sender;
        box.SetCurrentValue(ValueProperty, box.SecurePassword);
        updating = false;
    }
}
