/*
 * Declares the user32 and shell32 calls and constants that WindowExtensions, ModernWindow and
 * NotifyIcon use. They cover restoring, raising, restyling, centring and probing window handles,
 * greying out the system menu's Close item, and releasing icon handles. Each declaration maps onto
 * one native export. The structs keep the native field order so the marshaller can fill them in
 * place.
 */
using System.Runtime.InteropServices;

namespace EvteTo.Horizon.Client.Controls.Extensions;

/// <summary>The user32/shell32 functions the window helpers and controls call.</summary>
internal static class NativeMethods
{
    public const int SW_RESTORE = 9;
    public const int GWL_STYLE = -16;
    public const int WS_SYSMENU = 0x00080000;
    /// <summary>
    /// Flags OR-ed into SetWindowPos calls. NOMOVE and NOSIZE make it ignore the position and size
    /// arguments, so callers can pass zeros for those.
    /// </summary>
    public const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010, SWP_FRAMECHANGED = 0x0020;
    /// <summary>
    /// ModernWindow passes these to EnableMenuItem to grey out or re-enable the Close command,
    /// which is addressed by command id rather than by menu position.
    /// </summary>
    public const uint SC_CLOSE = 0xF060, MF_BYCOMMAND = 0, MF_GRAYED = 1;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWindow(nint hwnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindow(nint hwnd, int cmd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(nint hwnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(nint hwnd, nint insertAfter, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowRect(nint hwnd, out RECT rect);

    /// <summary>
    /// The W entry points are bound explicitly because user32 exports these functions only under
    /// their A and W names.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    public static extern int GetWindowLong(nint hwnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    public static extern int SetWindowLong(nint hwnd, int index, int value);

    [DllImport("user32.dll")]
    public static extern nint GetSystemMenu(nint hwnd, [MarshalAs(UnmanagedType.Bool)] bool revert);

    [DllImport("user32.dll")]
    public static extern int EnableMenuItem(nint menu, uint item, uint enable);

    /// <summary>
    /// NotifyIcon calls this for each HICON it gets from Bitmap.GetHicon, because an Icon built
    /// with Icon.FromHandle does not destroy the handle itself.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DestroyIcon(nint icon);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public nint hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }

    public const uint SHGFI_ICON = 0x100, SHGFI_SMALLICON = 0x1;

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern nint SHGetFileInfo(string path, uint attributes, ref SHFILEINFO info, uint size, uint flags);
}
