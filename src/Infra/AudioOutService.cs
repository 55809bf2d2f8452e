/*
 * Lists the audio-output devices for sessions and keeps the user's choice in the preference: the
 * option (default, all or a custom device) and, for custom, the chosen device's description. The
 * speaker list and the localized default and all entries are built once in the constructor.
 */
using Microsoft.Extensions.Localization;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Infra;

// Audio output devices for sessions, as the SDK lists them; the choice is kept in the preference.
public class AudioOutService : IAudioOutService
{
    private readonly IPreference preference;

    public AudioOutService(IStringLocalizer localizer, IPreference preference)
    {
        this.preference = preference;
        DefaultDevice = new Device(localizer["AudioOutDeviceDefault.Text"]);
        AllDevice = new Device(localizer["AudioOutDeviceAll.Text"]);
        // The speakers are read only here, so a device added later shows up only in a new
        // instance.
        DeviceList = HorizonClient.Current().Devices.Speakers.Select(name => new Device(name)).ToList<IAudioOutDeviceInfo>();
    }

    public IAudioOutDeviceInfo DefaultDevice { get; }

    public IAudioOutDeviceInfo AllDevice { get; }

    public IList<IAudioOutDeviceInfo> DeviceList { get; }

    public AudioOutDeviceSelectOption DeviceSelectOption
    {
        get => preference.AudioOutOption;
        set => preference.AudioOutOption = value;
    }

    // Custom: the one device chosen.
    public IList<IAudioOutDeviceInfo>? PreferredDeviceList
    {
        // For the custom option devices are matched by description, so a stored name that no
        // longer matches any listed speaker gives an empty list.
        get => DeviceSelectOption switch
        {
            AudioOutDeviceSelectOption.DefaultDevice => null,
            AudioOutDeviceSelectOption.AllDevice => DeviceList,
            _ => DeviceList.Where(d => d.Description == preference.AudioOutDevice).ToList(),
        };
        // Only the first device's description is kept; a null or empty list stores null.
        set => preference.AudioOutDevice = value?.FirstOrDefault()?.Description;
    }

    private sealed record Device(string Description) : IAudioOutDeviceInfo
    {
        public override string ToString() => Description;
    }
}
