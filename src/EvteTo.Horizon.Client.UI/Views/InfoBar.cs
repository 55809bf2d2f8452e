/*
 * Shows a small notice in a title-bar-less, non-activating window owned by another window handle.
 * Show builds and displays it, and a left click calls the options' Click handler. Once the content
 * is rendered, OwnerTopCenter uses Win32 window rectangles to move the notice to the middle of the
 * owner's top edge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using static EvteTo.Horizon.Client.Controls.Extensions.NativeMethods;

namespace EvteTo.Horizon.Client.UI.Views;

public enum InfoBarLocation
{
    OwnerTopCenter,
}

public class InfoBarOptions
{
    public InfoBarLocation Location { get; set; }

    /// <summary>Raised with the InfoBar as sender when the user clicks it.</summary>
    public EventHandler? Click { get; set; }
}

/// <summary>A small borderless notification window shown over its owner window until it is closed.</summary>
public class InfoBar : Window
{
    /// <summary>
    /// Gap below the owner's top edge, in the screen units GetWindowRect returns.
    /// </summary>
    private const int OwnerTopOffset = 48;

    private readonly nint owner;

    private InfoBar(nint owner, string content, InfoBarOptions options)
    {
        this.owner = owner;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        SizeToContent = SizeToContent.WidthAndHeight;
        Content = new Border
        {
            Background = SystemColors.InfoBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 8, 12, 8),
            Child = new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Foreground = SystemColors.InfoTextBrush },
        };

        new WindowInteropHelper(this).Owner = owner;
        MouseLeftButtonUp += (_, _) => options.Click?.Invoke(this, EventArgs.Empty);
        // The window is placed only after rendering, when SizeToContent has given it its final
        // width.
        ContentRendered += (_, _) => Place(options.Location);
    }

    public static InfoBar Show(nint hwnd, string content, InfoBarOptions options)
    {
        var bar = new InfoBar(hwnd, content, options);
        bar.Show();
        return bar;
    }

    private void Place(InfoBarLocation location)
    {
        var self = new WindowInteropHelper(this).Handle;
        // Another location, no owner or a failed rectangle read leaves the window where WPF put
        // it.
        if (location != InfoBarLocation.OwnerTopCenter || owner == 0 || !GetWindowRect(owner, out var ownerRect) || !GetWindowRect(self, out var rect))
        {
            return;
        }

        var width = rect.Right - rect.Left;
        // Owner from 100 to 900 (800 wide), bar 300 wide: left = 100 + (800 - 300) / 2 = 350, top
        // = owner top + 48.
        SetWindowPos(self, 0, ownerRect.Left + (ownerRect.Right - ownerRect.Left - width) / 2, ownerRect.Top + OwnerTopOffset, 0, 0,
                     SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
    }
}
