/*
 * Two handlers keep a ListBox and a bound IList in step. OnSourceChanged copies the new list into
 * the box's selection whenever the property changes. OnSelectionChanged then applies each user
 * change to the list, removing RemovedItems and adding AddedItems.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Controls;

// A ListBox cannot bind its SelectedItems: SelectedItems.Source="{Binding SelectedScreens}" selects the items of the
// view model's collection and keeps it the same as the user's selection.
public static class SelectedItems
{
    public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
        "Source", typeof(IList), typeof(SelectedItems), new PropertyMetadata(null, OnSourceChanged));

    public static IList GetSource(ListBox box) => (IList)box.GetValue(SourceProperty);

    public static void SetSource(ListBox box, IList value) => box.SetValue(SourceProperty, value);

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (ListBox)d;
        // Detaching first keeps the Clear and Add calls below from raising OnSelectionChanged.
        // That handler would write those changes back into the very list being enumerated.
        box.SelectionChanged -= OnSelectionChanged;
        box.SelectedItems.Clear();
        // A null source only clears the selection.
        foreach (var item in (IList)e.NewValue ?? Array.Empty<object>())
        {
            box.SelectedItems.Add(item);
        }

        // Detaching and then re-attaching leaves exactly one handler per box, however often the
        // source changes.
        box.SelectionChanged += OnSelectionChanged;
    }

    private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var source = GetSource((ListBox)sender);
        foreach (var item in e.RemovedItems)
        {
            // With no source bound, selection changes are ignored.
            source?.Remove(item);
        }

        foreach (var item in e.AddedItems)
        {
            source?.Add(item);
        }
    }
}
