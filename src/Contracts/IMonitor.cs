/*
 * One local monitor, described by its index and its bounds as a WPF Rect.
 */
using System.Windows;

namespace EvteTo.Horizon.Client.Contracts;

public interface IMonitor
{
    int Index { get; }

    Rect Bounds { get; }
}
