namespace Priritia.Plugins.NetOfficePlugin.Types
{
    /// <summary>
    /// HRESULT values the plug-in reports.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Unspecified failure.
        /// </summary>
        public const int E_FAIL = unchecked((int) 0x80004005);
    }
}
