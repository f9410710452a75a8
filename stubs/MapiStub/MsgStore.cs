// Stand-in for Outlook's MAPI subsystem: a message store of the stand-in mailbox, which sends each change
// of the mailbox (item added, modified, moved, deleted; folder added, deleted) to its advise sinks as native
// NOTIFICATION arrays holding OBJECT_NOTIFICATIONs, as MAPI does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.OutlookApi.Model;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed;
using Priritia.Utils.ShellContextMenu.Interop;

namespace MapiStub
{
    /// <summary>
    /// Message store: Advise and Unadvise on the whole store; the other calls answer
    /// MAPI_E_NO_SUPPORT. Notifications are sent on the thread that changes the mailbox, one
    /// NOTIFICATION per change, freed once the sink returns.
    /// </summary>
    internal sealed class MsgStore : IMsgStore
    {
        private const int MapiFolder = 3;
        private const int MapiMessage = 5;

        private static readonly Dictionary<string, int> EventTypes = new Dictionary<string, int>
        {
            { MailboxChange.Created, 0x04 }, { MailboxChange.Deleted, 0x08 }, { MailboxChange.Modified, 0x10 }, { MailboxChange.Moved, 0x20 }
        };

        private readonly Mailbox m_box;
        private readonly StoreNode m_store;
        private readonly Dictionary<uint, KeyValuePair<uint, IMapiAdviseSink>> m_sinks = new Dictionary<uint, KeyValuePair<uint, IMapiAdviseSink>>();
        private uint m_lastConnection;

        public MsgStore(Mailbox box, StoreNode store)
        {
            m_box = box;
            m_store = store;
        }

        public HResult Advise(uint cbEntryID, IntPtr lpEntryID, uint ulEventMask, IMapiAdviseSink lpAdviseSink, out uint lpulConnection)
        {
            lock (m_sinks)
            {
                if (m_sinks.Count == 0)
                {
                    m_box.Changed += OnChanged;
                }
                lpulConnection = ++m_lastConnection;
                m_sinks[lpulConnection] = new KeyValuePair<uint, IMapiAdviseSink>(ulEventMask, lpAdviseSink);
            }
            return HResult.Ok;
        }

        public HResult Unadvise(uint ulConnection)
        {
            lock (m_sinks)
            {
                if (!m_sinks.Remove(ulConnection))
                {
                    return MapiSession.NotFound;
                }
                if (m_sinks.Count == 0)
                {
                    m_box.Changed -= OnChanged;
                }
            }
            return HResult.Ok;
        }

        /// <summary>
        /// Sends the change to each sink that asked for its event type: a NOTIFICATION {ulEventType,
        /// ulAlignPad, union info} whose OBJECT_NOTIFICATION {cbEntryID, lpEntryID, ulObjType,
        /// cbParentID, lpParentID, cbOldID, lpOldID, cbOldParentID, lpOldParentID, lpPropTagArray}
        /// points at the entry ids in the same block.
        /// </summary>
        private void OnChanged(MailboxChange change)
        {
            int eventType = EventTypes[change.Kind];
            List<IMapiAdviseSink> sinks;
            lock (m_sinks)
            {
                sinks = m_sinks.Values.Where(s => change.Store == m_store && (s.Key & eventType) != 0).Select(s => s.Value).ToList();
            }
            foreach (IMapiAdviseSink sink in sinks)
            {
                int p = NativeBlock.P;
                int[] obj = NativeBlock.Layout(out int objectSize, 4, p, 4, 4, p, 4, p, 4, p, p);
                // TABLE_NOTIFICATION {ulTableEvent, hResult, propIndex, propPrior, row}, the largest
                // member of the union with OBJECT_NOTIFICATION.
                NativeBlock.Layout(out int binarySize, 4, p);
                NativeBlock.Layout(out int propSize, 4, 4, Math.Max(8, binarySize));
                NativeBlock.Layout(out int rowSize, 4, 4, p);
                NativeBlock.Layout(out int tableSize, 4, 4, propSize, propSize, rowSize);
                int[] notification = NativeBlock.Layout(out int notificationSize, 4, 4, Math.Max(objectSize, tableSize));

                var block = new NativeBlock();
                int at = block.Reserve(notificationSize);
                block.Int(at, eventType);
                int info = at + notification[2];
                block.Int(info + obj[2], change.IsFolder ? MapiFolder : MapiMessage);
                // The count fields of the entry, parent, old and old parent ids; each pointer follows its count.
                int[] counts = { 0, 3, 5, 7 };
                string[] ids = { change.Id, change.ParentId, change.OldId, change.OldParentId };
                for (int i = 0; i < ids.Length; i++)
                {
                    if (ids[i] != null)
                    {
                        block.Bytes(NativeBlock.EntryId(ids[i]), info + obj[counts[i]], info + obj[counts[i] + 1]);
                    }
                }

                IntPtr buffer = block.Build();
                try
                {
                    sink.OnNotify(1, buffer);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        public HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError) => MapiSession.Unsupported(out lppMapiError);

        public HResult SaveChanges(uint ulFlags) => MapiSession.NoSupport;

        public HResult GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray)
        {
            lpcValues = 0;
            return MapiSession.Unsupported(out lppPropArray);
        }

        public HResult GetPropList(uint ulFlags, out IntPtr lppPropTagArray) => MapiSession.Unsupported(out lppPropTagArray);

        public HResult OpenProperty(uint ulPropTag, IntPtr lpiid, uint ulInterfaceOptions, uint ulFlags, out IntPtr lppUnk) => MapiSession.Unsupported(out lppUnk);

        public HResult SetProps(uint cValues, IntPtr lpPropArray, out IntPtr lppProblems) => MapiSession.Unsupported(out lppProblems);

        public HResult DeleteProps(IntPtr lpPropTagArray, out IntPtr lppProblems) => MapiSession.Unsupported(out lppProblems);

        public HResult CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr lpExcludeProps, IntPtr ulUiParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems) => MapiSession.Unsupported(out lppProblems);

        public HResult CopyProps(IntPtr lpIncludeProps, IntPtr ulUiParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems) => MapiSession.Unsupported(out lppProblems);

        public HResult GetNamesFromIDs(IntPtr lppPropTags, IntPtr lpPropSetGuid, uint ulFlags, out uint lpcPropNames, out IntPtr lpppPropNames)
        {
            lpcPropNames = 0;
            return MapiSession.Unsupported(out lpppPropNames);
        }

        public HResult GetIDsFromNames(uint cPropNames, IntPtr lppPropNames, uint ulFlags, out IntPtr lppPropTags) => MapiSession.Unsupported(out lppPropTags);
    }
}
