/*
 * Declares the Prism events for the client's window, navigation, update checks and plug-in file
 * installs. Each class serves only as a key for IEventAggregator.GetEvent, and its type argument
 * is the payload that subscribers receive.
 */
using EvteTo.Horizon.Client.Contracts;
using Prism.Events;

namespace EvteTo.Horizon.Client.Events;

// Events of the client itself: its window, its pages, updates and plug-in files.
public class ClientQuitEvent : PubSubEvent { }
public class ClientShowEvent : PubSubEvent { }
public class ClientHideEvent : PubSubEvent { }
public class AboutViewNavigationEvent : PubSubEvent { }
public class ClientSettingsNavigationEvent : PubSubEvent { }
public class NewServerAddingEvent : PubSubEvent { }
public class NewServerCancelledEvent : PubSubEvent { }
/// <summary>
/// Unlike the other navigation events here, this one carries Prism navigation parameters along to
/// its subscribers.
/// </summary>
public class ServerSettingsNavigationEvent : PubSubEvent<Prism.Regions.NavigationParameters> { }
public class ApplicationDisplayChangedEvent : PubSubEvent { }

public class CheckForUpdatesStartEvent : PubSubEvent { }
public class NewVersionAvailableEvent : PubSubEvent<INewVersionInfo> { }
public class NewVersionNotFoundEvent : PubSubEvent { }
public class NewVersionSkipEvent : PubSubEvent { }
public class NewVersionDownloadedEvent : PubSubEvent { }
public class NewVersionDownloadFailedEvent : PubSubEvent { }
/// <summary>
/// Published with the current step (Download, Verify or Extract) and its Percent. No range for
/// Percent is enforced here.
/// </summary>
public class AutoUpdateProgressEvent : PubSubEvent<AutoUpdateProgressEventArgs> { }

public class FileInstallInfoAllReadyEvent : PubSubEvent<FileInstallInfoAllReadyEventArgs> { }
public class FileInstallAllDoneEvent : PubSubEvent<IServer> { }

public enum AutoUpdateAction
{
    Download,
    Verify,
    Extract,
}

public class AutoUpdateProgressEventArgs : EventArgs
{
    public AutoUpdateAction Action { get; set; }
    public double Percent { get; set; }
}

public class FileInstallInfoAllReadyEventArgs : EventArgs
{
}
