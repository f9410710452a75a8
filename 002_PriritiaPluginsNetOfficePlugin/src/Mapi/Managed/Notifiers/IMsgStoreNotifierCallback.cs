/*
 * Receives message-store change notices through four methods: modified and deleted messages, and
 * modified and deleted folders, each with its own argument type.
 */
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    public interface IMsgStoreNotifierCallback
    {
        void OnMessageModified(OnMessageModifiedArgs args);

        void OnMessageDeleted(OnMessageDeletedEventArgs args);

        void OnFolderModified(OnFolderModifiedArgs args);

        void OnFolderDeleted(OnFolderDeletedArgs args);

    }
}
