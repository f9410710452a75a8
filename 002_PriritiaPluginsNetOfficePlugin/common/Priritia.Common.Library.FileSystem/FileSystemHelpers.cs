using System;
using System.IO;

namespace Priritia.Common.Library.FileSystem
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class FileSystemHelpers
    {
        /// <summary>
        /// Creates an empty file with a unique name, made of the optional prefix, a GUID and the
        /// extension (with its dot), in the given directory.
        /// </summary>
        public static FileInfo CreateTempFile(string directory, string prefix, string extension)
        {
            string path = Path.Combine(directory, (prefix ?? string.Empty) + Guid.NewGuid().ToString("N") + extension);
            File.Create(path).Dispose();
            return new FileInfo(path);
        }
    }
}
