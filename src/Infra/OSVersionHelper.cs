/*
 * Detects Windows Server 2012 R2 from the registry the first time it is asked and caches the
 * answer in a static field.
 */
using Microsoft.Win32;

namespace EvteTo.Horizon.Client.Infra;

public static class OSVersionHelper
{
    private static bool? isWindowsServer2012R2;

    /// <summary>Windows NT 6.3 (no major version number 10 in the registry) in a server installation.</summary>
    public static bool IsWindowsServer2012R2 => isWindowsServer2012R2 ??= ReadIsWindowsServer2012R2();

    private static bool ReadIsWindowsServer2012R2()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        // All three conditions must hold: no CurrentMajorVersionNumber value, CurrentVersion
        // "6.3", and an InstallationType starting with "Server". A missing key makes the version
        // check fail, so the result is false.
        return key?.GetValue("CurrentMajorVersionNumber") is null
            && key?.GetValue("CurrentVersion") as string == "6.3"
            && key.GetValue("InstallationType") as string is { } type && type.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
    }
}
