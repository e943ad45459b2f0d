/*
 * Static helpers used while report part content is applied to a spreadsheet: they read report
 * options from a document, find the report part at a cell, pick a report date the calendar
 * accepts, push cell values to the grid presenter, and guard edits that overlap a report
 * hierarchy. The UpdateGridSurface overloads all delegate to the four-argument worksheet version.
 * Both ConditionallyPromptAndRemoveHierarchy overloads find the active sheet's
 * ReportSheetDefinition and run DoesLocationInsersectHierarchy. When that rule fails, they show an
 * OK/Cancel prompt and remove the hierarchy if the user confirms. They return false only when the
 * user cancels that prompt.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.Reporting.DataAdapter;

    internal static class ApplyReportPartContentHelper
    {
        /// <summary>
        /// Returns the document definition's AreDatesRelativeByDefault option, or false when there
        /// is no definition or it has no Options.
        /// </summary>
        public static bool AreDatesRelativeByDefault(Document document, DateTime reportDate)
        {
            var result = false;

            // reportDate only feeds this fallback definition, which is used only when document is
            // null.
            ReportDocumentDefinition reportDefinition = new ReportDocumentDefinition() { ReportDate = reportDate };
            if (document != null)
            {
                reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            }

            // If GetDefinition returns null or the definition has no Options, the result stays
            // false.
            if (reportDefinition?.Options != null)
            {
                result = reportDefinition.Options.AreDatesRelativeByDefault;
            }

            return result;
        }

        /// <summary>
        /// Turns the location into a row and column, then rebuilds a book-qualified location with
        /// the sheet id, so the definition lookup is keyed on book, sheet, row and column.
        /// </summary>
        public static ReportPart GetPart(string bookName, Sheet sheet, Location location, SheetDefinition<ReportPart> definition)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", "bookName");
            }

            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            // location is not checked here, unlike the other arguments.
            var address = LocationHelper.GetCellAddress(location);

            return definition.GetPart(LocationHelper.GetLocation(bookName, sheet.Id, address.Row, address.Column));
        }

        /// <summary>
        /// Reads the active workbook's report definition and passes its ReportDate to the calendar
        /// manager for adjustment. For example, with no definition or no date, DateTime.Today is
        /// passed.
        /// </summary>
        public static DateTime GetValidReportDate(DocumentManager documentManager, DataSession dataSession, ISpreadsheetApplicationClient applicationClient)
        {
            if (documentManager == null)
            {
                throw new ArgumentNullException("documentManager");
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException("dataSession");
            }

            if (applicationClient == null)
            {
                throw new ArgumentNullException("applicationClient");
            }

            var definition = documentManager.GetReportDocumentDefinition(applicationClient.GetActiveWorkbookClient());
            var targetDate = definition?.ReportDate ?? DateTime.Today;

            return dataSession.CalendarManager.GetValidReportDate(targetDate);
        }

        /// <summary>
        /// A group count of 0 turns off bolding, and the empty element sequence still passes the
        /// non-null check on elements.
        /// </summary>
        public static void UpdateGridSurface(IWorksheetClient worksheetClient, CellValueItemCollection collection)
        {
            UpdateGridSurface(worksheetClient, 0, collection, Enumerable.Empty<ApplyResultInfo>());
        }

        /// <summary>
        /// Checks the workbook, then hands its active worksheet to the main overload, which checks
        /// that worksheet.
        /// </summary>
        public static void UpdateGridSurface(int groupElementCount, CellValueItemCollection collection, IEnumerable<ApplyResultInfo> elements, IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            UpdateGridSurface(workbookClient.GetActiveWorksheetClient(), groupElementCount, collection, elements);
        }

        public static void UpdateGridSurface(IWorksheetClient worksheetClient, int groupElementCount, CellValueItemCollection collection, IEnumerable<ApplyResultInfo> elements)
        {
            // A null or empty collection returns before the other arguments are checked, so null
            // elements or a null worksheet are not reported in that case.
            if (collection == null || collection.Count == 0)
            {
                return;
            }

            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            var presenter = worksheetClient.GetExcelGridPresenter();
            presenter.Update(collection, false);

            // Bolding happens only when groupElementCount is positive, and only elements with a
            // non-empty GroupName add a cell. For example, with a count of 2 and two elements
            // whose GroupName is "A" and null, only the first element's cell is bolded.
            if (groupElementCount > 0)
            {
                // cells is a lazy query, so Any and BoldCells each enumerate elements again.
                var cells = elements.Where(x => !string.IsNullOrEmpty(x.GroupName)).Select(x => LocationHelper.GetCellAddress(x.Location));

                if (cells.Any())
                {
                    presenter.BoldCells(cells);
                }
            }
        }

        /// <summary>
        /// Prompts whenever any of the locations intersects a hierarchy. locationManager is not
        /// checked here, so a null value throws from DoesLocationInsersectHierarchy. A null
        /// document leads to a null definition, which is passed on to the rule.
        /// </summary>
        public static bool ConditionallyPromptAndRemoveHierarchy(
            IWorksheetClient worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<ILocationInfo> locations,
            ILocationManager locationManager,
            Document document)
        {
            var result = true;

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (dialogClient == null)
            {
                throw new ArgumentNullException("dialogClient");
            }

            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException("reportHierarchyService");
            }

            var sheetId = worksheetClient?.GetSheetId() ?? Guid.Empty;
            var sheet = document?.GetSheet(sheetId);
            var definition = sheet?.GetDefinition<ReportSheetDefinition>();

            var outcome = DoesLocationInsersectHierarchy(definition, reportHierarchyService, locations, locationManager);

            // If the user confirms, the hierarchy is removed and true is returned. If the user
            // cancels, nothing is removed and false is returned.
            if (!outcome.IsValid)
            {
                if (dialogClient.GetOkCancelInput(outcome.ErrorMessage))
                {
                    reportHierarchyService.RemoveHierarchy(document, sheet, locations);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Like the overload above, but it prompts only when the report part at locationInfo
        /// contains any of the given identities. An intersection with no such part or content is
        /// ignored, and true is returned.
        /// </summary>
        public static bool ConditionallyPromptAndRemoveHierarchy(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            ILocationInfo locationInfo,
            Document document,
            IEnumerable<ReportElementIdentity> identities,
            DataInstance dataInstance)
        {
            var result = true;

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (dialogClient == null)
            {
                throw new ArgumentNullException("dialogClient");
            }

            if (locationInfo == null)
            {
                throw new ArgumentNullException("locationInfo");
            }

            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException("reportHierarchyService");
            }

            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            var sheetId = worksheetClient?.GetSheetId() ?? Guid.Empty;
            var sheet = document?.GetSheet(sheetId);
            var definition = sheet?.GetDefinition<ReportSheetDefinition>();

            var outcome = DoesLocationInsersectHierarchy(definition, reportHierarchyService, new[] { locationInfo }, workbookClient.LocationManager);

            if (!outcome.IsValid)
            {
                // Builds the same book, sheet and cell key that GetPart uses, with the workbook's
                // FullName as the book name.
                var location = LocationHelper.GetLocation(workbookClient.FullName, sheet.Id, locationInfo);
                var existingPart = definition.GetPart(location);

                // When no part exists at the location, the ?? false makes the test false, so there
                // is no prompt and the result stays true.
                if (existingPart?.ContainsElements(dataInstance, identities, ReportElementFilterOptions.AllEnabled) ?? false)
                {
                    if (dialogClient.GetOkCancelInput(outcome.ErrorMessage))
                    {
                        reportHierarchyService.RemoveHierarchy(document, sheet, new[] { locationInfo });
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps LocationsIntersectHierarchyRule with the hierarchy-removal message.
        /// reportSheetDefinition is passed through unchecked. An invalid RuleResult carries the
        /// ErrorMessage that the callers show as prompt text.
        /// </summary>
        public static RuleResult DoesLocationInsersectHierarchy(
            ReportSheetDefinition reportSheetDefinition,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<ILocationInfo> locations,
            ILocationManager locationManager)
        {
            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException("reportHierarchyService");
            }

            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            return new LocationsIntersectHierarchyRule(locations, locationManager, reportSheetDefinition, reportHierarchyService, Strings.RemoveHierarchyMessage).IsValid();
        }
    }
}
