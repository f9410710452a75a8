using System;
using System.Runtime.InteropServices;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Entry points of the MAPI library that MAPI objects expect their callers to use, such as
    /// freeing the buffers they return.
    /// </summary>
    public class MapiLibrary
    {
        [DllImport("mapi32.dll", EntryPoint = "MAPIFreeBuffer")]
        private static extern int NativeMapiFreeBuffer(IntPtr lpBuffer);

        /// <summary>
        /// Frees a buffer MAPI allocated, such as the row set of QueryRows. A null buffer is
        /// ignored.
        /// </summary>
        public void MAPIFreeBuffer(IntPtr buffer)
        {
            if (buffer != IntPtr.Zero)
            {
                NativeMapiFreeBuffer(buffer);
            }
        }
    }
}
