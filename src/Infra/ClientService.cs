using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Infra;

// The client itself: its version, the native client bound to the main window, and the video codecs the hardware decodes
// (as the SDK reports them).
public class ClientService : IClientService
{
    private readonly Version version = typeof(ClientService).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);
    private bool initialized;

    public nint MainWindowHandle { get; set; }

    public string MarketVersion => $"{version.Major}.{version.Minor}.{version.Build}";

    public string ProductBuild => $"{MarketVersion} ({version.Revision})";

    public string CopyrightYears => DateTime.Now.Year.ToString();

    public bool HardwareSupportsHEVC => Decodes("HEVC");

    public bool HardwareSupportsHEVCYUV444 => Decodes("HEVC_YUV444");

    public bool HardwareSupportsHEVCHDR => Decodes("HEVC_HDR");

    public bool HardwareSupportsAV1 => Decodes("AV1");

    public bool AllowDataSharing { get; set; }

    public bool Initialize() => initialized = MainWindowHandle != IntPtr.Zero;

    public void Uninitialize() => initialized = false;

    private static bool Decodes(string codec) => HorizonClient.Current().Devices.Decoders.Contains(codec);
}
