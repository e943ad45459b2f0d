using System;
using System.IO;
using System.IO.IsolatedStorage;
using Jalvono.MAX.Common.Data;
using ElvaVio.Common;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Wrapper around the isolated stroage interface.
    /// </summary>
    public sealed class IsolatedStorageWrapper
    {
        private IsolatedStorageWrapper()
        {
        }

        /// <summary>
        /// Writes binary data to a file in isolated storage.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="data">The data.</param>
        public static void WriteBinaryData(string filename, object data)
        {
            // Failures are logged and swallowed, so callers get no sign that a write failed. The
            // store is per user and per assembly, and FileMode.Create replaces an existing file.
            IsolatedStorageFile isoStore = null;
            IsolatedStorageFileStream isoStream = null;

            try
            {
                isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                isoStream = new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, isoStore);
                Utilities.BinarySerializeObjectToFile(isoStream, data);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                if (isoStream != null)
                {
                    isoStream.Close();
                }

                if (isoStore != null)
                {
                    isoStore.Close();
                }
            }
        }

        /// <summary>
        /// Reads binary data from a file in isolated storage.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>A typed object read from the specified file</returns>
        public static object ReadBinaryData(string filename)
        {
            // Unlike the write, failures propagate, for example when the file does not exist on
            // open.
            IsolatedStorageFile isoStore = null;
            IsolatedStorageFileStream isoStream = null;

            try
            {
                isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                isoStream = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, isoStore);
                return Utilities.BinaryDeserializeObjectFromFile(isoStream);
            }
            finally
            {
                if (isoStream != null)
                {
                    isoStream.Close();
                }

                if (isoStore != null)
                {
                    isoStore.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a file from isolated storage.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public static void DeleteFile(string filename)
        {
            // Errors from the delete propagate to the caller; the store is closed either way.
            IsolatedStorageFile isoStore = null;
            try
            {
                isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                isoStore.DeleteFile(filename);
            }
            finally
            {
                if (isoStore != null)
                {
                    isoStore.Close();
                }
            }
        }
    }
}
