using System;
using ElvaVio.Common;
using Microsoft.Win32;
using Xunit;

namespace Common.Tests
{
    public class DataStoreTests
    {
        /// <summary>
        /// Contract shared by every store: round trip, Restore gives null after Clear, and empty or
        /// null data is refused.
        /// </summary>
        private static void AssertStoreRestoreClear(IDataStore store)
        {
            store.Store(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, store.Restore());

            store.Clear();
            Assert.Null(store.Restore());

            Assert.Throws<ArgumentException>(() => store.Store(new byte[0]));
            Assert.Throws<ArgumentException>(() => store.Store(null));
        }

        [Fact]
        public void RegistryDataStore_StoresRestoresAndClearsUnderCurrentUser()
        {
            // A unique key under the current user. The finally block deletes it even when an
            // assertion fails, and false stops the delete from throwing if the key was never
            // created.
            var keyPath = @"Software\ElvaVio\Common.Tests\" + Guid.NewGuid().ToString("N");
            try
            {
                AssertStoreRestoreClear(new RegistryDataStore(keyPath, "Credentials"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void MemoryMappedDataStore_StoresRestoresAndClears_AndRejectsDataAsLargeAsTheMap()
        {
            // The unique name keeps this map apart from any other named map.
            using (var store = new MemoryMappedDataStore("Common.Tests." + Guid.NewGuid().ToString("N"), 16))
            {
                AssertStoreRestoreClear(store);
                // Data as large as the 16-byte map is refused, so at most 15 bytes fit.
                Assert.Throws<ArgumentException>(() => store.Store(new byte[16]));
            }
        }

        [Fact]
        public void RegistryUtility_ReadsTypedValuesAndFallsBackToDefaults()
        {
            var keyPath = @"Software\ElvaVio\Common.Tests\" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.False(RegistryUtility.DoesKeyExist(RegistryHive.CurrentUser, keyPath));
                // A missing value yields the supplied default.
                Assert.Equal(7, RegistryUtility.GetIntValue(keyPath, "Missing", 7));

                RegistryUtility.SetValue(keyPath, "Flag", true, RegistryValueKind.DWord);
                RegistryUtility.SetValue(keyPath, "Timeout", "soon", RegistryValueKind.String);
                RegistryUtility.SetValue(keyPath, "Kind", "Warning", RegistryValueKind.String);
                RegistryUtility.SetValue(keyPath, "BadKind", "Nonsense", RegistryValueKind.String);

                Assert.True(RegistryUtility.DoesKeyExist(RegistryHive.CurrentUser, keyPath));
                Assert.True(RegistryUtility.GetBooleanValue(keyPath, "Flag"));
                // A boolean stored as DWord reads back as 1.
                Assert.Equal(1, RegistryUtility.GetValue(keyPath, "Flag", null));
                // Text that is not a number reads as 0 and does not throw.
                Assert.Equal(0, RegistryUtility.GetIntValue(keyPath, "Timeout"));
                Assert.Equal(ResultMessageType.Warning, RegistryUtility.GetEnumValue(keyPath, "Kind", ResultMessageType.None));
                // Text that names no enum member falls back to the default.
                Assert.Equal(ResultMessageType.None, RegistryUtility.GetEnumValue(keyPath, "BadKind", ResultMessageType.None));

                RegistryUtility.DeleteValue(keyPath, "Flag");
                Assert.False(RegistryUtility.GetBooleanValue(keyPath, "Flag"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void DataProtection_RoundTripsForTheCurrentUser_AndRejectsForeignData()
        {
            var encrypted = DataProtection.EncryptString("s3cret");
            Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("s3cret"), encrypted);
            Assert.Equal("s3cret", DataProtection.DecryptToString(encrypted));

            Assert.Equal(new byte[] { 9, 8, 7 }, DataProtection.Unprotect(DataProtection.Protect(new byte[] { 9, 8, 7 })));
            Assert.Null(DataProtection.Unprotect(new byte[] { 1, 2, 3, 4, 5 }));
            Assert.Equal(string.Empty, DataProtection.DecryptToString(DataProtection.EncryptString(string.Empty)));
        }
    }
}
