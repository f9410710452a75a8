/*
 * Overlays every property value form at offset 0, like a C union. The struct is as large as its
 * largest member, and writing one field changes how every other field reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Union of the possible values held by a property.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PropValue
    {
        [FieldOffset(0)]
        public short I;

        [FieldOffset(0)]
        public int L;

        [FieldOffset(0)]
        public uint Ul;

        [FieldOffset(0)]
        public float Flt;

        [FieldOffset(0)]
        public double Dbl;

        [FieldOffset(0)]
        public ushort B;

        [FieldOffset(0)]
        public double At;

        [FieldOffset(0)]
        public IntPtr LpszA;

        /// <summary>
        /// Which field is valid follows the type in the tag's low 16 bits: PrDisplayName 0x3001001F
        /// ends in 0x001F, PtUnicode, so LpszW applies.
        /// </summary>
        [FieldOffset(0)]
        public IntPtr LpszW;

        [FieldOffset(0)]
        public IntPtr Lpguid;

        [FieldOffset(0)]
        public ulong Li;

        [FieldOffset(0)]
        public SBinary Bin;
    }
}
