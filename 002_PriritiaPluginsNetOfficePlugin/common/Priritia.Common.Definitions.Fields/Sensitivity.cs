namespace Priritia.Common.Definitions.Fields
{
    /// <summary>
    /// Sensitivity of an item.
    /// </summary>
    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }
}
