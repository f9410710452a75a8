/*
 * Takes modified and deleted notices for messages and folders; its four methods match
 * IMsgStoreNotifierCallback's one for one.
 */
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store
{
    public interface IMsgStoreParent
    {
        void OnMessageModified(OnMessageModifiedArgs args);

        void OnMessageDeleted(OnMessageDeletedEventArgs args);

        void OnFolderModified(OnFolderModifiedArgs args);

        void OnFolderDeleted(OnFolderDeletedArgs args);        
    }
}
