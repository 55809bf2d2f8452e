namespace EvteTo.Horizon.Client.Contracts;

// The monitors of this machine.
public interface IMonitorService
{
    event EventHandler DisplayChanged;

    IMonitor[] AllMonitors { get; }

    IMonitor? At(int index);

    IMonitor GetMonitor(nint hwnd);

    // False with a message when the indices are not one adjacent block of monitors.
    bool IsValidateMonitors(List<int>? indices, out string? errorMessage);
}
