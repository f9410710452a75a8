namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the contact source indexes: contacts.
    /// </summary>
    public interface IContactSourceItem
    {
    }
}
