using System.Security.Cryptography;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.Models;

// Authentication at an external endpoint (OAuth in the browser): the server's authorization page opens in the browser
// while the authenticating screen waits. The code comes back through the client's URI (redirect_uri), which a later
// start hands to the running client (ProcessIdentity, ParametricLauncher: Server.SubmitOAuthCode).
public class AuthenticationEndpointService : IAuthenticationEndpointService
{
    private readonly IEventAggregator eventAggregator;

    public AuthenticationEndpointService(IEventAggregator eventAggregator)
    {
        this.eventAggregator = eventAggregator;
    }

    // The request's state is the screen's own ("login", "select_account") joined to a random part, so that only the
    // answer to this request matches it (Server.SubmitOAuthCode).
    public void Authenticate(IServer server, string domain, string state, string? loginHint, bool domainSelected, string? ota, string codeChallenge, string codeChallengeMethod)
    {
        // The screen's state gains "." and 32 hex characters from 16 random bytes, so "login"
        // becomes "login." plus that suffix.
        state = ((Server)server).OAuthState = $"{state}.{Convert.ToHexString(RandomNumberGenerator.GetBytes(16))}";
        var query = new Dictionary<string, string?>
        {
            ["state"] = state, ["domain"] = domain, ["login_hint"] = loginHint, ["ota"] = ota,
            ["code_challenge"] = codeChallenge, ["code_challenge_method"] = codeChallengeMethod,
            ["redirect_uri"] = $"{ParametricLauncher.UriScheme}://{server.Uri.Authority}/",
        };
        // Empty or null values are left out of the query and the others are escaped. redirect_uri
        // uses the Authority, so a non-default port is kept.
        var endpoint = new AuthenticationEndpoint(new Uri(server.Uri, "/broker/oauth/authorize?" + string.Join("&",
            query.Where(q => !string.IsNullOrEmpty(q.Value)).Select(q => $"{q.Key}={Uri.EscapeDataString(q.Value!)}"))));

        eventAggregator.GetEvent<ServerAuthenticatingEvent>().Publish(new ServerAuthenticatingEventArgs { Server = server, AuthenticationEndpoint = endpoint });
        // Published before the browser opens, so the authenticating screen is already waiting.
        endpoint.Uri.ToString().OpenUri();
    }

    // The browser page is the user's to close; nothing else waits.
    public void CancelAuthentication(IAuthenticationEndpoint endpoint)
    {
    }

    private sealed record AuthenticationEndpoint(Uri Uri) : IAuthenticationEndpoint;
}
