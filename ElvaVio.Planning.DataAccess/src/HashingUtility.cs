/*
 * Turns a user name and an instance code into a repeatable code string, which
 * ElementDatabaseHelper uses as the cache file name. GenerateCodeFromCredential takes the user
 * name from the credential the same way ElementDatabaseHelper does, then calls
 * GenerateCodeFromUserName.
 */
using System;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Common;

namespace ElvaVio.Planning.DataAccess
{
    internal static class HashingUtility
    {
        public static string GenerateCodeFromUserName(string userName, string instanceCode)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentNullException(nameof(instanceCode));
            }

            // Each character of the joined text becomes its character code minus that of '0',
            // keeping their order. For example, '7' gives 7 and 'a' (97) gives 49.
            var bigNumbers = (userName + instanceCode).Select(c => (long)c - '0');
            // Formatting with the invariant culture keeps the code the same on every machine, so
            // the same inputs always find the same file.
            return GeneralUtility.CreateDeterministicUniqueIdentifier(bigNumbers).ToString(CultureInfo.InvariantCulture);
        }

        public static string GenerateCodeFromCredential(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            // Only PlanningTokenCredential and UserCredential are read, and a token credential's
            // user name takes priority.
            var userName = (credential as PlanningTokenCredential)?.UserName ?? (credential as UserCredential)?.UserName;

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException($"Can't get the username form the specified credential.", nameof(credential));
            }

            return HashingUtility.GenerateCodeFromUserName(userName, instanceCode);
        }
    }
}
