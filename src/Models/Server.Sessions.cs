using System.Security;
using System.Security.Cryptography.X509Certificates;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// A server's desktops and applications, favourites, sessions and the actions on them.
public partial class Server
{
    private readonly List<Session> sessions = new();

    private readonly List<Entitlement> entitlements = new();

    private readonly List<IInstallationFileInfo> installationFiles = new();

    private IList<string> favorites = new List<string>();

    public IEnumerable<ISession> Sessions => sessions;

    public IEnumerable<ISession> MeaningfulSessions => sessions.Where(s => !s.InPrelaunchMode);

    public IEnumerable<ISession> SessionsToForceLogoffAfterDisconnection => Enumerable.Empty<ISession>();

    public bool HasDesktopSession => sessions.Any(s => s.IsDesktop);

    public bool HasMeaningfulForeverSession => MeaningfulSessions.Any();

    public IEnumerable<IEntitlement> GetEntitlements() => entitlements;

    public IEntitlement LookupEntitlement(string entitlementId) => entitlements.FirstOrDefault(e => e.Id == entitlementId);

    public ISession? LookupSession(string entitlementId) => sessions.FirstOrDefault(s => s.EntitlementId == entitlementId);

    public IList<string> GetFavoriteList() => favorites;

    public void SetFavoriteList(List<string> entitlementIds) => favorites = entitlementIds;

    public bool ShouldShowResumptionPrompt() =>

        Preference.AppReconnectBehavior == ApplicationReconnectBehavior.ShowPrompt && sessions.Any(s => s.IsApplication);

    public IList<IInstallationFileInfo> GetInstallationFileInfo() => installationFiles;

    public void GetStuffBack() => throw new NotImplementedException();

    public void RequestRefreshLaunchItemList(bool silent) => throw new NotImplementedException();

    public void RequestEntitlementAction(EntitlementLaunchRequest request) => throw new NotImplementedException();

    public void LogoffDesktop(string entitlementId) => throw new NotImplementedException();

    public void ResetDesktop(string entitlementId) => throw new NotImplementedException();

    public void RestartDesktop(string entitlementId) => throw new NotImplementedException();

    public void ResetAllApplicationSessions() => throw new NotImplementedException();

    public void UserConfirmedShortcutsInstall(bool confirmed) => throw new NotImplementedException();

    public Task RegisterAppAssociationsAsync() => throw new NotImplementedException();

    public Task UnregisterAppAssociationsAsync() => throw new NotImplementedException();

    public bool StartFileInstallation(IList<string> installationIds) => throw new NotImplementedException();
}
