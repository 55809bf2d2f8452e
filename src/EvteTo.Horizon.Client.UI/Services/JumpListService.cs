using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

// Skeleton: the taskbar jump list is a later issue's.
public class JumpListService : IJumpListService
{
    public Task SetUpAsync() => Task.CompletedTask;
}
