/*
 * Starts authentication with an external endpoint for a server, passing the state, optional hints,
 * a one-time value, and a code challenge with its method; it can also cancel a running attempt.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface IAuthenticationEndpointService
{
    void Authenticate(IServer server, string domain, string state, string? loginHint, bool domainSelected, string? ota, string codeChallenge, string codeChallengeMethod);

    void CancelAuthentication(IAuthenticationEndpoint endpoint);
}
