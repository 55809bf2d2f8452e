using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.SdkExtensions;

// Conversions from the project's settings to the SDK's, and the unattended (kiosk) login.
public static class SdkExtensions
{
    public static CertificateCheckMode ToSdkCertificateMode(this CertificateVerifyMode mode) => mode switch
    {
        CertificateVerifyMode.CertCheckModeNever => CertificateCheckMode.NeverConnectUntrusted,
        CertificateVerifyMode.CertCheckModeNone => CertificateCheckMode.NoVerification,
        _ => CertificateCheckMode.WarnUntrusted,
    };

    // The two modes have the same values.
    public static CertificateCheckMode ToSdkProtocolCertMode(this ProtocolConnectionCertCheckMode mode) =>
        ((CertificateVerifyMode)mode).ToSdkCertificateMode();

    // Passes a screen without anyone at the client: the screens in keepPaths are left to the broker, a disclaimer is
    // accepted when acceptDisclaimer, the password and unauthenticated-access screens get the account of the command
    // line; any other screen, or one asked again with an error (a wrong account), cannot be answered (false).
    public static bool AutoLogin(this IAuthenticationScreen screen, IGroupPolicies policies, out string errMsg, List<string> keepPaths, bool acceptDisclaimer)
    {
        errMsg = null;
        if (keepPaths?.Contains(screen.Name) == true && string.IsNullOrEmpty(screen.Error))
        {
            return true;
        }
        if (screen.Name == "Disclaimer" && acceptDisclaimer && string.IsNullOrEmpty(screen.Error))
        {
            screen.Server.ContinueAuthentication();
            return true;
        }
        if (screen.Name == "WindowsPassword" && string.IsNullOrEmpty(screen.Error) && screen.Server.ParametricPreference is { Password: { } password } parametric)
        {
            screen.Server.SubmitWindowsPassword(parametric.UserName, password, parametric.DomainName);
            return true;
        }
        if (screen.Name == "AnonymousAuth" && string.IsNullOrEmpty(screen.Error) && screen.Server.ParametricPreference?.UnauthenticatedAccessAccount is { } account)
        {
            screen.Server.SubmitAnonymousLogin(account);
            return true;
        }
        errMsg = string.IsNullOrEmpty(screen.Error) ? $"The screen '{screen.Name}' needs an answer from the user and cannot be passed unattended." : screen.Error;
        return false;
    }
}
