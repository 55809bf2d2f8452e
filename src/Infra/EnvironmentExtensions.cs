using System.IO;

namespace EvteTo.Horizon.Client.Infra;

public static class EnvironmentExtensions
{
    /// <summary>Combines the special folder with the sub path, creates the directory and returns its path.</summary>
    public static string Create(this Environment.SpecialFolder folder, params string[] subPath)
    {
        var path = Path.Combine([Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create), .. subPath]);
        Directory.CreateDirectory(path);
        return path;
    }
}
