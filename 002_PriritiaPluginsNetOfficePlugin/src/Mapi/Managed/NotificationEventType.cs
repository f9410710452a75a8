/*
 * Notification event kinds, each a single bit so that an event mask can combine them; for example,
 * FnevObjectCreated | FnevObjectDeleted gives 12.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    public enum NotificationEventType : uint
    {
        FnevCriticalError = 1,
        FnevNewMail = 2,
        FnevObjectCreated = 4,
        FnevObjectDeleted = 8,
        FnevObjectModified = 16,
        FnevObjectMoved = 32,
        FnevObjectCopied = 64,
        FnevSearchComplete = 128,
        FnevTableModified = 256,
        FnevStatusObjectModified = 512,
        FnevReservedForMapi = 1073741824,
        /// <summary>
        /// Bit 31 (2147483648) is above int's maximum, which is why the enum is based on uint.
        /// </summary>
        FnevExtended = 2147483648
    }
}
