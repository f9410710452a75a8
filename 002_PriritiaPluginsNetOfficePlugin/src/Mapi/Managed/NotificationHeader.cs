namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Event information that is common to all event types.
    /// </summary>
    public struct NotificationHeader
    {
        /// <summary>
        /// One of the ulEventType values.
        /// </summary>
        public NotificationEventType ulEventType;

        /// <summary>
        /// Pads the header to 8 bytes so the following union stays aligned.
        /// </summary>
        public uint ulAlignPad;
    }
}
