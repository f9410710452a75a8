/*
 * Turns a MAPI object notification's raw entry-id buffers into the plugin's URI types for deleted
 * or modified messages and folders. Each constructor pairs a byte count with its buffer in an
 * SBinary and builds an EntryId only when that count is positive. It then converts those ids to
 * string-based ItemId, FolderId and StoreId values and assembles an ItemUri or FolderUri. Where a
 * constructor takes oldFolder, that flag chooses between the notification's Old* fields and its
 * current fields. A buffer with zero bytes produces a null id, which passes into the URI as null.
 */
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store
{
    public class OnMessageDeletedEventArgs
    {
        public OnMessageDeletedEventArgs(EntryId storeEntryId, ObjectNotification notification, bool oldFolder)
        {
            // When oldFolder is true, the Old* fields are read for both the object and its parent.
            // Cb is the byte count and Lpb is the buffer.
            var entryId = oldFolder
                ? new SBinary { Cb = notification.OldIdBytesCount, Lpb = notification.OldId }
                : new SBinary { Cb = notification.EntryIdBytesCount, Lpb = notification.EntryId };

            var parentId = oldFolder
                ? new SBinary { Cb = notification.OldParentIdBytesCount, Lpb = notification.OldParentId }
                : new SBinary { Cb = notification.ParentIdBytesCount, Lpb = notification.ParentId };

            // A zero byte count yields null instead of an EntryId, so the ItemId or FolderId built
            // from it below is null as well.
            var mapiEntryId = entryId.Cb > 0 ? new EntryId(entryId.AsBytes) : null;
            var mapiParentId = parentId.Cb > 0 ? new EntryId(parentId.AsBytes) : null;

            var itemId = mapiEntryId != null ? new ItemId(mapiEntryId.ToString()) : null;
            var folderId = mapiParentId != null ? new FolderId(mapiParentId.ToString()) : null;
            // storeEntryId has ToString called on it with no null check, so callers must always
            // pass a store id.
            var storeId = new StoreId(storeEntryId.ToString());

            // Missing folder or item ids are passed through as null. The fourth argument is always
            // null here.
            ItemUri = new ItemUri(storeId, folderId, itemId, null);
        }

        public ItemUri ItemUri { get; }
    }

    public class OnMessageModifiedArgs
    {
        public OnMessageModifiedArgs(EntryId storeEntryId, ObjectNotification notification)
        {
            // Unlike the deleted case, only the current entry and parent fields are read. There is
            // no choice of Old* fields.
            var entryId = new SBinary { Cb = notification.EntryIdBytesCount, Lpb = notification.EntryId };
            var parentId = new SBinary { Cb = notification.ParentIdBytesCount, Lpb = notification.ParentId };

            var mapiEntryId = entryId.Cb > 0 ? new EntryId(entryId.AsBytes) : null;
            var mapiParentId = parentId.Cb > 0 ? new EntryId(parentId.AsBytes) : null;

            var storeId = new StoreId(storeEntryId.ToString());
            var folderId = mapiParentId != null ? new FolderId(mapiParentId.ToString()) : null;
            var itemId = mapiEntryId != null ? new ItemId(mapiEntryId.ToString()) : null;
            ItemUri = new ItemUri(storeId, folderId, itemId, null);
        }

        public ItemUri ItemUri { get; }
    }

    public class OnFolderDeletedArgs
    {
        public OnFolderDeletedArgs(EntryId storeEntryId, ObjectNotification notification, bool oldFolder)
        {
            var entryId = oldFolder
                ? new SBinary { Cb = notification.OldIdBytesCount, Lpb = notification.OldId }
                : new SBinary { Cb = notification.EntryIdBytesCount, Lpb = notification.EntryId };

            var parentId = oldFolder
                ? new SBinary { Cb = notification.OldParentIdBytesCount, Lpb = notification.OldParentId }
                : new SBinary { Cb = notification.ParentIdBytesCount, Lpb = notification.ParentId };

            var mapiEntryId = entryId.Cb > 0 ? new EntryId(entryId.AsBytes) : null;
            var mapiParentId = parentId.Cb > 0 ? new EntryId(parentId.AsBytes) : null;

            var folderId = mapiEntryId != null ? new FolderId(mapiEntryId.ToString()) : null;
            var parentFolderId = mapiParentId != null ? new FolderId(mapiParentId.ToString()) : null;
            var storeId = new StoreId(storeEntryId.ToString());

            if (parentFolderId != null)
            {
                // With a known parent, the path is the parent followed by the folder. folderId can
                // still be null here if the entry-id count was zero.
                FolderUri = new FolderUri(storeId, new[] { parentFolderId, folderId }, null, null);
            }
            else
            {
                // Without a parent id, the URI holds only the folder's own id, which may itself be
                // null.
                FolderUri = new FolderUri(storeId, folderId, null, null);
            }
        }

        public FolderUri FolderUri { get; }
    }

    public class OnFolderModifiedArgs
    {
        public OnFolderModifiedArgs(EntryId storeEntryId, ObjectNotification notification, bool oldFolder)
        {
            var parentId = oldFolder
                ? new SBinary { Cb = notification.OldParentIdBytesCount, Lpb = notification.OldParentId }
                : new SBinary { Cb = notification.ParentIdBytesCount, Lpb = notification.ParentId };

            // Only the parent id is read, so the resulting FolderUri names the parent of the
            // modified folder, not the folder's own entry id.
            var mapiParentId = parentId.Cb > 0 ? new EntryId(parentId.AsBytes) : null;

            var folderId = mapiParentId != null ? new FolderId(mapiParentId.ToString()) : null;
            var storeId = new StoreId(storeEntryId.ToString());

            FolderUri = new FolderUri(storeId, folderId, null, null);
        }

        public FolderUri FolderUri { get; }
    }
}
