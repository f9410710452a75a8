// Stand-in for Outlook's MAPI subsystem: the MAPI session that NameSpace.MAPIOBJECT hands out (created
// by type name, as COM activation would), with its message-stores table, over the stand-in mailbox.
using System;
using System.Linq;
using System.Text;
using NetOffice.OutlookApi.Model;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed;
using Priritia.Utils.ShellContextMenu.Interop;

namespace MapiStub
{
    /// <summary>
    /// MAPI session over the stand-in mailbox: the stores table, opening a store by entry id and
    /// comparing entry ids. Other calls answer MAPI_E_NO_SUPPORT.
    /// </summary>
    public class MapiSession : IMapiSession
    {
        internal const HResult NoSupport = unchecked((HResult)0x80040102);
        internal const HResult NotFound = unchecked((HResult)0x8004010F);

        private readonly Mailbox m_box = Mailbox.Current;

        public HResult GetMsgStoresTable(uint ulFlags, out IMapiTable lppTable)
        {
            lppTable = new StoresTable(m_box);
            return HResult.Ok;
        }

        public HResult OpenMsgStore(IntPtr ulUiParam, uint cbEntryID, byte[] lpEntryID, IntPtr lpInterface, uint ulFlags, out IMsgStore lppMdb)
        {
            // ulFlags and lpInterface are ignored in this stub, while MAPI honours flags such as
            // MDB_WRITE; a store is matched on the bytes of its entry id alone.
            StoreNode store = m_box.Stores.FirstOrDefault(s => NativeBlock.EntryId(s.Id).SequenceEqual(lpEntryID));
            lppMdb = store == null ? null : new MsgStore(m_box, store);
            return store == null ? NotFound : HResult.Ok;
        }

        public HResult CompareEntryIDs(uint cbEntryID1, byte[] lpEntryID1, uint cbEntryID2, byte[] lpEntryID2, uint ulFlags, out uint lpulResult)
        {
            // This stub compares the bytes and ignores ulFlags, whereas MAPI asks the store
            // provider, which can judge two different entry ids, such as a short-term and a
            // long-term one, to name the same object.
            lpulResult = lpEntryID1.SequenceEqual(lpEntryID2) ? 1u : 0u;
            return HResult.Ok;
        }

        public HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError) => Unsupported(out lppMapiError);

        public HResult OpenAddressBook(IntPtr ulUiParam, IntPtr lpInterface, uint ulFlags, out IntPtr lppAdrBook) => Unsupported(out lppAdrBook);

        public HResult OpenProfileSection(IntPtr lpUid, IntPtr lpInterface, uint ulFlags, out IntPtr lppProfSect) => Unsupported(out lppProfSect);

        public HResult GetStatusTable(uint ulFlags, out IntPtr lppTable) => Unsupported(out lppTable);

        public HResult OpenEntry(uint cbEntryID, IntPtr lpEntryID, IntPtr lpInterface, uint ulFlags, out uint lpulObjType, out IntPtr lppUnk)
        {
            lpulObjType = 0;
            return Unsupported(out lppUnk);
        }

