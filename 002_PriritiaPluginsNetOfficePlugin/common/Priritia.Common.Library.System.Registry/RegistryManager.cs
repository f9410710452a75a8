/*
 * Maps a BaseKeys value to a hive and a registry view once. It then opens a fresh base key for
 * every read, so no handle is held between calls. A missing key makes Open return null, and each
 * public method turns that into false, the default value or an empty array.
 */
using Microsoft.Win32;

namespace Priritia.Common.Library.System.Registry
{
    /// <summary>
    /// Registry access to the current-user or local-machine hive with an explicit 32-bit or
    /// 64-bit view.
    /// </summary>
    public class RegistryManager : IRegistryManager
    {
        public enum BaseKeys
        {
            CurrentUser32,
            CurrentUser64,
            LocalMachine32,
            LocalMachine64
        }

        private readonly RegistryHive m_hive;

        public RegistryManager(BaseKeys baseKey)
        {
            // Both CurrentUser values pick the current-user hive; both LocalMachine values pick
            // the local-machine hive.
            bool currentUser = baseKey == BaseKeys.CurrentUser32 || baseKey == BaseKeys.CurrentUser64;
            m_hive = currentUser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
            // The values ending in 32 select the 32-bit view, and the other two select the 64-bit
            // one.
            RegistryView = baseKey == BaseKeys.CurrentUser32 || baseKey == BaseKeys.LocalMachine32
                ? RegistryView.Registry32
                : RegistryView.Registry64;
        }

        public RegistryView RegistryView { get; }

        public bool KeyExists(string key, bool writable)
        {
            using (RegistryKey registryKey = Open(key, writable))
            {
                return registryKey != null;
            }
        }

        public string ReadString(string key, string value, string defaultValue)
        {
            using (RegistryKey registryKey = Open(key, false))
            {
                return registryKey?.GetValue(value)?.ToString() ?? defaultValue;
            }
        }

        public string[] GetSubKeyNames(string key, bool writable)
        {
            using (RegistryKey registryKey = Open(key, writable))
            {
                return registryKey?.GetSubKeyNames() ?? new string[0];
            }
        }

        private RegistryKey Open(string key, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(m_hive, RegistryView))
            {
                // The base key is disposed on return, but the opened subkey stays valid on its
                // own; each caller disposes it.
                return baseKey.OpenSubKey(key, writable);
            }
        }
    }
}
