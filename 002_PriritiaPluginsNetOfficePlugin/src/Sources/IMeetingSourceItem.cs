namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks meeting items.
    /// </summary>
    public interface IMeetingSourceItem
    {
    }
}
