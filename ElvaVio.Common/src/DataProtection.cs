/*
 * Encrypts and decrypts byte arrays and UTF-8 strings with Windows DPAPI in CurrentUser scope and
 * no extra entropy, so only code running as the same Windows user can reverse a value. Protect and
 * Unprotect log a CryptographicException and return null, while the string helpers let it
 * propagate. The helpers treat null and empty differently: EncryptString("") returns null, and
 * DecryptToString(null) returns an empty string, so that pair round-trips.
 */
using System.Security.Cryptography;
using System.Text;

namespace ElvaVio.Common
{
    public static class DataProtection
    {
        public static byte[] Protect(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                // A null entropy argument means the current user's DPAPI key alone decides whether
                // Unprotect succeeds.
                return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException ex)
            {
                Logger.LogException(ex, "Data was not encrypted. An error occurred.");

                return null;
            }
        }

        public static byte[] Unprotect(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException ex)
            {
                Logger.LogException(ex, "Data was not decrypted. An error occurred.");

                return null;
            }
        }

        public static string DecryptToString(byte[] encryptedData)
        {
            if (encryptedData == null || encryptedData.Length == 0)
            {
                return string.Empty;
            }

            // Unlike Unprotect, this call is not wrapped, so a CryptographicException reaches the
            // caller instead of yielding null.
            var data = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
            
            return Encoding.UTF8.GetString(data);
        }

        public static byte[] EncryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var data = Encoding.UTF8.GetBytes(value);

            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }
    }
}
