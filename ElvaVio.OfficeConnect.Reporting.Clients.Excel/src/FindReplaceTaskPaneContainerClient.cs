/*
 * Provides a floating find-and-replace pane per Excel workbook. CreateUserControl first requires
 * the workbook to have a data session and a document. Inside ApplicationClient.ExecuteAsBusy it
 * then builds a find/replace service and an element tree for that document and wraps them in a
 * FindReplaceViewModel. The view model is stored in ViewModels under the workbook identity. The
 * pane is forced to float at a fixed DPI-scaled size and cannot be re-docked. Showing it centres
 * it and focuses the find control; hiding it removes the pane. Hiding and disposal both drop the
 * view model from ViewModels.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class FindReplaceTaskPaneContainerClient :
        TaskPaneContainerClient<FindReplaceViewModel, ISpreadsheetApplicationClient>
    {
        /// <summary>
        /// These sizes are unscaled. At a scale factor of 1.25, the pane becomes (int)687.5 = 687
        /// wide and 625 high.
        /// </summary>
        private const float FindReplaceTaskPaneWidth = 550f;
        private const float FindReplaceTaskPaneHeight = 500f;

        /// <summary>
        /// A single tree manager, created in the constructor, is reused for every pane this
        /// instance creates.
        /// </summary>
        private readonly ElementsTreeManager elementsTreeManager;
        private readonly ApplicationSession applicationSession;
        /// <summary>
        /// This is set through SetApplicationViewModel and read each time a pane is created, to
        /// decide whether component dates appear in the tree.
        /// </summary>
        private IApplicationViewModel applicationViewModel;

        public FindReplaceTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes,
            ApplicationSession applicationSession) :
            base(applicationClient, customTaskPanes)
        {
            elementsTreeManager = new ElementsTreeManager();
            this.applicationSession = applicationSession ??
                                      throw new ArgumentNullException(nameof(applicationSession));
        }

        public override string Title => Properties.Resources.FindReplaceTaskPaneName;

        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException("applicationViewModel");
        }

        /// <summary>
        /// Both lookups run before the busy section starts. A workbook without a data session, or
        /// whose document id is not found in DocumentManager, fails with InvalidOperationException.
        /// </summary>
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            var workbookClient = containerClient as IWorkbookClient;
            if (workbookClient == null)
            {
                throw new ArgumentException(FormattableString.Invariant($"Value must be of type {typeof (IWorkbookClient)}"),
                    nameof(containerClient));
            }

            DataSession dataSession = applicationSession.GetDataSession(containerClient.Identity);
            if (dataSession == null)
            {
                throw new InvalidOperationException("Find/replace dialog expects a data session.");
            }

            Guid documentId = containerClient.GetDocumentId();
            var document = applicationSession.DocumentManager.GetDocument(documentId);
            if (document == null)
            {
                throw new InvalidOperationException("Find/replace dialog expects a document.");
            }

            // The ExecuteAsBusy callback assigns this variable. The lines after that call use the
            // value it set.
            FindReplaceViewModel viewModel = null;

            ApplicationClient.ExecuteAsBusy(() =>
            {
                // The same result provider is given to both the service and the criteria type
                // updater, so both read results from one data session.
                var reportElementResultProvider = new ReportElementResultProvider(dataSession);

                var findReplaceService = new Services.FindReplaceService(ApplicationClient, workbookClient,
                    new ReplaceUserClient(), dataSession, document, ApplicationClient.LocationProvider,
                    Locations.LocationComparer.Instance, applicationSession.DocumentManager, reportElementResultProvider,
                    new SingleElementPerCoordinateCriteriaTypeUpdater(dataSession.DataInstance, reportElementResultProvider));

                // The definition may be null. In that case the report date falls back to today,
                // which the calendar manager then turns into a valid report date.
                var reportDocumentDefinition = document.GetDefinition<ReportDocumentDefinition>();

                var elementTreeBuildInfo =
                    new ElementTreeBuildInfo(dataSession.GetElements(), dataSession.CalendarManager)
                    {
                        DefaultReportDate = dataSession.CalendarManager.GetValidReportDate(
                            reportDocumentDefinition?.ReportDate ?? DateTime.Today)
                    };

                // Comparing to true treats a missing application view model the same as a missing
                // ComponentDates feature.
                bool includeComponentDates =
                    applicationViewModel?.SupportedFeatures.HasFlag(ProductFeatures.ComponentDates) == true;

                viewModel = new FindReplaceViewModel(this, findReplaceService, workbookClient.DialogClient,
                    workbookClient,
                    GetTree(elementsTreeManager, elementTreeBuildInfo, includeComponentDates), null);
            });

            // The view model is registered under the container identity once the busy work has
            // finished.
            ViewModels[containerClient.Identity] = viewModel;

            return GeneralUtility.SafeDisposableExecute<FindReplaceTaskPaneHostControl>(
                hostControl => { hostControl.Dock = DockStyle.Fill; },
                () => new FindReplaceTaskPaneHostControl(viewModel));
        }

        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            customTaskPane.Control.AccessibleName = customTaskPane.Title;
            // The pane is always floating, whatever was used before.
            customTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating;

            // Ensure users are not able to dock the window again.
            customTaskPane.DockPositionRestrict = Microsoft.Office.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;

            // The fixed width and height are scaled by the control's DPI factor, using a Graphics
            // object that is disposed right away.
            using (System.Drawing.Graphics c = customTaskPane.Control.CreateGraphics())
            {
                float scaleFactor = GraphicsUtility.GetScaleFactor(c);

                customTaskPane.Width = (int)(FindReplaceTaskPaneWidth * scaleFactor);
                customTaskPane.Height = (int)(FindReplaceTaskPaneHeight * scaleFactor);
            }
        }

        /// <summary>
        /// A pane becoming visible is centred and given focus. A pane becoming hidden is removed
        /// through RemoveTaskPane, which also drops its view model.
        /// </summary>
        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            if (customTaskPane.Visible)
            {
                CenterTaskPane(customTaskPane);
                SetInitialFocus(workbookIdentity, customTaskPane);
            }
            else
            {
                RemoveTaskPane(workbookIdentity);
            }
        }

        /// <summary>
        /// Only the ViewModels entry is removed here before the base disposal handling runs. No
        /// cleanup call is made on the view model.
        /// </summary>
        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            ViewModels.Remove(workbookIdentity);
            base.OnTaskPaneControlDisposed(workbookIdentity);
        }

        /// <summary>
        /// The view model entry is removed first, then the base class removes the pane itself.
        /// </summary>
        public override void RemoveTaskPane(Identity containerIdentity)
        {
            ViewModels.Remove(containerIdentity);
            base.RemoveTaskPane(containerIdentity);
        }

        /// <summary>
        /// The tree always contains instances, plus component dates when requested. It is built for
        /// hierarchical selection with its root nodes expanded.
        /// </summary>
        private static ICollection<ITreeItem> GetTree(ITreeManager<ITreeItem> treeManager,
            ElementTreeBuildInfo elementTreeBuildInfo, bool includeComponentDates)
        {
            var elementTreeOptions = new ElementTreeOptions<ITreeItem>
            {
                TreeOptions = includeComponentDates
                    ? ElementTreeContentOptions.Instances | ElementTreeContentOptions.ComponentDates
                    : ElementTreeContentOptions.Instances,
                SelectionType = ElementTreeSelectionType.Hierarchy,
                ExpandRootNodes = true
            };

            return treeManager.GetTree(elementTreeBuildInfo, elementTreeOptions);
        }

        /// <summary>
        /// Focus moves to the workbook first. GetNextControl, started from the pane control with
        /// forward set to true, yields the first control in its tab order. That control is expected
        /// to be an ElementHost wrapping a FindReplaceControl. If it is anything else, the focus
        /// call is skipped without error.
        /// </summary>
        private void SetInitialFocus(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            Focus(workbookIdentity);

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            if (customTaskPane.Control != null)
            {
                var elementHost = customTaskPane.Control.GetNextControl(customTaskPane.Control, true) as ElementHost;
                var findReplaceControl = elementHost?.Child as FindReplaceControl;
                findReplaceControl?.SetInitialFocus();
            }
        }
    }
}
