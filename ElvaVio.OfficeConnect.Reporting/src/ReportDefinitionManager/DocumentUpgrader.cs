/*
 * Runs upgrade tasks discovered through MEF directory catalogs against either a workbook container
 * or a report document, gathering their messages into one UpgradeResults. Each public entry point
 * returns an empty result when the target already reports the latest version. Otherwise it builds
 * a catalog from a folder named in app settings, composes the exported tasks, keeps those whose
 * AppliesToVersion is at or above the target's current version, and runs them in ascending order.
 * It then calls UpdateVersion on the target. The two document overloads differ only in the task
 * interface and in the Update call they hand to the shared generic method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public static class DocumentUpgrader
    {
        private const int
            NoTaskUpgradeVersion = 15; // No upgrade task was needed in version 15. Latest version that does not have upgrade tasks.

        /// <summary>
        /// Fallback folder used when the app setting for a task folder is missing or empty.
        /// </summary>
        private const string DefaultUpgradeTaskFolder = "UpgradeTasks";

        /// <summary>
        /// Runs the container tasks in version order and sets WasUpgraded once any task has run,
        /// even when that task yields no messages.
        /// </summary>
        public static UpgradeResults UpgradeDocumentContainer (IWorkbookClient workbookClient,
            Document document)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException ("workbookClient");
            }

            var results = new UpgradeResults();

            // Returning here also skips UpdateVersion, so an up-to-date workbook is left
            // untouched.
            if (workbookClient.IsLatestVersion)
            {
                return results;
            }

            // The container is disposed before the catalog, and every task is created and run
            // inside both using blocks.
            using (ComposablePartCatalog catalog = GetDocumentContainerCatalog())
            {
                using (var container = new CompositionContainer (catalog))
                {
                    IEnumerable<Lazy<IDocumentContainerUpgradeTask>> updateTasks =
                        container.GetExports<IDocumentContainerUpgradeTask>();

                    // Filtering uses the version alone, not the revision. Example: with current
                    // version 12 and tasks for 10, 12 and 14, task 12 runs and then task 14.
                    foreach (Lazy<IDocumentContainerUpgradeTask> task in
                        updateTasks.Where (
                                t => t.Value.AppliesToVersion >= workbookClient.CurrentVersion)
                            .OrderBy (t => t.Value.AppliesToVersion))
                    {
                        // Each task's result sequence is fully enumerated here, so a lazily
                        // yielded Update runs its work at this point.
                        foreach (UpgradeResult result in task.Value.Update (workbookClient, document))
                        {
                            results.Add (result);
                        }
                        results.WasUpgraded = true;
                    }
                }
            }

            // This runs even when no task matched. An exception from a task skips it, so the
            // stored version stays unchanged.
            workbookClient.UpdateVersion();

            return results;
        }

        public static UpgradeResults UpgradeDocument (DataSession dataSession,
            IReportDocument documentData)
        {
            if (documentData == null)
            {
                throw new ArgumentNullException ("documentData");
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException ("dataSession");
            }

            // The lambda captures documentData and dataSession, so the generic method only
            // supplies each task instance.
            return UpgradeDocument<ILegacyDocumentUpgradeTask> (documentData,
                (task) => task.Update (documentData, dataSession));
        }

        public static UpgradeResults UpgradeDocument (DataSession dataSession,
            IUpgradeDocument upgradeDocument)
        {
            if (upgradeDocument == null)
            {
                throw new ArgumentNullException ("upgradeDocument");
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException ("dataSession");
            }

            // Same flow as the legacy overload, but it selects tasks exported as
            // IDocumentUpgradeTask.
            return UpgradeDocument<IDocumentUpgradeTask> (upgradeDocument,
                (task) => task.Update (upgradeDocument, dataSession));
        }

        /// <summary>
        /// The shared routine behind both document overloads. It reads CurrentVersion and
        /// CurrentRevision from the document and relies on the caller to run the task through the
        /// supplied delegate.
        /// </summary>
        private static UpgradeResults UpgradeDocument<T> (IVersionedDocument document,
            Func<T, IEnumerable<UpgradeResult>> executeUpgradeTask)
            where T : IUpgradeTaskVersion
        {
            var results = new UpgradeResults();

            if (document.IsLatestVersion)
            {
                return results;
            }

            int lastAppliedVersion = document.CurrentVersion;

            using (ComposablePartCatalog catalog = GetDocumentCatalog())
            {
                using (var container = new CompositionContainer (catalog))
                {
                    // A task for a later version always qualifies. A task for the current version
                    // qualifies if it has no revision or its revision is at least the document's.
                    // Example: with a document at 12 revision 3, tasks (11,-) and (12,2) are
                    // dropped, while (12,-), (12,3) and (13,1) are kept and run in that order,
                    // because a null revision sorts before any number.
                    IOrderedEnumerable<Lazy<T>> updateTasks = container.GetExports<T>()
                        .Where (t => t.Value.AppliesToVersion >= document.CurrentVersion)
                        .Where (
                            t =>
                                t.Value.AppliesToVersion != document.CurrentVersion ||
                                (!t.Value.AppliesToRevision.HasValue ||
                                 t.Value.AppliesToRevision.Value >= document.CurrentRevision))
                        .OrderBy (t => t.Value.AppliesToVersion)
                        .ThenBy (t => t.Value.AppliesToRevision);

                    foreach (Lazy<T> task in updateTasks)
                    {
                        // Invoke calls the overload's lambda, which passes the task's Update the
                        // document and data session.
                        foreach (UpgradeResult result in executeUpgradeTask.Invoke (task.Value))
                        {
                            results.Add (result);
                        }

                        lastAppliedVersion = task.Value.AppliesToVersion + 1;
                        results.WasUpgraded = true;
                    }

                    if (lastAppliedVersion <= NoTaskUpgradeVersion)
                    {
                        //Not all documents with version <=v15 go through an upgrade task, send to latest version
                        lastAppliedVersion = 16;
                    }
                }
            }

            // As in the container path, this runs even when no task qualified and is skipped if a
            // task throws.
            document.UpdateVersion();

            return results;
        }

        private static ComposablePartCatalog GetDocumentContainerCatalog()
        {
            return GetCatalog ("DocumentContainerTasksFolder");
        }

        private static ComposablePartCatalog GetDocumentCatalog()
        {
            return GetCatalog ("DocumentTasksFolder");
        }

        /// <summary>
        /// The caller owns the returned catalog and disposes it. A null or empty setting value
        /// falls back to DefaultUpgradeTaskFolder.
        /// </summary>
        private static ComposablePartCatalog GetCatalog(string folderKey)
        {
            string folder = ConfigurationManager.AppSettings.Get (folderKey);
            string folderValue = !string.IsNullOrEmpty (folder) ? folder : DefaultUpgradeTaskFolder;
            return new DirectoryCatalog (folderValue);
        }
    }
}
