// Stand-in for Prism.Wpf (not served here): the view model wiring by naming convention.
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm;

public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty =
        DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                                            new PropertyMetadata(null, (d, e) =>
                                            {
                                                if ((bool?)e.NewValue == true)
                                                {
                                                    AutoWireViewModel(d);
                                                }
                                            }));

    public static bool? GetAutoWireViewModel(DependencyObject element) => (bool?)element.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(DependencyObject element, bool? value) => element.SetValue(AutoWireViewModelProperty, value);

    // Gives a view without DataContext the view model named by convention (X.Views.NameView -> X.ViewModels.NameViewModel,
    // in the view's assembly), resolved through the container.
    public static void AutoWireViewModel(object view)
    {
        if (view is not FrameworkElement { DataContext: null } element)
        {
            return;
        }

        // Only the naming convention is applied here, unlike Prism's ViewModelLocationProvider,
        // which looks up registered view-to-view-model mappings first.
        var name = view.GetType().FullName!.Replace(".Views.", ".ViewModels.");
        var viewModelType = view.GetType().Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        if (viewModelType is not null)
        {
            element.DataContext = ContainerLocator.Container.Resolve(viewModelType);
        }
    }
}
