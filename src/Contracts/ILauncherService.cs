/*
 * Declares one service that launches a command given as a string.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface ILauncherService
{
    void Launch(string cmd);
}
