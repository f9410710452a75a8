/*
 * Imports a COM interface, called through IUnknown, that stores named values and reads them back
 * by position: GetCount gives the size, and GetName and GetValue give the pair at an index.
 */
namespace Interop.GalvoviaShared
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("3DC84212-79E5-4F8C-8053-16A58EA7DA17"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyList
    {
        /// <summary>
        /// UnmanagedType.Struct sends the object as a VARIANT, and the name goes as a BSTR.
        /// </summary>
        void Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, MarshalAs(UnmanagedType.Struct)] object Value);
        int GetCount();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetName([In] int Index);
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetValue([In] int Index);
    }
}
