// Stand-in for WMI (System.Management): answers "SELECT <properties> FROM Win32_Process" from /proc.
// Mono's System.Management throws NotImplementedException.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// One WMI object: its selected properties by name.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => this.properties[propertyName];
    }

    /// <summary>
    /// The objects a query returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => this.objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs a WQL query over the Win32_Process class, read from /proc.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string[] selected;

        public ManagementObjectSearcher(string queryString)
        {
            // Only a SELECT of named properties from Win32_Process, with no WHERE clause, gets
            // through; anything else throws NotSupportedException in this stub, while the real
            // searcher accepts WQL over any WMI class.
            var query = Regex.Match(queryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+Win32_Process\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new NotSupportedException("Only queries on Win32_Process are answered: " + queryString);
            }

            this.selected = query.Groups[1].Value.Split(',').Select(name => name.Trim()).ToArray();
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                uint processId;
                if (!uint.TryParse(Path.GetFileName(directory), out processId))
                {
                    continue;
                }

                var all = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "ProcessId", processId },
                    { "ExecutablePath", ReadOrNull(() => ReadLink(directory + "/exe")) },
                    { "CommandLine", ReadOrNull(() => File.ReadAllText(directory + "/cmdline").TrimEnd('\0').Replace('\0', ' ')) },
                };
                // Only ProcessId, ExecutablePath and CommandLine exist here, so any other name, or
                // *, throws KeyNotFoundException; WMI offers every Win32_Process property, and *
                // selects them all.
                objects.Add(new ManagementObject(this.selected.ToDictionary(name => name, name => all[name], StringComparer.OrdinalIgnoreCase)));
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            var length = readlink(path, buffer, buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Reads a value of a process that may have exited or belong to another user: null then, as WMI answers.
        /// </summary>
        private static string ReadOrNull(Func<string> read)
        {
            try
            {
                return read();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
