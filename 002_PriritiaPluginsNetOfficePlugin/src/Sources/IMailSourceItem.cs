namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the mail source indexes: mails, meetings, task requests and posts.
    /// </summary>
    public interface IMailSourceItem
    {
    }
}
