namespace EvteTo.Horizon.Client.Contracts;

public interface IRtavDeviceInfo
{
    // Null for the pseudo-devices (all, default, none installed).
    string? Id { get; }

    MicrophoneSelectOption MicrophoneOption { get; }
}

public enum MicrophoneSelectOption
{
    Device,
    AllDevice,
    DefaultDevice,
}
