/*
 * Pairs a common NotificationHeader with a private ObjectNotification payload.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    public struct Notification
    {
        public NotificationHeader NotificationHeader;

        private ObjectNotification m_objectNotification;
    }
}
