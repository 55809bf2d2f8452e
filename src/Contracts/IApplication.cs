/*
 * Gives other components the running client's main window, icon, group policies, preferences, log
 * file and launch mode, along with logger creation, a way to run work on the UI thread, and
 * shutdown with an optional exit code.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Contracts;

// The running client (MainApplication).
public interface IApplication
{
    Window MainWindow { get; }

    ImageSource Icon { get; }

    IGroupPolicies Policies { get; }

    IPreference Preference { get; }

    string LogFile { get; }

    ParametricType ParametricType { get; }

    bool IsLaunchMinimized { get; }

    ILogger GetLogger<T>();

    void RunOnUIThread(Action action, bool runAsync = false);

    void Shutdown(ExitCode? code = default);
}
