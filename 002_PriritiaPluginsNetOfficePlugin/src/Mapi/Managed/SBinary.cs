using System;
using System.Runtime.InteropServices;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Counted binary value (MAPI SBinary), such as an entry id inside a notification.
    /// </summary>
    public struct SBinary
    {
        /// <summary>
        /// Count of bytes at Lpb.
        /// </summary>
        public uint Cb;

        /// <summary>
        /// Pointer to the bytes.
        /// </summary>
        public IntPtr Lpb;

        /// <summary>
        /// Copies the bytes into managed memory, so they outlive the native buffer.
        /// </summary>
        public byte[] AsBytes
        {
            get
            {
                var bytes = new byte[Cb];
                if (Cb > 0)
                {
                    Marshal.Copy(Lpb, bytes, 0, (int) Cb);
                }
                return bytes;
            }
        }
    }
}
