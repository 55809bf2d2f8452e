namespace EvteTo.Horizon.Client.Contracts;

// Support details shown in About.
public interface ISupportInformation
{
    /// <summary>
    /// Read-only here; About shows it as given.
    /// </summary>
    string SupportText { get; }
}
