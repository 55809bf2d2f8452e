using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Extensions;

/// <summary>Values where a group policy, when set, wins over the user's preference.</summary>
public static class PreferenceExtensions
{
    public static ProtocolConnectionCertCheckMode GetProtocolCertMode(this IPreference preference, IGroupPolicies? policies)
    {
        return policies?.ProtocolCertCheckMode ?? preference.ProtocolCertCheckMode;
    }

    public static bool IsAppReconnectBehaviorLocked(this IGroupPolicies policies)
    {
        return policies.AppReconnectBehavior.HasValue;
    }

    /// <summary>The behaviour given for this launch (e.g. on the command line), else the policy, else the preference.</summary>
    public static ApplicationReconnectBehavior CalculateAppReconnectBehavior(this IPreference preference, IGroupPolicies? policies,
                                                                            ApplicationReconnectBehavior? requested)
    {
        return requested ?? policies?.AppReconnectBehavior ?? preference.AppReconnectBehavior;
    }
}
