using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvteTo.Horizon.Client.UI.Controls;

// Converters the views use through {x:Static c:Converters.Visible} (no resources to declare).
public static class Converters
{
    // true -> Visible, else Collapsed.
    public static readonly IValueConverter Visible = new BoolToVisibility(false);

    // true -> Collapsed, else Visible.
    public static readonly IValueConverter Collapsed = new BoolToVisibility(true);

    // Negates a bool.
    public static readonly IValueConverter Not = new Negation();

    // An enum value <-> its index (for a ComboBox listing one text per value).
    public static readonly IValueConverter EnumIndex = new EnumToIndex();

    // A non-empty string -> Visible, else Collapsed.
    public static readonly IValueConverter NotEmpty = new NotEmptyToVisibility();

    // Whether the value equals the converter parameter (a menu item checked on the current choice).
    public static readonly IValueConverter Equal = new Equality();

    private sealed class BoolToVisibility(bool invert) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value is true) != invert ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value is Visibility.Visible) != invert;
    }

    private sealed class Negation : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    }

    private sealed class EnumToIndex : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Enum ? System.Convert.ToInt32(value, culture) : -1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int index && index >= 0 ? Enum.ToObject(Nullable.GetUnderlyingType(targetType) ?? targetType, index) : Binding.DoNothing;
    }

    private sealed class Equality : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    private sealed class NotEmptyToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
