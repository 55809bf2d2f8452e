/*
 * One audio output device, known to callers only by its description.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface IAudioOutDeviceInfo
{
    string Description { get; }
}
