using EvteTo.Horizon.Client.Contracts;
using Prism.Mvvm;

namespace EvteTo.Horizon.Client.Models;

// A local printer; IsEnabled tells whether it is redirected when only chosen printers are.
public class PrinterDeviceInfo(string name) : BindableBase, IPrinterDeviceInfo
{
    private bool isEnabled;

    public string Name { get; } = name;

    public bool IsEnabled
    {
        get => isEnabled;
        set => SetProperty(ref isEnabled, value);
    }

    public override string ToString() => Name;
}
