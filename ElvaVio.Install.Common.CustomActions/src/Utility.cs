/*
 * Helpers shared by the custom action classes: the directory holding this assembly at run time, a
 * wrapper that turns any exception from an action into a logged Failure, and extraction of a
 * Binary table entry to a file.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class Utility
    {
        public static string InstallationPath
        {
            get
            {
                // Assembly.Location is the path of the loaded assembly file, so files extracted
                // here land beside it.
                return Path.GetDirectoryName(typeof(Utility).Assembly.Location);
            }
        }

        /// <summary>
        /// Null arguments throw before the try block, so they are not converted into Failure.
        /// </summary>
        public static ActionResult TryCustomAction(Session session, Func<ActionResult> action)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            try
            {
                return action.Invoke();
            }
            catch (Exception ex)
            {
                session.Log("Custom action failed with an exception: " + ex.ToString());
                return ActionResult.Failure;
            }
        }

        public static bool ExtractBinary(Database database, string name, string outputPath)
        {
            if (database == null) { throw new ArgumentNullException(nameof(database)); }
            if (string.IsNullOrEmpty(name)) { throw new ArgumentException("Value can't be null or empty.", nameof(name)); }
            if (string.IsNullOrEmpty(outputPath)) { throw new ArgumentException("Value can't be null or empty.", nameof(outputPath)); }
            if (database.IsClosed) { throw new ArgumentException("The database must already be open."); }


            try
            {
                using (var view = database.OpenView("select `Data` from `Binary` where `Name` = ?"))
                {
                    if (view == null)
                    {
                        return false;
                    }

                    // The name is bound to the ? parameter rather than placed in the query text.
                    using (var parameters = new Record(name))
                    {
                        view.Execute(parameters);
                    }
                    using (var record = view.Fetch())
                    {
                        // GetStream with a path writes column 1's data to that file.
                        record.GetStream(1, outputPath);
                    }
                    return true;
                }
            }
            catch (InstallerException)
            {
                // Only InstallerException becomes false; other exceptions propagate to the caller.
                return false;
            }
        }
    }
}
