/*
 * Lists the audio output devices, with DefaultDevice and AllDevice as separate entries, and holds
 * a settable select option and a nullable list of preferred devices.
 */
namespace EvteTo.Horizon.Client.Contracts;

// The audio output devices redirected to sessions.
public interface IAudioOutService
{
    IAudioOutDeviceInfo DefaultDevice { get; }

    IAudioOutDeviceInfo AllDevice { get; }

    IList<IAudioOutDeviceInfo> DeviceList { get; }

    AudioOutDeviceSelectOption DeviceSelectOption { get; set; }

    IList<IAudioOutDeviceInfo>? PreferredDeviceList { get; set; }
}

/// <summary>
/// IPreference.AudioOutOption stores a value of this type.
/// </summary>
public enum AudioOutDeviceSelectOption
{
    DefaultDevice,
    AllDevice,
    Custom,
}
