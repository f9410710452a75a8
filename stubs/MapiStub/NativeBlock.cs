// Stand-in for Outlook's MAPI subsystem: the native memory its calls hand out (row sets, notifications),
// laid out as a C compiler lays out the MAPI structures, in one block as MAPIAllocateBuffer/More give it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MapiStub
{
    /// <summary>
    /// One block of native memory holding MAPI structures together with the data they point to, so
    /// that one MAPIFreeBuffer frees it all. Space is reserved first, then Build allocates the block
    /// (malloc under Mono, as the mapi32 mapping to free expects) and writes the values.
    /// </summary>
    internal sealed class NativeBlock
    {
        /// <summary>Size of a native pointer.</summary>
        public static readonly int P = IntPtr.Size;

        private readonly List<Action<IntPtr>> m_writes = new List<Action<IntPtr>>();
        private int m_size;

        /// <summary>
        /// Offsets of the fields of a C structure with fields of these sizes, each at its natural
        /// alignment, and the structure's size (padded to its largest alignment). A field's alignment
        /// is the largest power of two, at most 8, that divides its size, which holds for the
        /// MAPI structures built here (ULONG 4, pointer 4/8, SPropValue 16/24, SRow 12/16).
        /// </summary>
        public static int[] Layout(out int size, params int[] fields)
        {
            var offsets = new int[fields.Length];
            int offset = 0, largest = 1;
            for (int i = 0; i < fields.Length; i++)
            {
                int align = Math.Min(fields[i] & -fields[i], 8);
                largest = Math.Max(largest, align);
                offsets[i] = offset = Align(offset, align);
                offset += fields[i];
            }
            size = Align(offset, largest);
            return offsets;
        }

        /// <summary>Reserves size bytes at the given alignment and returns their offset.</summary>
        public int Reserve(int size, int align = 8)
        {
            int offset = Align(m_size, align);
            m_size = offset + size;
            return offset;
        }

        public void Int(int offset, int value)
        {
            m_writes.Add(block => Marshal.WriteInt32(block + offset, value));
        }

        public void Short(int offset, short value)
        {
            m_writes.Add(block => Marshal.WriteInt16(block + offset, value));
        }

        /// <summary>Writes at offset a pointer to the given offset in the block.</summary>
        public void Pointer(int offset, int target)
        {
            m_writes.Add(block => Marshal.WriteIntPtr(block + offset, block + target));
        }

        /// <summary>Copies the bytes into the block; with count and pointer offsets, writes a counted pointer to them (cb, lpb).</summary>
        public int Bytes(byte[] data, int countOffset = -1, int pointerOffset = -1)
        {
            int at = Reserve(data.Length, 1);
            m_writes.Add(block => Marshal.Copy(data, 0, block + at, data.Length));
            if (countOffset >= 0)
            {
                Int(countOffset, data.Length);
                Pointer(pointerOffset, at);
            }
            return at;
        }

        /// <summary>Allocates the block, zeroed, and writes the values into it.</summary>
        public IntPtr Build()
        {
            IntPtr block = Marshal.AllocHGlobal(Math.Max(m_size, 1));
            Marshal.Copy(new byte[m_size], 0, block, m_size);
            m_writes.ForEach(write => write(block));
            return block;
        }

        /// <summary>The bytes of a hex entry id, as Outlook shows EntryID and StoreID.</summary>
        public static byte[] EntryId(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static int Align(int offset, int align)
        {
            return (offset + align - 1) / align * align;
        }
    }
}
