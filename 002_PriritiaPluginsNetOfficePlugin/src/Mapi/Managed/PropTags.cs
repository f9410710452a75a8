using System;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{ 
    /// <summary>
    /// Collection of predefined tags we are likely to use.
    /// </summary>
    public enum PropTags : uint
    {
        /// <summary>
        /// String containing display name of an AB or MessageStore.
        /// </summary>
        PrDisplayName = 0x3001001F,

        /// <summary>
        /// Boolean indicating whether this is the user's default MessageStore.
        /// </summary>
        PrDefaultStore = 0x3400000B,

        /// <summary>
        /// Binary EntryID.
        /// </summary>
        PrEntryid = 0x0FFF0102,

        /// <summary>
        /// Resource type indicator; takes on enumerated values.
        /// </summary>
        PrResourceType = 0x3E030003
    }
}
