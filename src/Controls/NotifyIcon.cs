/*
 * Wraps a Windows Forms tray icon in a WPF element so XAML can bind its image, tooltip and
 * commands. Setting Icon converts the bitmap to an HICON, swaps it into the tray icon and frees
 * the previous handle. The tray icon shows only while Visibility is Visible and an icon exists,
 * and both kinds of change re-check this. Clicks come from the Forms component and go to the bound
 * commands or the ContextMenu. Dispose also runs when the dispatcher shuts down; it hides the icon
 * and frees its handle.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvteTo.Horizon.Client.Controls.Extensions;
using Forms = System.Windows.Forms;

namespace EvteTo.Horizon.Client.Controls;

/// <summary>
/// A tray icon usable as a XAML root: shows <see cref="Icon"/> with <see cref="ToolTipText"/> while Visible,
/// runs <see cref="Command"/> on a left click and, on a right click, runs <see cref="ContextMenuCommand"/> and opens the ContextMenu.
/// </summary>
public class NotifyIcon : FrameworkElement, IDisposable
{
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(ImageSource), typeof(NotifyIcon), new PropertyMetadata(null, OnIconChanged));

    public static readonly DependencyProperty ToolTipTextProperty =
        DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(NotifyIcon), new PropertyMetadata(null, OnToolTipTextChanged));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(NotifyIcon));

    public static readonly DependencyProperty ContextMenuCommandProperty =
        DependencyProperty.Register(nameof(ContextMenuCommand), typeof(ICommand), typeof(NotifyIcon));

    private readonly Forms.NotifyIcon notifyIcon = new();
    private System.Drawing.Icon? trayIcon;

    public NotifyIcon()
    {
        notifyIcon.MouseClick += OnMouseClick;
        // Disposing at dispatcher shutdown keeps the tray icon from outliving the app. A later
        // explicit Dispose finds trayIcon already null, so it skips the icon release.
        Dispatcher.ShutdownStarted += (_, _) => Dispose();
    }

    public ImageSource? Icon
    {
        get => (ImageSource?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string? ToolTipText
    {
        get => (string?)GetValue(ToolTipTextProperty);
        set => SetValue(ToolTipTextProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ICommand? ContextMenuCommand
    {
        get => (ICommand?)GetValue(ContextMenuCommandProperty);
        set => SetValue(ContextMenuCommandProperty, value);
    }

    public void Show() => Visibility = Visibility.Visible;

    public void Hide() => Visibility = Visibility.Collapsed;

    /// <summary>Shows a balloon (toast) notification from the tray icon.</summary>
    public void ShowBalloonTip(string title, string text)
    {
        // UpdateVisible keeps notifyIcon.Visible false while the element is hidden or has no
        // image, so in those cases no balloon is shown.
        if (notifyIcon.Visible)
        {
            notifyIcon.ShowBalloonTip(5000, title, text, Forms.ToolTipIcon.Info);
        }
    }

    public void Dispose()
    {
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
        DestroyTrayIcon();
        GC.SuppressFinalize(this);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == VisibilityProperty)
        {
            UpdateVisible();
        }
    }

    private void UpdateVisible()
    {
        // Both the Visibility and the Icon change paths run this, so whichever arrives last turns
        // the icon on. For example, Show() before Icon is set keeps the icon hidden until
        // OnIconChanged runs.
        notifyIcon.Visible = Visibility == Visibility.Visible && notifyIcon.Icon is not null;
    }

    private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (NotifyIcon)d;
        var old = self.trayIcon;
        // An ImageSource that is not a BitmapSource, such as a DrawingImage, becomes null here, so
        // the tray icon is cleared and hidden.
        self.trayIcon = ToIcon(e.NewValue as BitmapSource);
        self.notifyIcon.Icon = self.trayIcon;
        // The old handle is destroyed only after the new icon is assigned, so the tray never
        // refers to a freed HICON.
        if (old is not null)
        {
            NativeMethods.DestroyIcon(old.Handle);
            old.Dispose();
        }

        self.UpdateVisible();
    }

    private static void OnToolTipTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null value clears the tooltip. Text longer than 127 characters keeps only its first
        // 127; for example, a 200-character string is cut to 127.
        var text = e.NewValue as string ?? string.Empty;
        ((NotifyIcon)d).notifyIcon.Text = text.Length > 127 ? text[..127] : text;
    }

    private static System.Drawing.Icon? ToIcon(BitmapSource? source)
    {
        if (source is null)
        {
            return null;
        }

        // Encoding to PNG and decoding with System.Drawing converts the WPF bitmap into a GDI+
        // one. GetHicon then creates a native handle that the returned Icon does not own, which is
        // why callers pair it with DestroyIcon.
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        using var bitmap = new System.Drawing.Bitmap(stream);
        return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
    }

    private void DestroyTrayIcon()
    {
        if (trayIcon is not null)
        {
            NativeMethods.DestroyIcon(trayIcon.Handle);
            trayIcon.Dispose();
            trayIcon = null;
        }
    }

    private void OnMouseClick(object? sender, Forms.MouseEventArgs e)
    {
        if (e.Button == Forms.MouseButtons.Left)
        {
            Execute(Command);
        }
        else if (e.Button == Forms.MouseButtons.Right && ContextMenu is { } menu)
        {
            // The command runs before the menu opens, so it can update what the menu shows. A
            // right click with no ContextMenu runs nothing.
            Execute(ContextMenuCommand);
            // The menu is opened here by hand, so it is given this element's DataContext
            // explicitly for its bindings to resolve.
            menu.DataContext = DataContext;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;

            // The menu closes on a click elsewhere only when its window is in the foreground.
            if (PresentationSource.FromVisual(menu) is HwndSource source)
            {
                NativeMethods.SetForegroundWindow(source.Handle);
            }
        }
    }

    private static void Execute(ICommand? command)
    {
        // A null command, or one whose CanExecute(null) is false, is ignored.
        if (command?.CanExecute(null) == true)
        {
            command.Execute(null);
        }
    }
}
