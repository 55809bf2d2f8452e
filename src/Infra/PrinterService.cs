using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Printer redirection settings. Listing the local printers is a later issue: the list holds what was set.
public class PrinterService : IPrinterService
{
    private List<IPrinterDeviceInfo> printers = new();

    public PrinterRedirectionOption PrinterRedirOption { get; set; }

    // A copy: the settings page clears and refills its own list from this one.
    public IList<IPrinterDeviceInfo> PrinterList
    {
        get => printers;
        set => printers = value?.ToList() ?? new();
    }
}
