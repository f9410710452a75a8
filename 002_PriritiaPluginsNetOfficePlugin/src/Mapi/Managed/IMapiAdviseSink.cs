/*
 * Declares a seek-origin enumeration and the COM-imported MAPI advise sink interface, whose one
 * callback receives a notification count and a raw pointer to the notifications.
 */
using System;
using System.Runtime.InteropServices;
using Priritia.Utils.ShellContextMenu.Interop;
using NetOffice;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
	#region Enumerations

	/// <summary>Enumerates seek origins.</summary>
	public enum BookMark
	{
		Beginning = 0,
		Current = 1,
		End = 2,
	} ;

	#endregion

	/// <summary>MAPI advise sink interface.</summary>
	[ComImport]
	[SupportByVersionAttribute("Outlook", 12, 14, 15)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(false)]
	[Guid("00020302-0000-0000-C000-000000000046")]
	public interface IMapiAdviseSink
	{
		/// <summary>
		/// PreserveSig makes the HResult come back as the return value instead of being turned into
		/// an exception.
		/// </summary>
		[PreserveSig]
		[SupportByVersionAttribute("Outlook", 12, 14, 15)]
		HResult OnNotify(UInt32 cNotify, IntPtr lpNotifications);
	}
}
