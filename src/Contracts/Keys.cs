/*
 * Defines the string keys shared by navigation parameters and authentication screen values, so
 * that both sides use the same names.
 */
namespace EvteTo.Horizon.Client.Contracts;

// Names of navigation parameters and screen values.
public static class Keys
{
    public const string Server = "server";
    public const string Screen = "screen";
    public const string Endpoint = "endpoint";
    public const string Error = "error";
    /// <summary>
    /// The two anonymous keys carry the "@" prefix used for screen values read through
    /// IAuthenticationScreen.GetValue.
    /// </summary>
    public const string AnonymousAccounts = "@anonymousAccounts";
    public const string AnonymousDefaultAccount = "@anonymousDefaultAccount";
}
