/*
 * Lists the webcams and microphones and holds the preferred one of each, which may be null. Fixed
 * pseudo-device objects stand for "no webcam installed", "no microphone installed", and the
 * all-microphones and default-microphone choices.
 */
namespace EvteTo.Horizon.Client.Contracts;

// Real-time audio-video: the webcams and microphones redirected to sessions.
public interface IRtavService
{
    IList<IRtavDeviceInfo> WebcamList { get; }

    IRtavDeviceInfo? PreferredWebcam { get; set; }

    IRtavDeviceInfo NoInstalledWebcamDevice { get; }

    IList<IRtavDeviceInfo> MicrophoneList { get; }

    IRtavDeviceInfo? PreferredMicrophone { get; set; }

    IRtavDeviceInfo NoInstalledMicrophoneDevice { get; }

    IRtavDeviceInfo AllMicrophoneDevice { get; }

    IRtavDeviceInfo DefaultMicrophoneDevice { get; }
}
