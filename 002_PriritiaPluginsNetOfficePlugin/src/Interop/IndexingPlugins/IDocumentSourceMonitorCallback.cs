/*
 * COM callback that receives removal and modification notices. Each notice carries a
 * MonitoringElementType saying whether the URI names a source or a document, and the URI as a
 * BSTR.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("13999FC9-E142-4D69-8A4B-2744418FFB1D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocumentSourceMonitorCallback
    {
        void OnElementRemoved([In] MonitoringElementType ElementType, [In, MarshalAs(UnmanagedType.BStr)] string URI);
        void OnElementModified([In] MonitoringElementType ElementType, [In, MarshalAs(UnmanagedType.BStr)] string URI);
    }
}
