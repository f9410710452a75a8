namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    /// <summary>
    /// Implemented by whatever receives both the message store and the table notifications.
    /// </summary>
    public interface IStoreNotifiersCallback : IMsgStoreNotifierCallback, IMapiTableNotifierCallback
    {
    }
}
