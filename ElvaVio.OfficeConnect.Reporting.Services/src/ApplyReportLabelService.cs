/*
 * Applies a report label to, or removes one from, the given locations in the workbook that was
 * active when the service was built. Apply checks the locations first. A null label removes labels
 * and clears the cell content of every location the removal reports. A non-null label is added or
 * updated. All validation overloads ignore the label and run the same five location and sheet
 * rules, stopping at the first failure. The workbook client and its full name are captured once in
 * the constructor and reused by every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ApplyReportLabelService
        : IApplyReportPartContent<ReportLabel>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        /// <summary>
        /// Fixed at construction, so later calls keep working on this workbook even if another
        /// becomes active.
        /// </summary>
        private readonly IWorkbookClient workbookClient;
        private readonly ApplicationSession applicationSession;
        private readonly string bookName;

        public ApplyReportLabelService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            ApplicationSession applicationSession)
        {
            this.applicationClient = applicationClient 
                ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager
                ?? throw new ArgumentNullException(nameof(documentManager));
            this.applicationSession = applicationSession
                ?? throw new ArgumentNullException(nameof(applicationSession));

            // An active workbook must exist when the service is constructed.
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient();
            this.bookName = this.workbookClient.FullName;
        }

        /// <inheritdoc/>
        public void Apply(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyLabel, bookName);

            var dataSession = applicationSession.GetDataSession(workbookClient.Identity);
            var dataInstance = dataSession.DataInstance;

            // The report date is resolved before validation, though only the add or update branch
            // uses it.
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, 
                dataSession, applicationClient);

            // The label is passed but not used; the outcome depends only on the locations and the
            // workbook's state.
            if (!this.CanApply(locations, dataToApply))
            {
                return;
            }

            int dataAdapterId = dataInstance.DataAdapterId;
            // A null label means remove the labels at these locations.
            if (dataToApply == null)
            {
                var document = documentManager.GetDocument(workbookClient);
                // With no document there is nothing to remove, so Apply returns.
                if (document is null)
                {
                    return;
                }
                var removeAction =
                    new RemoveReportLabelAction(documentManager, document,
                                                this.workbookClient.LocationManager, locations);
                removeAction.Execute();

                // Content is cleared only for the locations the remove action reports, and the
                // clear step is skipped when that list is empty.
                if (removeAction.RemovedContentLocations.Any())
                {
                    ClearContentHelper.ClearContent(applicationClient, this.workbookClient,
                                                     document,
                                                     removeAction.RemovedContentLocations,
                                                     this.documentManager);
                }
            }
            else
            {
                ReversibleAction action = new AddOrUpdateLabelAction(documentManager, this.workbookClient,
                                                    reportDate, dataAdapterId, dataToApply,
                                                    locations);
                action.Execute();
            }
            
            TimingEventSource.Log.EventCompleted(EventType.ApplyLabel, bookName);
        }

        /// <inheritdoc/>
        public bool CanApply(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            // dataToApply is ignored, so every CanApply, IsApplyAllowed and Validate overload
            // gives the same result for the same locations.
            return this.ValidateInternal(locations).IsValid;
        }

        /// <inheritdoc/>
        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return this.CanApply(locations, null);
        }

        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return CanApply(locations, dataToApply);
        }

        /// <inheritdoc/>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return this.ValidateInternal(locations);
        }

        /// <inheritdoc/>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return this.Validate(locations, null);
        }

        private IEnumerable<IBusinessRule> RetrieveRules(IEnumerable<ILocationInfo> locations)
        {
            // Order matters because ValidateInternal returns the first failing rule's result.
            var businessRules = new List<IBusinessRule>()
                {
                    new LocationSelectionRule(locations),
                    new MultipleSheetSelectionRule(workbookClient.CountOfSheetsSelected),
                    new LocationTypeValidationRule(locations),
                    new RowColumnCellSelectionRule(locations),
                    new ApplyCompatibilityRule(locations, 
                        this.documentManager.GetDocument(workbookClient), false)
                };
            return businessRules;
        }

        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations)
        {
            TimingEventSource.Log.SubEventStarted(EventType.ApplyLabel, EventType.PreApplyProcessing,
                                                  this.bookName);

            foreach (IBusinessRule businessRule in
                this.RetrieveRules(locations))
            {
                var result = businessRule.IsValid();
                if (!result.IsValid)
                {
                    // Returns at the first failure, before the PreApplyProcessing completion event
                    // below is logged.
                    return result;
                }
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyLabel, EventType.PreApplyProcessing,
                                                    this.bookName);
            // A passing result always carries an empty error message.
            return new RuleResult() { IsValid = true, ErrorMessage = String.Empty };
        }
    }
}
