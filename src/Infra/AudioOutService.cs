using Microsoft.Extensions.Localization;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Audio output devices for sessions. Finding the devices is a later issue: the list is empty.
public class AudioOutService : IAudioOutService
{
    public AudioOutService(IStringLocalizer localizer)
    {
        DefaultDevice = new Device(localizer["AudioOutDeviceDefault.Text"]);
        AllDevice = new Device(localizer["AudioOutDeviceAll.Text"]);
    }

    public IAudioOutDeviceInfo DefaultDevice { get; }

    public IAudioOutDeviceInfo AllDevice { get; }

    public IList<IAudioOutDeviceInfo> DeviceList { get; } = new List<IAudioOutDeviceInfo>();

    public AudioOutDeviceSelectOption DeviceSelectOption { get; set; }

    public IList<IAudioOutDeviceInfo>? PreferredDeviceList { get; set; }

    private sealed record Device(string Description) : IAudioOutDeviceInfo
    {
        public override string ToString() => Description;
    }
}
