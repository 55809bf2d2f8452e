namespace EvteTo.Horizon.Client.Contracts;

// An authentication in progress at an external endpoint (OAuth in the browser).
public interface IAuthenticationEndpoint
{
}