        internal static HResult Unsupported(out IntPtr result)
        {
            result = IntPtr.Zero;
            return NoSupport;
        }
    }

    /// <summary>
    /// The message-stores table: one row per store of the mailbox, with the columns set by
    /// SetColumns (PR_DISPLAY_NAME, PR_ENTRYID, PR_DEFAULT_STORE; others come as PT_ERROR
    /// MAPI_E_NOT_FOUND), read from a cursor moved by SeekRow and QueryRows.
    /// </summary>
    internal sealed class StoresTable : IMapiTable
    {
        private readonly Mailbox m_box;
        private uint[] m_columns = { 0x3001001F, 0x0FFF0102, 0x3400000B };
        private int m_position;

        public StoresTable(Mailbox box)
        {
            m_box = box;
        }

        /// <summary>The columns are a counted tag array: the count, then the tags.</summary>
        public HResult SetColumns(uint[] lpPropTagArray, uint ulFlags)
        {
            m_columns = lpPropTagArray.Skip(1).Take((int)lpPropTagArray[0]).ToArray();
            return HResult.Ok;
        }

        public HResult SeekRow(int bkOrigin, int lRowCount, out IntPtr lplRowsSought)
        {
            // Origin 0 is the beginning, 1 is the current row, and any other value counts as the
            // end in this stub; MAPI also accepts bookmarks from CreateBookmark, which this stub
            // does not support.
            int start = bkOrigin == 0 ? 0 : bkOrigin == 1 ? m_position : m_box.Stores.Count;
            m_position = Math.Max(0, Math.Min(m_box.Stores.Count, start + lRowCount));
            lplRowsSought = new IntPtr(m_position - start);
            return HResult.Ok;
        }

        public HResult GetRowCount(uint ulFlags, out uint lpulCount)
        {
            lpulCount = (uint)m_box.Stores.Count;
            return HResult.Ok;
        }

        /// <summary>
        /// The next rows as an SRowSet (cRows, then SRow {ulAdrEntryPad, cValues, lpProps}), each
        /// SPropValue {ulPropTag, dwAlignPad, Value} pointing into the same block.
        /// </summary>
        public HResult QueryRows(int lRowCount, uint ulFlags, out IntPtr lppRows)
        {
            // In MAPI a negative lRowCount reads backwards from the cursor, but Take yields no
            // rows for it here, so the cursor stays where it is.
            var rows = m_box.Stores.Skip(m_position).Take(lRowCount).ToList();
            m_position += rows.Count;
            int[] binary = NativeBlock.Layout(out int binarySize, 4, NativeBlock.P);
            int[] prop = NativeBlock.Layout(out int propSize, 4, 4, Math.Max(8, binarySize));
            int[] row = NativeBlock.Layout(out int rowSize, 4, 4, NativeBlock.P);
            int[] rowSet = NativeBlock.Layout(out _, 4, rowSize);
            var block = new NativeBlock();
            int rowSetAt = block.Reserve(rowSet[1] + rows.Count * rowSize);
            block.Int(rowSetAt, rows.Count);
            for (int r = 0; r < rows.Count; r++)
            {
                int rowAt = rowSetAt + rowSet[1] + r * rowSize;
                int propsAt = block.Reserve(m_columns.Length * propSize);
                block.Int(rowAt + row[1], m_columns.Length);
                block.Pointer(rowAt + row[2], propsAt);
                for (int c = 0; c < m_columns.Length; c++)
                {
                    int at = propsAt + c * propSize;
                    int value = at + prop[2];
                    uint tag = m_columns[c];
                    object data = Column(rows[r], tag);
                    if (data == null)
                    {
                        // PT_ERROR with MAPI_E_NOT_FOUND in Value.err.
                        tag = tag & 0xFFFF0000 | 0x000A;
                        block.Int(value, (int)MapiSession.NotFound);
                    }
                    else if (data is bool flag)
                    {
                        block.Short(value, (short)(flag ? 1 : 0));
                    }
                    else if (data is byte[] bytes)
                    {
                        block.Bytes(bytes, value + binary[0], value + binary[1]);
                    }
                    else
                    {
                        block.Pointer(value, block.Bytes((tag & 0xFFFF) == 0x001F ? Encoding.Unicode.GetBytes(data + "\0") : Encoding.Default.GetBytes(data + "\0")));
                    }
                    block.Int(at + prop[0], (int)tag);
                }
            }
            lppRows = block.Build();
            return HResult.Ok;
        }

        public HResult Advise(uint ulEventMask, IMapiAdviseSink pAdviseSink, out uint lpulConnection)
        {
            // The stores of the stand-in mailbox do not change, so no table notification is sent.
            lpulConnection = 1;
            // Every Advise returns connection 1 in this stub, whereas MAPI gives each registration
            // its own number.
            return HResult.Ok;
        }

        public HResult Unadvise(uint ulConnection) => HResult.Ok;

        public HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError) => MapiSession.Unsupported(out lppMapiError);

        public HResult GetStatus(IntPtr lpulTableStatus, IntPtr lpulTableType) => MapiSession.NoSupport;

        public HResult QueryColumns(uint ulFlags, IntPtr lpPropTagArray) => MapiSession.NoSupport;

        public HResult SeekRowApprox(uint ulNumerator, uint ulDenominator) => MapiSession.NoSupport;

        public HResult QueryPosition(IntPtr lpulRow, IntPtr lpulNumerator, IntPtr lpulDenominator) => MapiSession.NoSupport;

        public HResult FindRow(IntPtr lpRestriction, uint bkOrigin, uint ulFlags) => MapiSession.NoSupport;

        public HResult Restrict(IntPtr lpRestriction, uint ulFlags) => MapiSession.NoSupport;

        public HResult CreateBookmark(IntPtr lpbkPosition) => MapiSession.NoSupport;

        public HResult FreeBookmark(IntPtr bkPosition) => MapiSession.NoSupport;

        public HResult SortTable(IntPtr lpSortCriteria, int ulFlags) => MapiSession.NoSupport;

        public HResult QuerySortOrder(IntPtr lppSortCriteria) => MapiSession.NoSupport;

        public HResult Abort() => MapiSession.NoSupport;

        public HResult ExpandRow(uint cbInstanceKey, IntPtr pbInstanceKey, uint ulRowCount, uint ulFlags, IntPtr lppRows, IntPtr lpulMoreRows) => MapiSession.NoSupport;

        public HResult CollapseRow(uint cbInstanceKey, IntPtr pbInstanceKey, uint ulFlags, IntPtr lpulRowCount) => MapiSession.NoSupport;

        public HResult WaitForCompletion(uint ulFlags, uint ulTimeout, IntPtr lpulTableStatus) => MapiSession.NoSupport;

        public HResult GetCollapseState(uint ulFlags, uint cbInstanceKey, IntPtr lpbInstanceKey, IntPtr lpcbCollapseState, IntPtr lppbCollapseState) => MapiSession.NoSupport;

        public HResult SetCollapseState(uint ulFlags, uint cbCollapseState, IntPtr pbCollapseState, IntPtr lpbkLocation) => MapiSession.NoSupport;

        /// <summary>The store's value of the column, or null when the store has none.</summary>
        private object Column(StoreNode store, uint tag)
        {
            switch (tag >> 16)
            {
                case 0x3001: return store["name"];
                case 0x0FFF: return NativeBlock.EntryId(store.Id);
                case 0x3400: return store == m_box.DefaultStore;
            }
            return null;
        }
    }
}
