using System.IO;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// The organisation's support text shown in About: the file support.txt beside the program, none when absent.
public class SupportInformation : ISupportInformation
{
    public string SupportText { get; } = File.Exists(Path.Combine(AppContext.BaseDirectory, "support.txt"))
        ? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "support.txt")).Trim()
        : string.Empty;
}
