using System;
using System.Runtime.InteropServices;
using Priritia.Utils.ShellContextMenu.Interop;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// MAPI message store interface. The IMAPIProp methods come first so that Advise and Unadvise
    /// sit at their vtable slots; the later IMsgStore methods are not used and not declared.
    /// </summary>
    [Guid("00020306-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsgStore
    {
        [PreserveSig] HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError);
        [PreserveSig] HResult SaveChanges(uint ulFlags);
        [PreserveSig] HResult GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
        [PreserveSig] HResult GetPropList(uint ulFlags, out IntPtr lppPropTagArray);
        [PreserveSig] HResult OpenProperty(uint ulPropTag, IntPtr lpiid, uint ulInterfaceOptions, uint ulFlags, out IntPtr lppUnk);
        [PreserveSig] HResult SetProps(uint cValues, IntPtr lpPropArray, out IntPtr lppProblems);
        [PreserveSig] HResult DeleteProps(IntPtr lpPropTagArray, out IntPtr lppProblems);
        [PreserveSig] HResult CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr lpExcludeProps, IntPtr ulUiParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig] HResult CopyProps(IntPtr lpIncludeProps, IntPtr ulUiParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig] HResult GetNamesFromIDs(IntPtr lppPropTags, IntPtr lpPropSetGuid, uint ulFlags, out uint lpcPropNames, out IntPtr lpppPropNames);
        [PreserveSig] HResult GetIDsFromNames(uint cPropNames, IntPtr lppPropNames, uint ulFlags, out IntPtr lppPropTags);

        /// <summary>
        /// Registers the sink for the events in ulEventMask on the entry (the whole store when
        /// lpEntryID is null).
        /// </summary>
        [PreserveSig] HResult Advise(uint cbEntryID, IntPtr lpEntryID, uint ulEventMask, [In, MarshalAs(UnmanagedType.Interface)] IMapiAdviseSink lpAdviseSink, out uint lpulConnection);

        /// <summary>
        /// Ends the advisory connection made by Advise.
        /// </summary>
        [PreserveSig] HResult Unadvise(uint ulConnection);
    }
}
