/*
 * Stores one byte payload as a binary registry value under a fixed key path and value name. Store
 * and Clear go through the registry helper without naming a hive, while Restore reads from the
 * CurrentUser hive.
 */
using System;

namespace ElvaVio.Common
{
    public sealed class RegistryDataStore : IDataStore
    {
        private string registryValueName;
        private string registryKeyPath;

        public RegistryDataStore(string registryKeyPath, string registryValueName)
        {
            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentNullException("registryKeyPath", "The Registry key path cannot be null or empty.");
            }

            this.registryKeyPath = registryKeyPath;
            // A null name becomes an empty string, which in the registry addresses the key's
            // default value.
            this.registryValueName = registryValueName ?? string.Empty;
        }

        public void Store(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("The data must not be null or empty.", "data");
            }

            RegistryUtility.SetValue(this.registryKeyPath, this.registryValueName, data, Microsoft.Win32.RegistryValueKind.Binary);
        }

        public byte[] Restore()
        {
            // The "as" cast gives null both when the value is missing and when it exists but is
            // not binary, so callers cannot tell these cases apart.
            return RegistryUtility.GetValue(this.registryKeyPath, this.registryValueName, null, Microsoft.Win32.RegistryHive.CurrentUser) as byte[];
        }

        public void Clear()
        {
            RegistryUtility.DeleteValue(this.registryKeyPath, this.registryValueName);
        }
    }
}
