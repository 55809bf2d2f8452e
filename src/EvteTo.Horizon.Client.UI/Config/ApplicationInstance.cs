namespace EvteTo.Horizon.Client.UI.Config;

// One named mutex per user session: the first process to create it is the first instance.
public class ApplicationInstance : IDisposable
{
    private const string MutexName = @"Local\EvteTo.Horizon.Client.Instance";

    private Mutex? mutex;

    public ApplicationInstance()
    {
        mutex = new Mutex(true, MutexName, out bool createdNew);
        IsFirst = createdNew;
        if (!createdNew)
        {
            mutex.Dispose();
            mutex = null;
        }
    }

    public bool IsFirst { get; }

    public void Dispose()
    {
        if (mutex is not null)
        {
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // Released from a thread that does not own it: closing the handle frees it.
            }

            mutex.Dispose();
            mutex = null;
        }
    }
}
