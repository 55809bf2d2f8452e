namespace EvteTo.Horizon.Client.Contracts;

// A plug-in file the server offers for installation.
public interface IInstallationFileInfo
{
    string Id { get; }

    string Name { get; }

    bool? UpToDate { get; }
}
