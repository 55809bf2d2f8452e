using Microsoft.Extensions.Localization;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Webcams and microphones for real-time audio-video. Finding the devices is a later issue: the lists are empty.
public class RtavService : IRtavService
{
    public RtavService(IStringLocalizer localizer)
    {
        NoInstalledWebcamDevice = new Device(null, localizer["RtavNoWebcam.Text"], MicrophoneSelectOption.Device);
        NoInstalledMicrophoneDevice = new Device(null, localizer["RtavNoMicrophone.Text"], MicrophoneSelectOption.Device);
        AllMicrophoneDevice = new Device(null, localizer["AudioOutDeviceAll.Text"], MicrophoneSelectOption.AllDevice);
        DefaultMicrophoneDevice = new Device(null, localizer["AudioOutDeviceDefault.Text"], MicrophoneSelectOption.DefaultDevice);
    }

    public IList<IRtavDeviceInfo> WebcamList { get; } = new List<IRtavDeviceInfo>();

    public IRtavDeviceInfo? PreferredWebcam { get; set; }

    public IRtavDeviceInfo NoInstalledWebcamDevice { get; }

    public IList<IRtavDeviceInfo> MicrophoneList { get; } = new List<IRtavDeviceInfo>();

    public IRtavDeviceInfo? PreferredMicrophone { get; set; }

    public IRtavDeviceInfo NoInstalledMicrophoneDevice { get; }

    public IRtavDeviceInfo AllMicrophoneDevice { get; }

    public IRtavDeviceInfo DefaultMicrophoneDevice { get; }

    private sealed record Device(string? Id, string Name, MicrophoneSelectOption MicrophoneOption) : IRtavDeviceInfo
    {
        public override string ToString() => Name;
    }
}
