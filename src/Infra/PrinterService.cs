using System.Drawing.Printing;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models;

namespace EvteTo.Horizon.Client.Infra;

// Printer redirection settings: the printers installed on this machine (none but on Windows); the option is kept in
// the preference.
public class PrinterService : IPrinterService
{
    private readonly IPreference preference;
    private List<IPrinterDeviceInfo> printers;

    public PrinterService(IPreference preference)
    {
        this.preference = preference;
        printers = OperatingSystem.IsWindows() ? InstalledPrinters() : new();
    }

    public PrinterRedirectionOption PrinterRedirOption
    {
        get => preference.PrinterRedirOption;
        set => preference.PrinterRedirOption = value;
    }

    // A copy: the settings page clears and refills its own list from this one.
    public IList<IPrinterDeviceInfo> PrinterList
    {
        get => printers;
        set => printers = value?.ToList() ?? new();
    }

    private static List<IPrinterDeviceInfo> InstalledPrinters() =>
        PrinterSettings.InstalledPrinters.Cast<string>().Select(name => new PrinterDeviceInfo(name)).ToList<IPrinterDeviceInfo>();
}
