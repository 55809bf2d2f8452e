/*
 * Lists webcams and microphones for real-time audio-video, read once from the SDK, and keeps the
 * user's choices in the preference as string keys. Listed devices are built from their SDK name.
 * The placeholder entries (no webcam, no microphone, all, default) are built with a null id; All
 * and Default are told apart by their microphone option. On every read, the preferred webcam and
 * microphone are resolved back from the stored key.
 */
using Microsoft.Extensions.Localization;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Infra;

// Webcams and microphones for real-time audio-video, as the SDK lists them; the chosen ones are kept in the preference
// (a device by its id, the "All"/"Default" microphone by its option).
public class RtavService : IRtavService
{
    private readonly IPreference preference;

    public RtavService(IStringLocalizer localizer, IPreference preference)
    {
        this.preference = preference;
        NoInstalledWebcamDevice = new RtavDeviceInfo(null, localizer["RtavNoWebcam.Text"]);
        NoInstalledMicrophoneDevice = new RtavDeviceInfo(null, localizer["RtavNoMicrophone.Text"]);
        AllMicrophoneDevice = new RtavDeviceInfo(null, localizer["AudioOutDeviceAll.Text"]) { MicrophoneOption = MicrophoneSelectOption.AllDevice };
        DefaultMicrophoneDevice = new RtavDeviceInfo(null, localizer["AudioOutDeviceDefault.Text"]) { MicrophoneOption = MicrophoneSelectOption.DefaultDevice };
        var devices = HorizonClient.Current().Devices;
        WebcamList = devices.Webcams.Select(name => new RtavDeviceInfo(name, name)).ToList<IRtavDeviceInfo>();
        MicrophoneList = devices.Microphones.Select(name => new RtavDeviceInfo(name, name)).ToList<IRtavDeviceInfo>();
    }

    public IList<IRtavDeviceInfo> WebcamList { get; }

    // Null: every webcam.
    public IRtavDeviceInfo? PreferredWebcam
    {
        // Only listed webcams are searched, so a stored id that is no longer listed, or no stored
        // id at all, gives null.
        get => WebcamList.FirstOrDefault(d => d.Id == preference.RtavWebcam);
        set => preference.RtavWebcam = value?.Id;
    }

    public IRtavDeviceInfo NoInstalledWebcamDevice { get; }

    public IList<IRtavDeviceInfo> MicrophoneList { get; }

    public IRtavDeviceInfo? PreferredMicrophone
    {
        // All and Default are appended after the real microphones and match by option name, for
        // example "AllDevice" through Key.
        get => MicrophoneList.Append(AllMicrophoneDevice).Append(DefaultMicrophoneDevice).FirstOrDefault(d => Key(d) == preference.RtavMicrophone);
        set => preference.RtavMicrophone = value is null ? null : Key(value);
    }

    public IRtavDeviceInfo NoInstalledMicrophoneDevice { get; }

    public IRtavDeviceInfo AllMicrophoneDevice { get; }

    public IRtavDeviceInfo DefaultMicrophoneDevice { get; }

    private static string Key(IRtavDeviceInfo device) => device.Id ?? device.MicrophoneOption.ToString();
}
