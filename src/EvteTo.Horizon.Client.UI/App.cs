/*
 * Sets up the Prism container, creates the WPF application and hands its startup, exit and
 * unhandled-error events to MainApplication. After the run ends, it returns MainApplication's exit
 * code.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Unity;

namespace EvteTo.Horizon.Client.UI;

// The entry point: the Unity-backed Prism container, the WPF application with its resources and MainApplication's life cycle.
public class App : System.Windows.Application
{
    [STAThread]
    public static int Main(string[] args)
    {
        var container = new UnityContainerExtension();
        ContainerLocator.SetContainerExtension(() => container);

        // With explicit shutdown, closing windows never ends the run; only Shutdown does, for
        // example when MainApplication.Startup returns false.
        var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("EvteTo.Horizon.Client.UI/AppResources.xaml", UriKind.Relative) });
        using var main = new MainApplication();

        app.Startup += (s, e) =>
        {
            if (!main.Startup(e.Args))
            {
                app.Shutdown();
            }
        };
        app.Exit += (s, e) => main.OnExit();
        app.DispatcherUnhandledException += (s, e) =>
        {
            // Marking the exception handled keeps the dispatcher running after MainApplication has
            // been told about it.
            e.Handled = true;
            main.OnUnhandledException("Dispatcher", e.Exception);
        };
        AppDomain.CurrentDomain.UnhandledException += (s, e) => main.OnUnhandledException("AppDomain", e.ExceptionObject as Exception);

        app.Run();

        // A null exit code maps to 0.
        return main.AppExitCode is { } code ? (int)code : 0;
    }
}
