using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// The client itself: its version and the native client bound to the main window. Hardware decoding is not probed
// (a later issue): no HEVC or AV1.
public class ClientService : IClientService
{
    private readonly Version version = typeof(ClientService).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);
    private bool initialized;

    public nint MainWindowHandle { get; set; }

    public string MarketVersion => $"{version.Major}.{version.Minor}.{version.Build}";

    public string ProductBuild => $"{MarketVersion} ({version.Revision})";

    public string CopyrightYears => DateTime.Now.Year.ToString();

    public bool HardwareSupportsHEVC => false;

    public bool HardwareSupportsHEVCYUV444 => false;

    public bool HardwareSupportsHEVCHDR => false;

    public bool HardwareSupportsAV1 => false;

    public bool AllowDataSharing { get; set; }

    public bool Initialize() => initialized = MainWindowHandle != IntPtr.Zero;

    public void Uninitialize() => initialized = false;
}
