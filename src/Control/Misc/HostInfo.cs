using Microsoft.Win32;

namespace EvteTo.Horizon.Client.Control.Misc;

public static class HostInfo
{
    private static string? caption;

    /// <summary>The operating system's product name, e.g. "Windows 11 Pro"; null when unknown.</summary>
    public static string? Caption => caption ??= ReadCaption();

    private static string? ReadCaption()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        var name = key?.GetValue("ProductName") as string;

        // Windows 11 still reports "Windows 10" as its product name; build 22000 is the first Windows 11 build.
        return name is not null && Environment.OSVersion.Version.Build >= 22000 ? name.Replace("Windows 10", "Windows 11") : name;
    }
}
