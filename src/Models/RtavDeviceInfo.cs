using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// A webcam or microphone offered for redirection (or a pseudo-device such as "All").
public class RtavDeviceInfo(string? id, string name) : IRtavDeviceInfo
{
    public string? Id { get; } = id;
    public string Name { get; } = name;
    public MicrophoneSelectOption MicrophoneOption { get; init; }

    public override string ToString() => Name;
}
