using System.IO;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface
{
    /// <summary>
    /// Methods for working with Excel Temp Directory.
    /// </summary>
    public static class TempDirectoryHelper
    {
        /// <summary>
        /// The folder sits under the per-user local application data folder; GetTempDirectory and
        /// DeleteTempDirectory both resolve the same path.
        /// </summary>
        private const string TempFolder = "Folio_Temp";

        private static string FolioTempDirectory
        {
            get { return Path.Combine(ProductInfo.LocalApplicationDataFolder, TempFolder); }
        }

        /// <summary>
        /// Gets the path for the top level temp folder, creating it when missing.
        /// </summary>
        /// <returns>Path to the temp folder that Excel is going to use to store Nuggets, Archived Folio, Images, temp documents, etc</returns>
        public static string GetTempDirectory()
        {
            string topLevelTempFolder = FolioTempDirectory;
            // Creating only when missing lets every caller share one folder without clearing what
            // earlier calls stored there.
            if (!Directory.Exists(topLevelTempFolder))
                Directory.CreateDirectory(topLevelTempFolder);

            return topLevelTempFolder;
        }

        /// <summary>
        /// Deletes the temp directory with all of its contents.
        /// </summary>
        public static void DeleteTempDirectory()
        {
            // Only IOException is caught and logged; other failures such as a denied access still
            // reach the caller.
            try
            {
                string actualTemp = FolioTempDirectory;
                // Deletion is recursive, so every file below the folder goes with it.
                if (Directory.Exists(actualTemp))
                    Directory.Delete(actualTemp, true);
            }
            catch (IOException e)
            {
                Logger.LogException(e, "Unable to delete the Folio Temp Directory");
            }
        }
    }
}
