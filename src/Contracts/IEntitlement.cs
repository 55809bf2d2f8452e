/*
 * Describes one entitlement, which comes either from a Horizon server or from Windows 365. It
 * gives the entitlement's kind, the actions it allows, its supported and default protocols, and
 * its display settings. Callers can set the favorite, auto-connect and multi-launch flags. It can
 * also produce its icon and create desktop or Start menu shortcuts.
 */
namespace EvteTo.Horizon.Client.Contracts;

// A desktop or application the user is entitled to.
public interface IEntitlement
{
    string Id { get; }

    string Name { get; }

    string OriginId { get; }

    EntitlementSource Source { get; }

    bool IsDesktop { get; }

    bool IsApplication { get; }

    bool IsApplicationSession { get; }

    bool IsCollaboration { get; }

    bool CanReset { get; }

    bool CanRestart { get; }

    bool CanMultiLaunch { get; }

    bool IsMultiLaunchMode { get; set; }

    bool IsMultiLaunchEnforcedOn { get; }

    bool IsFavorite { get; set; }

    bool IsAutoConnect { get; set; }

    ICollection<RemoteProtocol> SupportedProtocols { get; }

    RemoteProtocol DefaultProtocol { get; }

    DesktopSize PreferredRemoteResolution { get; set; }

    int PreferredRemoteSystemDPI { get; set; }

    string GetAppPreferredIcon();

    void CreateDesktopShortcut();

    void CreateStartMenuShortcut();
}
