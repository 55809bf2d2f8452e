/*
 * Exposes a server's installation files and whether they are up to date. FileInstallationViewModel
 * installs the ids of files not up to date through InstallFiles, or postpones through
 * DelayInstall.
 */
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IFileInstallationService
{
    bool PluginsAvailable { get; }

    bool AreFilesUpToDate { get; }

    IList<IInstallationFileInfo>? Files { get; }

    void InitFiles();

    void UpdateFiles();

    void ShowDialog();

    void DelayInstall(DelayToMethod delayTo);

    bool InstallFiles(IList<string> installationIds);

    void Start(IServer server);

    void Stop();
}
