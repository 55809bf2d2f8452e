using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Contracts;

// Runs a command line or URI (at start, or handed over by another instance).
public interface IParametricLauncher
{
    IParametricPreference Invoke(string[] args, bool initializeMode = false, bool sendImmediately = true);
}
