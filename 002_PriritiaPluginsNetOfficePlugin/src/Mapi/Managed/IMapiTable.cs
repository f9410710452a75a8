using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Priritia.Utils.ShellContextMenu.Interop;
using NetOffice;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>   
    /// SupportByVersionAttribute Outlook, 12,14,15
    /// </summary>
    [
    SupportByVersion("Outlook", 12, 14, 15), 
    Guid("00020301-0000-0000-c000-000000000046")
    ]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMapiTable
    {
        #region Methods
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult GetLastError(int hResult, uint ulFlags, out IntPtr lppMapiError);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult Advise(uint ulEventMask , [In, MarshalAs(UnmanagedType.Interface)]IMapiAdviseSink pAdviseSink , out uint lpulConnection);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult Unadvise(uint ulConnection);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult GetStatus(IntPtr lpulTableStatus, IntPtr lpulTableType);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult SetColumns([MarshalAs(UnmanagedType.LPArray)]uint[] lpPropTagArray , uint ulFlags);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult QueryColumns(uint ulFlags , IntPtr lpPropTagArray);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult GetRowCount(uint ulFlags , out uint lpulCount);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult SeekRow(int bkOrigin , int lRowCount , out IntPtr lplRowsSought);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult SeekRowApprox(uint ulNumerator , uint ulDenominator);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult QueryPosition(IntPtr lpulRow , IntPtr lpulNumerator , IntPtr lpulDenominator);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult FindRow(IntPtr lpRestriction , uint bkOrigin , uint ulFlags);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult Restrict(IntPtr lpRestriction , uint ulFlags);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult CreateBookmark(IntPtr lpbkPosition);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult FreeBookmark(IntPtr bkPosition);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult SortTable(IntPtr lpSortCriteria , int ulFlags);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult QuerySortOrder(IntPtr lppSortCriteria);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult QueryRows(int lRowCount , uint ulFlags , out IntPtr lppRows);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult Abort();
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult ExpandRow(uint cbInstanceKey , IntPtr pbInstanceKey , uint ulRowCount , uint ulFlags , IntPtr lppRows , 
        IntPtr lpulMoreRows);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult CollapseRow(uint cbInstanceKey , IntPtr pbInstanceKey , uint ulFlags , IntPtr lpulRowCount);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult WaitForCompletion(uint ulFlags , uint ulTimeout , IntPtr lpulTableStatus);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult GetCollapseState(uint ulFlags , uint cbInstanceKey , IntPtr lpbInstanceKey , IntPtr lpcbCollapseState , 
        IntPtr lppbCollapseState);
        
        /// <summary>   
        /// SupportByVersionAttribute Outlook, 12,14,15
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig), SupportByVersion("Outlook", 12, 14, 15)]     
        HResult SetCollapseState(uint ulFlags , uint cbCollapseState , IntPtr pbCollapseState , IntPtr lpbkLocation);
	
		#endregion
	}
}
