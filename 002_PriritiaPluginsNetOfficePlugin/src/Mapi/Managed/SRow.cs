using Priritia.Utils;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Table row.
    /// The amount of IPropValue entries has to match the number of columns of the table.
    /// If you want a nice behaviour, put them in the appropriate order. :-)
    /// </summary>
    public struct SRow
    {
        /// <summary>
        /// Property values.
        /// </summary>
        public IPropValue[] PropVals;
    }
}
