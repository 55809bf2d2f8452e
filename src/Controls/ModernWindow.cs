using System.Windows;
using EvteTo.Horizon.Client.Controls.Extensions;

namespace EvteTo.Horizon.Client.Controls;

/// <summary>The client's top-level window: a Window whose close button and resizing can be turned off (kiosk mode).</summary>
public class ModernWindow : Window
{
    private bool canClose = true;

    public ModernWindow()
    {
        SourceInitialized += (_, _) => ApplyCanClose();
    }

    /// <summary>False greys out the close button and the system menu's Close item.</summary>
    public bool CanClose
    {
        get => canClose;
        set
        {
            canClose = value;
            ApplyCanClose();
        }
    }

    public bool CanResize
    {
        get => ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip;
        set => ResizeMode = value ? ResizeMode.CanResize : ResizeMode.CanMinimize;
    }

    private void ApplyCanClose()
    {
        var hwnd = this.Handle();
        if (hwnd != 0)
        {
            NativeMethods.EnableMenuItem(NativeMethods.GetSystemMenu(hwnd, false), NativeMethods.SC_CLOSE,
                                         NativeMethods.MF_BYCOMMAND | (canClose ? 0 : NativeMethods.MF_GRAYED));
        }
    }
}
