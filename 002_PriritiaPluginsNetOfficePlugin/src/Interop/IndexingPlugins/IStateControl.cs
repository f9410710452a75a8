namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The host's control of one request's state. The plug-in receives it but calls none of its
    /// members.
    /// </summary>
    [ComImport, Guid("E489FBAE-BAEC-441E-A6DD-FB518EC21C5B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStateControl
    {
    }
}
