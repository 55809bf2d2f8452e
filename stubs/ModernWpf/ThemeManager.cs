// Stand-in for ModernWpfUI (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls.Primitives")]

namespace ModernWpf;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

// No theme dictionaries exist in the stand-in: the flag is kept on the element for whoever reads it.
public static class ThemeManager
{
    public static readonly DependencyProperty IsThemeAwareProperty =
        DependencyProperty.RegisterAttached("IsThemeAware", typeof(bool), typeof(ThemeManager), new PropertyMetadata(false));

    public static void SetIsThemeAware(Window window, bool value) => window.SetValue(IsThemeAwareProperty, value);
}
