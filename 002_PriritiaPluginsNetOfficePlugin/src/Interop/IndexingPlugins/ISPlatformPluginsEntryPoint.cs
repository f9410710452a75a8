/*
 * COM interface, called through IUnknown, that hands back IDocumentInfo and IPropertyList
 * instances as interface pointers, so callers get these objects from the host.
 */
namespace Interop.IndexingPlugins
{
    using Interop.GalvoviaShared;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("4F32B399-DF7B-471E-A514-5D1CA5706576"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISPlatformPluginsEntryPoint
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IDocumentInfo CreateDocumentInfo();
        [return: MarshalAs(UnmanagedType.Interface)]
        IPropertyList CreatePropertyList();
    }
}
