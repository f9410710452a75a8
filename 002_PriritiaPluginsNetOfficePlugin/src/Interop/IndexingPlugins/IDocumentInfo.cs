/*
 * Describes a document through COM properties, each with a getter and a setter: content type,
 * date, hash and a volatile-sub-documents flag. The two strings cross as BSTRs.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("909A5A30-5E00-4609-B5C7-70D6BB259529"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocumentInfo
    {
        string ContentType { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        DateTime Date { get; [param: In] set; }
        string Hash { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        bool VolatileSubDocuments { get; [param: In] set; }
    }
}
