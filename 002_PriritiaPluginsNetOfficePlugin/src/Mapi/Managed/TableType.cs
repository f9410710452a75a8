namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Kinds of row changes reported for a MAPI table.
    /// </summary>
    public enum TableType : uint
    {

        /// <summary>
        /// A row was added.
        /// </summary>
        RowAdded = 3,

        /// <summary>
        /// A row was delete.
        /// </summary>
        RowDeleted,

        /// <summary>
        /// A row was modified.
        /// </summary>
        RowModified
    }
}
