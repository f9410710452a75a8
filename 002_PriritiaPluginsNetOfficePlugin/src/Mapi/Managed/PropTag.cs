namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>  Defines a subset of MAPI PropTag UI4 constants.
    /// </summary>
    /// <remarks>  Only the constants used in this application are defined here. The full list of
    /// all MAPI PropTag constants is much larger.
    /// </remarks>

    public enum PropTag : uint
    {
        /// <summary>
        /// Property types sit in a tag's low 16 bits. For example, PrDisplayName 0x3001001F ends in
        /// 0x001F, which is PtUnicode.
        /// </summary>
        PtUnspecified = 0x00000000,
        PtNull = 0x00000001,
        PtI2 = 0x00000002,
        PtLong = 0x00000003,
        PtR4 = 0x00000004,
        PtDouble = 0x00000005,
        PtCurrency = 0x00000006,
        PtApptime = 0x00000007,
        PtError = 0x0000000A,
        PtBoolean = 0x0000000B,
        /// <summary>
        /// Same value as PtBoolean, so Enum.ToString may return either name.
        /// </summary>
        PtBooleanDesktop = 0x0000000B,
        PtObject = 0x0000000D,
        PtI8 = 0x00000014,
        PtString8 = 0x0000001E,
        PtUnicode = 0x0000001F,
        PtSystime = 0x00000040,
        PtClsid = 0x00000048,
        PtBinary = 0x00000102,
        /// <summary>
        /// Same value as PtUnicode, so T-string tags here are always Unicode.
        /// </summary>
        PtTstring = 0x0000001F
    }
}
