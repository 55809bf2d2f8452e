namespace EvteTo.Horizon.Client.Contracts;

// The taskbar jump list.
public interface IJumpListService
{
    Task SetUpAsync();
}
