/*
 * Hosts a ContentDialog in a transparent, borderless WPF window that stays visible, comes to the
 * front whenever its owner window activates, and closes itself once the dialog closes. The
 * constructor wires the dialog's events. Opened switches the dialog to a state without the smoke
 * layer and subscribes to the owner's Activated event. Closed removes that subscription and closes
 * the window. A coerce callback on Visibility turns any request to hide into Visible, and each
 * visible request queues an activation through the dispatcher.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.Properties;
using ModernWpf;
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;

namespace EvteTo.Horizon.Client.UI.Services;

/// <summary>
/// A window for the alternate owner of a ContentDialog.
/// </summary>
class AlternateOwnerWindow : Window
{
    static AlternateOwnerWindow()
    {
        // Registering a coerce callback for this type routes every Visibility value set on the
        // window through CoerceVisibilityValue before it takes effect.
        VisibilityProperty.AddOwner(typeof(AlternateOwnerWindow),
            new FrameworkPropertyMetadata(null, CoerceVisibilityValue));
    }

    private static object CoerceVisibilityValue(DependencyObject d, object value)
    {
        var adornerWindow = d as AlternateOwnerWindow;

        // Hidden and Collapsed are both replaced with Visible, so a Hide call leaves the window
        // shown.
        if ((Visibility)value != Visibility.Visible)
        {
            //Forbid hiding this "window", as this "window" is just a raw WPF Window.
            return Visibility.Visible;
        }

        if (adornerWindow != null)
        {
            // Activation is queued rather than done inside the coerce callback, so it runs after
            // the property system has finished applying the value.
            SafeDispatcher.BeginInvoke(adornerWindow, () =>
                                                      {
                                                          adornerWindow?.Activate();
                                                      });
        }

        return value;
    }

    public AlternateOwnerWindow(ContentDialog dialog)
    {
        Title = Properties.Resources.ApplicationName;
        AllowsTransparency = true;
        WindowStyle = WindowStyle.None;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        SnapsToDevicePixels = true;

        ThemeManager.SetIsThemeAware(this, true);

        WindowHelper.SetUseModernWindowStyle(this, false);

        SetValue(AutomationProperties.NameProperty, $"{Properties.Resources.ApplicationName} Content Dialog");

        Loaded += (_, __) =>
                  {
                      this.SetTopWindow();

                      this.SetSystemMenu(false);
                  };

        // Removing the handler when the window starts closing means a Closed event raised by the
        // dialog afterwards no longer reaches this window.
        Closing += (_, __) =>
                   {
                       //Stop listening to the dialog.
                       dialog.Closed -= OnDialogClosed;
                   };

        //Show the dialog without the smoke layer.
        dialog.Opened += (ContentDialog s, ContentDialogOpenedEventArgs e) =>
                         {
                             VisualStateManager.GoToState(dialog, "DialogShowingWithoutSmokeLayer", true);

                             // The subscription is made only if Owner is already set when the
                             // dialog opens; with no owner, nothing brings this window forward.
                             RegisterActivated();
                         };

        dialog.Closed += OnDialogClosed;
    }

    private void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        // Unsubscribing before Close keeps a later activation of the owner from showing this
        // window again.
        UnregisterActivated();

        Close();
    }

    public void RegisterActivated()
    {
        if (Owner != null)
        {
            Owner.Activated += OnOwnerActivated;
        }
    }

    public void UnregisterActivated()
    {
        if (Owner != null)
        {
            Owner.Activated -= OnOwnerActivated;
        }
    }

    private void OnOwnerActivated(object? sender, EventArgs e)
    {
        // When the IsWindow check fails, the window is left alone and neither shown nor raised.
        if (!this.IsWindow())
        {
            return;
        }

        if (!IsVisible)
        {
            Show();
        }

        //Bring this window to the top of the Z order.
        this.SetTopWindow(activateWindow: true);
    }
}
