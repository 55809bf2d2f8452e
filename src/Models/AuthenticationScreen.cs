/*
 * Holds one authentication step a server asks for: its name, the server, whether it repeats an
 * earlier login, an error text, and the values sent with it.
 */
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// An authentication step a server asks for, with the values it sent ("@user", "@authHeader" ...).
public class AuthenticationScreen : IAuthenticationScreen
{
    private readonly IReadOnlyDictionary<string, object?> values;

    public AuthenticationScreen(string name, IServer server, IReadOnlyDictionary<string, object?> values, bool isReAuthentication = false, string error = null)
    {
        Name = name;
        Server = server;
        this.values = values;
        IsReAuthentication = isReAuthentication;
        Error = error;
    }

    public string Name { get; }

    public IServer Server { get; }

    public bool IsReAuthentication { get; }

    public string Error { get; }

    public T GetValue<T>(string key) => values.TryGetValue(key, out var value) && value is T t ? t : default;
}
