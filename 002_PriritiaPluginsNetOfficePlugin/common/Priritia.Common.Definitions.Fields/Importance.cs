namespace Priritia.Common.Definitions.Fields
{
    /// <summary>
    /// Importance of an item.
    /// </summary>
    public enum Importance
    {
        Low,
        Normal,
        High
    }
}
