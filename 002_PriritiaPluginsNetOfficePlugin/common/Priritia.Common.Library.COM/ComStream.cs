/*
 * Adapts a managed Stream to the COM IStream interface, so native code can read, write, seek and
 * size it. Each call forwards to the wrapped stream. Counts and positions go back through the
 * optional out pointers, which are written only when non-zero. Revert, region locking and Clone
 * throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Priritia.Common.Library.COM
{
    /// <summary>
    /// Exposes a managed stream as a COM IStream. Disposing it disposes the stream.
    /// </summary>
    public class ComStream : IStream, IDisposable
    {
        /// <summary>
        /// Type code that Stat reports, marking the object as a stream rather than a storage.
        /// </summary>
        private const int StreamType = 2;
        private readonly Stream m_stream;

        public ComStream(Stream stream)
        {
            m_stream = stream;
        }

        public static ComStream Wrap(Stream stream)
        {
            return new ComStream(stream);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0;
            int count;
            // A managed Read may return fewer bytes than asked before the end, so it is repeated.
            while (read < cb && (count = m_stream.Read(pv, read, cb - read)) > 0)
                read += count;

            // The total falls short of cb only when the stream has reached its end.
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            m_stream.Write(pv, 0, cb);
            // cb is reported as written because Stream.Write either writes every byte or throws.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM origins 0, 1 and 2 (set, current, end) match SeekOrigin Begin, Current and
            // End, so a plain cast maps them.
            long position = m_stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            m_stream.SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            // Copies in 80 KB chunks, each read capped by what is left of cb: cb 100000 reads
            // 81920 bytes and then 18080. The copy stops early at the end of the stream, and both
            // counts report the bytes actually copied.
            var buffer = new byte[81920];
            long copied = 0;
            int count;
            while (copied < cb && (count = m_stream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - copied))) > 0)
            {
                pstm.Write(buffer, count, IntPtr.Zero);
                copied += count;
            }

            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, copied);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, copied);
        }

        public void Commit(int grfCommitFlags)
        {
            m_stream.Flush();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the type and size are filled; the name and times stay at their defaults
            // whatever grfStatFlag asks.
            pstatstg = new STATSTG { type = StreamType, cbSize = m_stream.Length };
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            m_stream.Dispose();
        }
    }
}
