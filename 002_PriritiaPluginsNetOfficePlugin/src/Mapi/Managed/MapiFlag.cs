namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Enumeration specifying flags that MAPILogonEx can take.
    /// </summary>
    public enum MapiFlag : uint
    {
        /// <summary>
        /// Values are bits meant to be OR-ed together. Several members below reuse an existing bit
        /// as aliases.
        /// </summary>
        MapiLogonUi = 0x00000001,  // Create a logon dlg.
        NewSession = 0x00000002, // Always create a new session.
        AllowOthers = 0x00000008, // Share existing MAPI session.
        ExplicitProfile = 0x00000010, // Don't use default mail profile.
        Extended = 0x00000020, // Extended logon.
        UseDefault = 0x00000040, // Default to internal.
        ForceDownload = 0x00001000, // Download network mail messages before continuing.
        ServiceUiAlways = 0x00002000, // Always show UI (for example, the log-on UI) when logging on.
        NoMail = 0x00008000, // Do not use mail system.
        PasswordUi = 0x00020000, // Show password-only UI.
        TimeoutShort = 0x00100000,
        /// <summary>
        /// Same bit as ExplicitProfile. The receiving call decides which meaning applies.
        /// </summary>
        BestAccess = 0x00000010, // Maximum MAPI functionality that can be accessed.
        /// <summary>
        /// 0x1|0x4|0x20 = 0x25, so this also carries the MapiLogonUi and Extended bits.
        /// </summary>
        Spooler = 0x00000001 | 0x00000004 | 0x00000020,
        AbNoDialog = 0x00000001, // Same as MAPI_LOGON_UI.
        MapiDialog = 0x00000008, // Same as MAPI_ALLOW_OTHERS
        /// <summary>
        /// Top bit, which fits only because the enum is backed by uint.
        /// </summary>
        Unicode = 0x80000000,  // Enables a unicode logon.

    }

    /// <summary>
    /// Enumeration specifying flags that MAPIInitialize can take (member of the union pointed to by
    /// the pvReserved parameter).
    /// </summary>
    public enum MapiInit_0_flags
    {
        MAPI_MULTITHREAD_NOTIFICATIONS = 0x00000001,
        MAPI_NO_COINIT = 0x00000008,
        MAPI_NT_SERVICE = 0x00010000
    }
}
