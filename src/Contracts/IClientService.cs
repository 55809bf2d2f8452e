namespace EvteTo.Horizon.Client.Contracts;

// The client itself: version, the native client and the hardware it runs on.
public interface IClientService
{
    nint MainWindowHandle { get; set; }

    string MarketVersion { get; }

    // "x.y.z (build)"
    string ProductBuild { get; }

    string CopyrightYears { get; }

    bool HardwareSupportsHEVC { get; }

    bool HardwareSupportsHEVCYUV444 { get; }

    bool HardwareSupportsHEVCHDR { get; }

    bool HardwareSupportsAV1 { get; }

    bool AllowDataSharing { get; set; }

    bool Initialize();

    void Uninitialize();
}
