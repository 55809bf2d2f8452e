namespace EvteTo.Horizon.Client.Contracts;

// An authentication step a server asks for; Name is the view that shows it.
public interface IAuthenticationScreen
{
    string Name { get; }

    IServer Server { get; }

    bool IsReAuthentication { get; }

    string Error { get; }

    // A value the server sent with the screen ("@user", "@authHeader", Keys.AnonymousAccounts ...); default when absent.
    T GetValue<T>(string key);
}
