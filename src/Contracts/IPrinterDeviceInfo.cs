/*
 * A printer whose enabled flag callers can change.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface IPrinterDeviceInfo
{
    bool IsEnabled { get; set; }
}
