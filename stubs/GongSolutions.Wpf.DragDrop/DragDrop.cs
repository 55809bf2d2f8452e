// Stand-in for gong-wpf-dragdrop (not served here): only the members this project calls, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop;

// Drag of one item out of an ItemsControl, drop into an ItemsControl at the position under the mouse.
public static class DragDrop
{
    private const string DataFormat = "GongSolutions.Wpf.DragDrop";
    private static readonly IDropTarget DefaultHandler = new DefaultDropHandler();
    private static object dragItem;
    private static Point dragStart;

    public static readonly DependencyProperty IsDragSourceProperty =
        DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

    public static readonly DependencyProperty IsDropTargetProperty =
        DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DropHandlerProperty =
        DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

    public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

    public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

    public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

    public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

    /// <summary>
    /// In this stub only an ItemsControl can be a drag source, and exactly one item, the one under
    /// the mouse, is dragged. The library also accepts other elements and can drag several selected
    /// items. This stub also draws no drag or insertion adorners, which the library does.
    /// </summary>
    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ItemsControl control)
        {
            control.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            control.PreviewMouseMove -= OnSourceMouseMove;
            if ((bool)e.NewValue)
            {
                control.PreviewMouseLeftButtonDown += OnSourceMouseDown;
                control.PreviewMouseMove += OnSourceMouseMove;
            }
        }
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ItemsControl control)
        {
            control.AllowDrop = (bool)e.NewValue;
            control.PreviewDragOver -= OnDragOver;
            control.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                control.PreviewDragOver += OnDragOver;
                control.PreviewDrop += OnDrop;
            }
        }
    }

    private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
    {
        var control = (ItemsControl)sender;
        var container = e.OriginalSource is Visual source ? ItemsControl.ContainerFromElement(control, source) : null;
        dragItem = container == null ? null : control.ItemContainerGenerator.ItemFromContainer(container);
        dragStart = e.GetPosition(control);
    }

    private static void OnSourceMouseMove(object sender, MouseEventArgs e)
    {
        if (dragItem == null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var control = (ItemsControl)sender;
        var delta = e.GetPosition(control) - dragStart;
        if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        var item = dragItem;
        dragItem = null;
        // Only Move is offered here. In the library, the drag handler decides the allowed effects,
        // and by default both Copy and Move are allowed.
        System.Windows.DragDrop.DoDragDrop(control, new DataObject(DataFormat, item), DragDropEffects.Move);
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        var dropInfo = CreateDropInfo((ItemsControl)sender, e);
        (GetDropHandler((UIElement)sender) ?? DefaultHandler).DragOver(dropInfo);
        e.Effects = dropInfo.Effects;
        e.Handled = true;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        var dropInfo = CreateDropInfo((ItemsControl)sender, e);
        (GetDropHandler((UIElement)sender) ?? DefaultHandler).Drop(dropInfo);
        e.Handled = true;
    }

    private static DropInfo CreateDropInfo(ItemsControl control, DragEventArgs e)
    {
        var data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : null;
        var index = control.Items.Count;

        if (e.OriginalSource is Visual source && ItemsControl.ContainerFromElement(control, source) is FrameworkElement container)
        {
            index = control.ItemContainerGenerator.IndexFromContainer(container);
            var position = e.GetPosition(container);
            var horizontal = VisualTreeHelper.GetParent(container) is Panel panel &&
                             (Orientation)panel.GetValue(StackPanel.OrientationProperty) == Orientation.Horizontal;
            if (horizontal ? position.X > container.ActualWidth / 2 : position.Y > container.ActualHeight / 2)
            {
                index++;
            }
        }

        return new DropInfo(data, control.ItemsSource ?? control.Items, index);
    }
}
