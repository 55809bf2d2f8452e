/*
 * Declares the Prism events of a server's life cycle, from connecting and certificate checks
 * through authentication, entitlements, timeouts and logout, along with their argument classes.
 * Many events carry only the IServer. Others carry an EventArgs subclass that bundles a server, a
 * message or a setting, and EntitlementNotFoundEvent carries nothing. ServerGeneralErrorEventArgs
 * is the payload of ServerGeneralErrorEvent, whose hooks see it before normal handling.
 */
using System.Security.Cryptography.X509Certificates;
using EvteTo.Horizon.Client.Contracts;
using Prism.Events;

namespace EvteTo.Horizon.Client.Events;

// Events of a server: connection, authentication, entitlements, timeouts, errors.
public class ServerConnectingEvent : PubSubEvent<IServer> { }
public class ServerConnectedEvent : PubSubEvent<IServer> { }
public class ServerConnetionFailedEvent : PubSubEvent<ConnectionFailedEventArgs> { }
public class ServerCertificateErrorEvent : PubSubEvent<ServerCertificateErrorEventArgs> { }
public class ServerAuthenticateEvent : PubSubEvent<IAuthenticationScreen> { }
public class ServerAuthenticatingEvent : PubSubEvent<ServerAuthenticatingEventArgs> { }
public class ServerAuthenticationFailedEvent : PubSubEvent<ServerAuthenticationFailedEventArgs> { }
public class ServerReAuthCanceledEvent : PubSubEvent<IServer> { }
public class ServerUnlockingEvent : PubSubEvent<IServer> { }
public class ServerLoggedInEvent : PubSubEvent<IServer> { }
public class ServerLoggingOutEvent : PubSubEvent<IServer> { }
public class ServerLoggedOutEvent : PubSubEvent<IServer> { }
public class ServerDisconnectRequestEvent : PubSubEvent<ServerDisconnectRequestEventArgs> { }
public class ServerGeneralWarningEvent : PubSubEvent<ServerGeneralWarningEventArgs> { }
public class NotInComplianceErrorEvent : PubSubEvent<NotInComplianceErrorEventArgs> { }
public class ClientVersionWarningEvent : PubSubEvent<ClientVersionWarningEventArgs> { }
/// <summary>
/// The idle warning carries only the prompt time and no server, while IdleTimeoutEvent carries the
/// server that timed out.
/// </summary>
public class IdleTimeoutWarningEvent : PubSubEvent<IdleTimeoutWarningEventArgs> { }
public class IdleTimeoutEvent : PubSubEvent<IServer> { }
public class BrokerSessionTimeoutWarningEvent : PubSubEvent<BrokerSessionTimeoutWarningEventArgs> { }
/// <summary>
/// BrokerSessionTimeoutWarningEventArgs carries no server, but the timeout itself names its server
/// along with a message.
/// </summary>
public class BrokerTimeoutEvent : PubSubEvent<BrokerTimeoutEventArgs> { }
public class SmartCardRemovedEvent : PubSubEvent<IServer> { }
public class ShortcutsInstallConfirmEvent : PubSubEvent<IServer> { }
public class ShowEntitlementsEvent : PubSubEvent<IServer> { }
public class EntitlementLoadedEvent : PubSubEvent<IServer> { }
public class EntitlementRefreshEvent : PubSubEvent<IServer> { }
/// <summary>
/// This event has no payload, so subscribers cannot tell which server found no entitlements.
/// </summary>
public class EntitlementNotFoundEvent : PubSubEvent { }
public class EntitlementIconsReadyEvent : PubSubEvent<IServer> { }
public class EntitlementBrowseEvent : PubSubEvent<EntitlementBrowseEventArgs> { }
public class OpenApplicationsEvent : PubSubEvent<IServer> { }
public class CancelAppResumptionEvent : PubSubEvent<IServer> { }

/// <summary>
/// Every setter here is public and no value is validated. Publishers must fill each field a
/// subscriber reads, since unset reference properties stay null even where they are declared
/// non-nullable.
/// </summary>
public class ConnectionFailedEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string Error { get; set; }
}

public class ServerCertificateErrorEventArgs : EventArgs
{
    /// <summary>
    /// This Server is nullable, so a handler must cope with a certificate error that has no server
    /// attached.
    /// </summary>
    public IServer? Server { get; set; }
    public string Url { get; set; }
    public string Error { get; set; }
    public PeerCertificateErrorCode PeerCertificateErrorCode { get; set; }
    public X509Certificate2Collection Certificates { get; set; }
    public ISecondaryConnection SecondaryConnection { get; set; }
}

public class ServerAuthenticatingEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public IAuthenticationEndpoint AuthenticationEndpoint { get; set; }
}

public class ServerAuthenticationFailedEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string Error { get; set; }
}

public class ServerDisconnectRequestEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public bool SignOut { get; set; }
}

/// <summary>
/// Besides the message, this carries Kind and an optional ExitCode. Server and ExitCode may both be
/// null, so hooks registered through ServerGeneralErrorEvent.RegisterHook must check them.
/// </summary>
public class ServerGeneralErrorEventArgs : EventArgs
{
    public IServer? Server { get; set; }
    public string Message { get; set; }
    public ErrorTypes Kind { get; set; }
    public ExitCode? ExitCode { get; set; }
}

public class ServerGeneralWarningEventArgs : EventArgs
{
    public string Message { get; set; }
}

public class NotInComplianceErrorEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string ErrorMessage { get; set; }
}

public class ClientVersionWarningEventArgs : EventArgs
{
    public string Title { get; set; }
    public string Warning { get; set; }
}

public class IdleTimeoutWarningEventArgs : EventArgs
{
    public int PromptTimeBeforeIdleTimeout { get; set; }
}

public class BrokerSessionTimeoutWarningEventArgs : EventArgs
{
    public int WarningTime { get; set; }
    public string WarningMessage { get; set; }
}

public class BrokerTimeoutEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string Message { get; set; }
}

public class EntitlementBrowseEventArgs : EventArgs
{
    public IServer Server { get; set; }
    public string Entitlement { get; set; }
}
