using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// Authentication at an external endpoint (OAuth in the browser). The behaviour comes with the sign-in flow.
public class AuthenticationEndpointService : IAuthenticationEndpointService
{
    public void Authenticate(IServer server, string domain, string state, string? loginHint, bool domainSelected, string? ota, string codeChallenge, string codeChallengeMethod) => throw new NotImplementedException();

    public void CancelAuthentication(IAuthenticationEndpoint endpoint) => throw new NotImplementedException();
}
