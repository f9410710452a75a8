namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the global address list source indexes: address entries.
    /// </summary>
    public interface IGalSourceItem
    {
    }
}
