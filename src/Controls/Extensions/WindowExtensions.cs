using System.Windows;
using System.Windows.Interop;
using static EvteTo.Horizon.Client.Controls.Extensions.NativeMethods;

namespace EvteTo.Horizon.Client.Controls.Extensions;

public static class WindowExtensions
{
    /// <summary>The window's HWND, 0 before it is created.</summary>
    public static nint Handle(this Window window)
    {
        return new WindowInteropHelper(window).Handle;
    }

    /// <summary>True while the window has a live HWND.</summary>
    public static bool IsWindow(this Window window)
    {
        var hwnd = window.Handle();
        return hwnd != 0 && NativeMethods.IsWindow(hwnd);
    }

    /// <summary>Restores a minimized window to its previous (normal or maximized) state.</summary>
    public static void RestoreWindow(this Window window)
    {
        var hwnd = window.Handle();
        if (hwnd != 0)
        {
            ShowWindow(hwnd, SW_RESTORE);
        }
        else
        {
            window.WindowState = WindowState.Normal;
        }
    }

    public static void SetForeground(this Window window)
    {
        window.Activate();
        var hwnd = window.Handle();
        if (hwnd != 0)
        {
            SetForegroundWindow(hwnd);
        }
    }

    /// <summary>Brings the window to the top of the Z order.</summary>
    public static void SetTopWindow(this Window window, bool activateWindow = false)
    {
        var hwnd = window.Handle();
        if (hwnd != 0)
        {
            SetWindowPos(hwnd, 0, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | (activateWindow ? 0 : SWP_NOACTIVATE));
        }

        if (activateWindow)
        {
            window.Activate();
        }
    }

    /// <summary>Shows or removes the title bar's system menu (icon, minimize, maximize and close buttons).</summary>
    public static void SetSystemMenu(this Window window, bool enabled)
    {
        var hwnd = window.Handle();
        if (hwnd == 0)
        {
            return;
        }

        var style = GetWindowLong(hwnd, GWL_STYLE);
        SetWindowLong(hwnd, GWL_STYLE, enabled ? style | WS_SYSMENU : style & ~WS_SYSMENU);
        SetWindowPos(hwnd, 0, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
    }

    /// <summary>Centres the window in the bounds, given in device pixels (a monitor's bounds).</summary>
    public static void Center(this Window window, Rect bounds)
    {
        var hwnd = window.Handle();
        if (hwnd == 0 || !GetWindowRect(hwnd, out var rect))
        {
            return;
        }

        int width = rect.Right - rect.Left, height = rect.Bottom - rect.Top;
        SetWindowPos(hwnd, 0, (int)(bounds.X + (bounds.Width - width) / 2), (int)(bounds.Y + (bounds.Height - height) / 2), 0, 0,
                     SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
    }
}
