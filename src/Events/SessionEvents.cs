/*
 * Declares the Prism events for launching entitlements and tracking sessions, plus requests to log
 * off, reset or restart a desktop and to change its layout, resolution or DPI, together with their
 * argument classes. Events are told apart by type, so each request kind has its own event class
 * even where the payload data is the same.
 */
using EvteTo.Horizon.Client.Contracts;
using Prism.Events;

namespace EvteTo.Horizon.Client.Events;

// Events of desktops, applications and their sessions.
public class EntitlementRequestEvent : PubSubEvent<IServer> { }
public class EntitlementLaunchCancelledEvent : PubSubEvent<IServer> { }
public class SessionLaunchingEvent : PubSubEvent<SessionLaunchingEventArgs> { }
public class LaunchFailedEvent : PubSubEvent<LaunchFailedEventArgs> { }
public class SessionConnectedEvent : PubSubEvent<ISession> { }
public class SessionDisconnectedEvent : PubSubEvent<SessionDisconnectedEventArgs> { }
public class SwitchProtocolEvent : PubSubEvent<SwitchProtocolEventArgs> { }
public class LogoffDesktopRequestEvent : PubSubEvent<LogoffDesktopRequestEventArgs> { }
public class ResetDesktopRequestEvent : PubSubEvent<ResetDesktopRequestEventArgs> { }
public class RestartDesktopRequestEvent : PubSubEvent<RestartDesktopRequestEventArgs> { }
public class DesktopLayoutChangedEvent : PubSubEvent<DesktopLayoutChangedEventArgs> { }
public class RemoteResolutionChangedEvent : PubSubEvent<RemoteResolutionChangedEventArgs> { }
public class RemoteDpiScalingChangedEvent : PubSubEvent<RemoteDpiScalingChangedEventArgs> { }

public class SessionLaunchingEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public IEntitlement Entitlement { get; set; }
}

public class LaunchFailedEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string ErrorMessage { get; set; }
}

public class SessionDisconnectedEventArgs : EventArgs
{
    /// <summary>
    /// Nullable, so a disconnect can be reported with only an Error and no session.
    /// </summary>
    public ISession? Session { get; set; }
    public string Error { get; set; }
}

public class SwitchProtocolEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string EntitlementId { get; set; }
    /// <summary>
    /// The protocol in use travels with the entitlement id, so a handler sees both in one payload.
    /// </summary>
    public RemoteProtocol ExistingProtocol { get; set; }
}

// Log off, reset and restart of a desktop: the server and the desktop's entitlement id.
public class DesktopRequestEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string EntitlementId { get; set; }
}

/// <summary>
/// These empty subclasses give the three desktop requests distinct payload types over the same
/// Server and EntitlementId fields.
/// </summary>
public class LogoffDesktopRequestEventArgs : DesktopRequestEventArgs { }
public class ResetDesktopRequestEventArgs : DesktopRequestEventArgs { }
public class RestartDesktopRequestEventArgs : DesktopRequestEventArgs { }

public class DesktopLayoutChangedEventArgs : EventArgs
{
    public IEntitlement Entitlement { get; set; }
    public DesktopLayout DesktopLayout { get; set; }
    /// <summary>
    /// CustomWidth and CustomHeight travel with every layout change; this class does not tie them
    /// to any particular DesktopLayout value.
    /// </summary>
    public int CustomWidth { get; set; }
    public int CustomHeight { get; set; }
}

public class RemoteResolutionChangedEventArgs : EventArgs
{
    public IEntitlement Entitlement { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}

public class RemoteDpiScalingChangedEventArgs : EventArgs
{
    public IEntitlement Entitlement { get; set; }
    /// <summary>
    /// An integer DPI value; its range is not checked here.
    /// </summary>
    public int DPI { get; set; }
}
