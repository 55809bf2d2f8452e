/*
 * Reports this machine's monitors through Windows Forms screens, each numbered by its position in
 * the screen list, with its bounds turned into a WPF Rect. It forwards display-setting changes
 * from SystemEvents, and it checks whether a chosen set of monitors forms one connected block.
 */
using System.Windows;
using Microsoft.Win32;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Extensions;
using WinForms = System.Windows.Forms;

namespace EvteTo.Horizon.Client.Infra;

// The monitors of this machine, in the order Windows lists them.
public class MonitorService : IMonitorService
{
    public event EventHandler DisplayChanged
    {
        add => SystemEvents.DisplaySettingsChanged += value;
        remove => SystemEvents.DisplaySettingsChanged -= value;
    }

    /// <summary>
    /// The list is rebuilt on every read, so indices always follow the current screen list.
    /// </summary>
    public IMonitor[] AllMonitors => WinForms.Screen.AllScreens.Select((s, i) => new MonitorInfo(i, ToRect(s.Bounds))).ToArray<IMonitor>();

    public IMonitor? At(int index)
    {
        var monitors = AllMonitors;
        return index >= 0 && index < monitors.Length ? monitors[index] : null;
    }

    public IMonitor GetMonitor(nint hwnd)
    {
        var screen = WinForms.Screen.FromHandle(hwnd);
        return new MonitorInfo(Array.IndexOf(WinForms.Screen.AllScreens, screen), ToRect(screen.Bounds));
    }

    // The chosen monitors must form one block: grown from the first through the monitors touching it, it takes them all.
    public bool IsValidateMonitors(List<int>? indices, out string? errorMessage)
    {
        // Out-of-range indices are dropped here, and duplicates are discounted by Distinct in the
        // final count.
        var chosen = indices.OrEmpty().Select(At).OfType<IMonitor>().Select(m => m.Bounds).ToList();
        var block = chosen.Take(1).ToList();
        for (var grown = true; grown;)
        {
            var touching = chosen.Except(block).Where(r => block.Any(b => b.IntersectsWith(r))).ToList();
            block.AddRange(touching);
            grown = touching.Count > 0;
        }
        // WPF Rect.IntersectsWith counts shared edges, so side-by-side monitors join the block.
        // Example: indices [0, 2] at x 0–1920 and 3840–5760 leave the block at one monitor against
        // two distinct ones, which fails. An empty choice passes, since 0 equals 0.
        errorMessage = block.Count == chosen.Distinct().Count() ? null : UI.Properties.Resources.MonitorsNotAdjacent_Text;
        return errorMessage is null;
    }

    private static Rect ToRect(System.Drawing.Rectangle r) => new Rect(r.X, r.Y, r.Width, r.Height);

    private sealed record MonitorInfo(int Index, Rect Bounds) : IMonitor;
}
