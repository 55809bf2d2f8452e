/*
 * Asks the shell for a folder's small icon through SHGetFileInfo and converts the returned icon
 * handle into a frozen WPF bitmap, destroying the handle afterwards.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static EvteTo.Horizon.Client.Controls.Extensions.NativeMethods;

namespace EvteTo.Horizon.Client.Controls.Extensions;

public static class ImageUtils
{
    /// <summary>The shell's small icon for the folder, null when the shell has none.</summary>
    public static ImageSource? GetFolderIconImageSource(string path)
    {
        var info = new SHFILEINFO();
        // Returns null for an empty path, for a failed call (result 0), or when no icon handle
        // came back.
        if (string.IsNullOrEmpty(path) || SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf<SHFILEINFO>(), SHGFI_ICON | SHGFI_SMALLICON) == 0
            || info.hIcon == 0)
        {
            return null;
        }

        try
        {
            var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            source.Freeze();
            return source;
        }
        finally
        {
            // The caller owns the icon handle returned by SHGFI_ICON, and the finally block
            // releases it even if the conversion throws.
            DestroyIcon(info.hIcon);
        }
    }
}
