namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Property tag/property value struct.
    /// This is the base struct to derive from in order to get a SPropValue with heterogenous type.
    /// (dealing with SPropValue directly is cumbersome, because each SPropValue has homogenous type).
    /// </summary>
    struct SPropValue
    {
        /// <summary>
        /// Property tag.
        /// </summary>
        public uint UlPropTag;

        /// <summary>
        /// Align next property value on 8-byte boundary.
        /// </summary>
        public uint DwAlignPad;

        /// <summary>
        /// Value of actual type sizeof(P) for this property.
        /// </summary>
        public PropValue Value;
    }
}
