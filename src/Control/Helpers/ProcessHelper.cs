using System.Diagnostics;

namespace EvteTo.Horizon.Client.Control.Helpers;

public static class ProcessHelper
{
    /// <summary>Starts the program or script at the path through the shell; false when it cannot be started.</summary>
    public static bool LaunchApp(this string path)
    {
        try
        {
            using var _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = System.IO.Path.GetDirectoryName(path) ?? string.Empty });
            return true;
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }
}
