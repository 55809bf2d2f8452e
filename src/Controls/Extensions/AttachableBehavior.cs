/*
 * Lets a view model hold a typed reference to a view element. The view binds the attached Behavior
 * property to an AttachableBehavior<T>, which records the element as AssociatedObject and runs
 * AttachAction; Detach clears the reference and runs DetachAction. The attached property attaches
 * again on Loaded and detaches on Unloaded, so the view model holds the element only while it is
 * loaded.
 */
using System.Windows;

namespace EvteTo.Horizon.Client.Controls.Extensions;

/// <summary>A view model's hold on a view element; the view attaches it with AttachableBehavior.Behavior="{Binding ...}".</summary>
public interface IAttachableBehavior
{
    void Attach(DependencyObject element);

    void Detach();

    T GetAssociatedObject<T>();
}

public class AttachableBehavior<T> : IAttachableBehavior where T : DependencyObject
{
    public T? AssociatedObject { get; private set; }

    public Action<T>? AttachAction { get; set; }

    public Action<T>? DetachAction { get; set; }

    public void Attach(DependencyObject element)
    {
        // Elements of another type are ignored. Attaching the same element again does nothing, so
        // repeated Loaded events do not rerun AttachAction.
        if (element is not T target || ReferenceEquals(target, AssociatedObject))
        {
            return;
        }

        // Detaching first gives the previous element its DetachAction before the new element is
        // taken.
        Detach();
        AssociatedObject = target;
        AttachAction?.Invoke(target);
    }

    public void Detach()
    {
        if (AssociatedObject is { } target)
        {
            // The reference is cleared before DetachAction runs, so a Detach called from inside
            // the action finds nothing and returns.
            AssociatedObject = null;
            DetachAction?.Invoke(target);
        }
    }

    /// <summary>
    /// Casts through object, so a TObject that does not fit the element throws
    /// InvalidCastException. With nothing attached, the result is null for reference types.
    /// </summary>
    public TObject GetAssociatedObject<TObject>() => (TObject)(object)AssociatedObject!;
}

/// <summary>The attached property that ties an element to an IAttachableBehavior while the element is loaded.</summary>
public static class AttachableBehavior
{
    public static readonly DependencyProperty BehaviorProperty =
        DependencyProperty.RegisterAttached("Behavior", typeof(IAttachableBehavior), typeof(AttachableBehavior),
                                            new PropertyMetadata(null, OnBehaviorChanged));

    public static IAttachableBehavior? GetBehavior(DependencyObject element) => (IAttachableBehavior?)element.GetValue(BehaviorProperty);

    public static void SetBehavior(DependencyObject element, IAttachableBehavior? value) => element.SetValue(BehaviorProperty, value);

    /// <summary>
    /// When the value is swapped, the old behavior detaches and the new one attaches right away,
    /// without waiting for Loaded.
    /// </summary>
    private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as IAttachableBehavior)?.Detach();
        (e.NewValue as IAttachableBehavior)?.Attach(d);

        // Handlers are added only when the property goes from null to a value. Because each
        // handler reads the current behavior at event time, swapping one behavior for another
        // needs no new handlers.
        if (d is FrameworkElement element && e.OldValue is null)
        {
            element.Loaded += (s, _) => GetBehavior((DependencyObject)s)?.Attach((DependencyObject)s);
            element.Unloaded += (s, _) => GetBehavior((DependencyObject)s)?.Detach();
        }
    }
}
