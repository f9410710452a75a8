using System.IO;

namespace Priritia.Common.Library
{
    /// <summary>
    /// Read stream over a temporary file; the file is deleted when the stream is disposed.
    /// </summary>
    public class TempFileStream : FileStream
    {
        private readonly string m_path;

        public TempFileStream(string path)
            : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
        {
            m_path = path;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            File.Delete(m_path);
        }
    }
}
