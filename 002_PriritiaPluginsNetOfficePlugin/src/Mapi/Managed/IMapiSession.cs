using System;
using System.Runtime.InteropServices;
using Priritia.Utils.ShellContextMenu.Interop;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// MAPI session interface, as Outlook hands it out through NameSpace.MAPIOBJECT. Declared up to
    /// CompareEntryIDs, the last method used; the order follows the vtable.
    /// </summary>
    [Guid("00020300-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMapiSession
    {
        [PreserveSig] HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError);

        /// <summary>
        /// Opens the table of the profile's message stores.
        /// </summary>
        [PreserveSig] HResult GetMsgStoresTable(uint ulFlags, [MarshalAs(UnmanagedType.Interface)] out IMapiTable lppTable);

        /// <summary>
        /// Opens the message store with the given entry id.
        /// </summary>
        [PreserveSig] HResult OpenMsgStore(IntPtr ulUiParam, uint cbEntryID, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] lpEntryID, IntPtr lpInterface, uint ulFlags, [MarshalAs(UnmanagedType.Interface)] out IMsgStore lppMdb);

        [PreserveSig] HResult OpenAddressBook(IntPtr ulUiParam, IntPtr lpInterface, uint ulFlags, out IntPtr lppAdrBook);
        [PreserveSig] HResult OpenProfileSection(IntPtr lpUid, IntPtr lpInterface, uint ulFlags, out IntPtr lppProfSect);
        [PreserveSig] HResult GetStatusTable(uint ulFlags, out IntPtr lppTable);
        [PreserveSig] HResult OpenEntry(uint cbEntryID, IntPtr lpEntryID, IntPtr lpInterface, uint ulFlags, out uint lpulObjType, out IntPtr lppUnk);

        /// <summary>
        /// Sets lpulResult to 1 when both entry ids name the same object.
        /// </summary>
        [PreserveSig] HResult CompareEntryIDs(uint cbEntryID1, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] lpEntryID1, uint cbEntryID2, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] lpEntryID2, uint ulFlags, out uint lpulResult);
    }
}
