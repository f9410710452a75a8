namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the task source indexes: tasks.
    /// </summary>
    public interface ITaskSourceItem
    {
    }
}
