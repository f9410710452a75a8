/*
 * Declares the COM contract through which the host drives an extractor. The host hands over
 * plug-in settings as a property list. It asks for one document to be written in a chosen output
 * type to a stream and a property list. It also asks which formats a sub-document offers.
 */
namespace Interop.IndexingPlugins
{
    using Interop.GalvoviaShared;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Extractor the host creates from an extractor descriptor. Member order fixes the vtable
    /// slots, so don't reorder. Content types and formats cross as BSTRs; the callback crosses
    /// as IUnknown.
    /// </summary>
    [ComImport, Guid("2AE33834-7FB1-47C3-AF5A-634ABF2777D7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocumentExtractor
    {
        /// <summary>
        /// The settings arrive as the host's own property list interface.
        /// </summary>
        void SetConfig([In, MarshalAs(UnmanagedType.Interface)] IPropertyList PluginConfig);
        /// <summary>
        /// InputContent crosses as a VARIANT, so it reaches managed code as whatever object the
        /// variant holds. Results go to the stream and property list rather than a return value.
        /// </summary>
        void ExtractData([In, MarshalAs(UnmanagedType.BStr)] string DocumentUri,
                         [In, MarshalAs(UnmanagedType.BStr)] string InputContentType,
                         [In, MarshalAs(UnmanagedType.BStr)] string InputContentFormat,
                         [In, MarshalAs(UnmanagedType.Struct)] object InputContent,
                         [In, MarshalAs(UnmanagedType.BStr)] string OutputContentType,
                         [In, MarshalAs(UnmanagedType.Interface)] IStream OutputContentStream,
                         [In, MarshalAs(UnmanagedType.Interface)] IPropertyList OutputProperties,
                         [In, MarshalAs(UnmanagedType.IUnknown)] object Callback,
                         [In] ExtractionFlags ExtractionFlags,
                         [In] int ExtractionSize);
        /// <summary>
        /// The formats return as a SAFEARRAY of BSTRs, marshalled to a string array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        string[] GetSubDocumentContentFormats([In, MarshalAs(UnmanagedType.BStr)] string SubDocumentId,
                                              [In, MarshalAs(UnmanagedType.BStr)] string ParentContentFormat,
                                              [In, MarshalAs(UnmanagedType.Struct)] object ParentContent);
    }
}
