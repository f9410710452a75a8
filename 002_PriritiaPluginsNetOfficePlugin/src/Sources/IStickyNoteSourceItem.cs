namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the sticky note source indexes: notes.
    /// </summary>
    public interface IStickyNoteSourceItem
    {
    }
}
