using Microsoft.Win32;

namespace Priritia.Common.Library.System.Registry
{
    /// <summary>
    /// Read access to one registry hive in one registry view.
    /// </summary>
    public interface IRegistryManager
    {
        /// <summary>
        /// The view (32-bit or 64-bit) the keys are read from.
        /// </summary>
        RegistryView RegistryView { get; }

        /// <summary>
        /// Whether the key exists and opens with the given access.
        /// </summary>
        bool KeyExists(string key, bool writable);

        /// <summary>
        /// The value as text, or defaultValue when the key or the value is missing.
        /// </summary>
        string ReadString(string key, string value, string defaultValue);

        /// <summary>
        /// The names of the key's subkeys; empty when the key is missing.
        /// </summary>
        string[] GetSubKeyNames(string key, bool writable);
    }
}
