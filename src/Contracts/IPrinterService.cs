/*
 * Holds the redirection option and the printer list; callers can set both.
 */
namespace EvteTo.Horizon.Client.Contracts;

// Printer redirection (VIP).
public interface IPrinterService
{
    PrinterRedirectionOption PrinterRedirOption { get; set; }

    IList<IPrinterDeviceInfo> PrinterList { get; set; }
}
