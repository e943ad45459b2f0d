/*
 * Holds the shlwapi AssocQueryString import for reading file association strings, with its two
 * success return codes.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ElvaVio.OfficeConnect.Common
{
    internal static class NativeMethods
    {
        public const uint S_OK = 0;
        public const uint S_FALSE = 1;

        /// <summary>
        /// pcchOut passes the buffer capacity in characters and comes back with the length.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        public static extern uint AssocQueryString(uint flags, AssociationString assocStr,
            string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In, Out] ref uint pcchOut);
    }
}
