namespace EvteTo.Horizon.Client.Controls.Extensions
{
    /// <summary>The application's WPF resources (styles, geometries, templates, sizes) by key.</summary>
    public interface IApplicationResources
    {
        T Lookup<T>(string key);
    }
}
