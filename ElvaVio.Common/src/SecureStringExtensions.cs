/*
 * Copies a SecureString into an ordinary managed string through a temporary unmanaged Unicode
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ElvaVio.Common
{
    public static class SecureStringExtensions
    {
        public static string ConvertToUnsecureString(this SecureString secureString)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException("secureString");
            }

            var unmanagedString = IntPtr.Zero;

            string unsecureString;

            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                unsecureString = Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // The buffer is zeroed and freed even if the copy throws. Only the returned
                // managed string keeps the plain text.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }

            return unsecureString;
        }
    }
}
