/*
 * Creates one copy of a report worksheet for each selected report element, names each copy from
 * the original sheet name and the element name, and limits each copy's criteria to that element.
 * Create checks its inputs and finds the sheet's ReportSheetDefinition in the document. It then
 * runs CreateCopies inside busy and no-screen-update wrappers. For each selected identity,
 * CreateCopies calls CopySheet to copy the worksheet and add it to the document, then
 * ApplyRepeatingReportToCriteria to swap labels and add the element to the copy's criteria. New
 * sheets are told apart by comparing document sheet ids with a set of known ids that grows after
 * each copy. After the loop, a single document-changed notification is raised, and the new sheets
 * may then be refreshed by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Creates Repeating reports
    /// </summary>
    public class RepeatingReportService
    {
        /// <summary>
        /// Excel has a 31 character limit on sheet names.
        /// </summary>
        private const int ExcelSheetCharacterLimit = 31;
        /// <summary>
        /// The session supplies the element tree used for naming and the DataInstance that keys the
        /// criteria element set on each copy.
        /// </summary>
        private readonly DataSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IRefreshRunner refreshRunner;

        /// <summary>
        /// Explicit set of characters that are invalid in sheet names.
        /// </summary>
        private static readonly HashSet<char> invalidCharacters = new HashSet<char>
        {
            '\\', '/', '?', '*', '[', ']', ':'
        };

        /// <summary>
        /// Constructs a new instance of <see cref="RepeatingReportService"/>.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="refreshRunner">Handles refreshing.</param>
        public RepeatingReportService(
            DataSession session,
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IRefreshRunner refreshRunner)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.refreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));
        }

        /// <summary>
        /// Creates repeating reports.
        /// </summary>
        /// <param name="workbookClient">The workbook where the work is being done.</param>
        /// <param name="worksheetClient">The sheet that contains the repeating report definition.</param>
        /// <param name="selectionResult">The result from the selection.</param>
        /// <param name="document">The document to update with new sheets.</param>
        public void Create(IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            RepeatingReportSelectionResult selectionResult,
            Document document)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (selectionResult == null)
            {
                throw new ArgumentNullException(nameof(selectionResult));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // An unsuccessful selection returns quietly before the sheet lookup, so a worksheet
            // missing from the document goes unnoticed in that case.
            if (!selectionResult.IsSuccessful)
            {
                return;
            }

            // We have a worksheet client and document, but the document is where we must store the state.
            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            // A sheet id not found in the document gives a null sheet, and the null-conditional
            // turns that into a null definition; a sheet without a ReportSheetDefinition also
            // gives null, and both cases throw below.
            ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            if (sheetDefinition == null)
            {
                throw new InvalidOperationException("The given document didn't contain a sheet for the given worksheet client.");
            }

            // A null or empty selection returns without copying sheets, raising a document change
            // or refreshing.
            if (selectionResult.IsSuccessful && !selectionResult.SelectedIdentities.IsNullOrEmpty())
            {
                // Assigned inside the wrapper delegates; if it is still null afterwards, the
                // IsNullOrEmpty check below skips the refresh.
                IEnumerable<string> sheetNames = null;

                // Every copy is made while the application is busy and screen updates are off; the
                // refresh runs only after both wrappers have returned.
                this.applicationClient.ExecuteAsBusy(() =>
                    {
                        this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                        {
                            sheetNames = this.CreateCopies(workbookClient, worksheetClient, document, selectionResult);
                        });
                    });

                if (selectionResult.ShouldRefreshReports && !sheetNames.IsNullOrEmpty())
                {
                    // Refreshes by sheet name, so it relies on CopySheet having written the unique
                    // name to both the worksheet and the document sheet.
                    this.refreshRunner.RefreshSheets(workbookClient, sheetNames);
                }
            }
        }

        /// <summary>
        /// Gets the sheet name with the default formatting.
        /// </summary>
        /// <param name="sheetName">The sheet name.</param>
        /// <param name="repeatingElementName">The repeating element name.</param>
        /// <returns>The name of the sheet for this repeating option.</returns>
        public static string GetSheetName(string sheetName, string repeatingElementName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
            }

            if (string.IsNullOrEmpty(repeatingElementName))
            {
                throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
            }

            // The default format "S-E" puts the sheet name, a hyphen, then the element name, so
            // "Sales" and "North" give "Sales-North".
            return GetSheetName(sheetName, repeatingElementName, "S-E");
        }

        /// <summary>
        /// Gets the sheet name with the given formatting.
        /// </summary>
        /// <param name="sheetName">The sheet name.</param>
        /// <param name="repeatingElementName">The repeating element name.</param>
        /// <param name="format">The repeating report name format.</param>
        /// <returns>The name of the sheet for this repeating option.</returns>
        public static string GetSheetName(string sheetName, string repeatingElementName, RepeatingReportNameFormat format)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
            }

            if (string.IsNullOrEmpty(repeatingElementName))
            {
                throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
            }

            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            // A null or empty ReportNameFormat string falls back to "S-E" in the string overload.
            return GetSheetName(sheetName, repeatingElementName, format.ReportNameFormat);
        }

        /// <summary>
        /// Gets the sheet name with the given formatting.
        /// </summary>
        /// <param name="sheetName">The sheet name.</param>
        /// <param name="repeatingElementName">The repeating element name.</param>
        /// <param name="format">The repeating report name format.</param>
        /// <returns>The name of the sheet for this repeating option.</returns>
        public static string GetSheetName(string sheetName, string repeatingElementName, string format)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
            }

            if (string.IsNullOrEmpty(repeatingElementName))
            {
                throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
            }

            if (string.IsNullOrEmpty(format))
            {
                // Null, empty and unset formats all produce the same default naming.
                format = "S-E";
            }

            // Trimming and upper-casing make the tokens case-insensitive, so " s (e) " acts as "S
            // (E)" and gives "Sales (North)"; it also means a literal S or E can never appear in a
            // name, and other literal letters come out upper-case.
            format = format.Trim().ToUpperInvariant();
            // The capacity is only an initial size; the builder can grow past 31 before the trim
            // below.
            var result = new StringBuilder(ExcelSheetCharacterLimit);
            var lengthExceeded = false;
            // Each format character is read as a token or a literal. S and E insert the cleaned
            // names, and any other character is copied as is unless it is one of the invalid
            // sheet-name characters.
            foreach (var c in format)
            {
                switch (c)
                {
                    case 'S':
                        result.Append(CleanReportElementName(sheetName));
                        break;
                    case 'E':
                        result.Append(CleanReportElementName(repeatingElementName));
                        break;
                    default:
                        // Only literal format characters are checked here; invalid characters
                        // inside the names are dropped by CleanReportElementName rather than
                        // rejected.
                        if (invalidCharacters.Contains(c))
                        {
                            throw new ArgumentException("Report Names can't contain the character: " + c, nameof(format));
                        }
                        result.Append(c);
                        break;
                }

                // The length is checked after each append, and the loop stops at the first
                // overflow, so format characters after the cutoff are never checked and cannot
                // throw.
                if (result.Length > ExcelSheetCharacterLimit)
                {
                    lengthExceeded = true;
                    break;
                }
            }

            if (lengthExceeded)
            {
                // Cuts the result back to exactly 31 characters. Example: a 25-character sheet
                // name gives 25, the hyphen makes 26, and a 10-character element makes 36, which
                // is trimmed to 31 with only 5 element characters kept.
                result.Remove(ExcelSheetCharacterLimit, result.Length - ExcelSheetCharacterLimit);
            }

            return result.ToString();
        }

        /// <summary>
        /// Removes every invalid sheet-name character and keeps the rest in order, so "Q1/Q2"
        /// becomes "Q1Q2"; a name made only of invalid characters adds nothing. Callers have
        /// already rejected null and empty names.
        /// </summary>
        private static string CleanReportElementName(string elementString)
        {
            var result = new StringBuilder(elementString.Length);
            foreach (var c in elementString)
            {
                if (invalidCharacters.Contains(c) == false)
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /*
         * Rely on temporary mapping to tell apart existing sheets from recently copied sheets.
         */
        private IEnumerable<string> CreateCopies(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            Document document,
            RepeatingReportSelectionResult selectionResult)
        {
            // Set from the first identity; every later identity must equal it, and the check runs
            // inside the loop, one item at a time.
            ReportElementType currentElementType = null;

            var reportElements = this.session.GetElements();
            var bookName = workbookClient.FullName;
            var originalSheetName = worksheetClient.SheetName;
            // Moved to each new sheet's name after it is created, so the copies follow the
            // original in selection order.
            var copyAfterTarget = originalSheetName;
            // Every copy is taken from the original worksheet, not from the previous copy, so one
            // element's criteria do not carry over into the next copy.
            var baseSheetInfo = new SheetInfo(worksheetClient.GetSheetId(), originalSheetName);

            // A snapshot of the sheet ids from before copying. CopySheet takes the first document
            // sheet not in this set to be the new copy.
            var existingSheets = new HashSet<Guid>(
                document.Sheets.Select(s => s.Id));

            var sheetNames = new List<string>();
            var copiedSheets = new List<Sheet>();

            TimingEventSource.Log.EventStarted(EventType.CreateRepeatingReportSheet, originalSheetName);
            foreach (var repeatingElementIdentity in selectionResult.SelectedIdentities)
            {
                if (currentElementType == null)
                {
                    currentElementType = repeatingElementIdentity.ElementType;
                }
                else if (!currentElementType.Equals(repeatingElementIdentity.ElementType))
                {
                    throw new InvalidOperationException("Repeating reports allow a single element type and multiple were submitted.");
                }

                // Looks up the element node only to get its display name for the sheet name.
                var repeatingReportElement = reportElements.GetElementNode(repeatingElementIdentity);

                var newSheetName = GetSheetName(
                    originalSheetName,
                    repeatingReportElement.Value.Name,
                    selectionResult.RepeatingReportNameFormat);

                TimingEventSource.Log.SubEventStarted(EventType.CreateRepeatingReportSheet, EventType.DocumentChanged, newSheetName);

                var newSheet = CopySheet(workbookClient, document, bookName, copyAfterTarget, baseSheetInfo, existingSheets, newSheetName);
                ApplyRepeatingReportToCriteria(document, newSheet, repeatingElementIdentity);

                // Must be added before the next pass, or CopySheet would find this copy again
                // instead of the next one.
                existingSheets.Add(newSheet.Id);
                sheetNames.Add(newSheet.Name);
                copiedSheets.Add(newSheet);
                copyAfterTarget = newSheet.Name;

                TimingEventSource.Log.SubEventCompleted(EventType.CreateRepeatingReportSheet, EventType.DocumentChanged, newSheetName);
            }

            // Raised once for the whole batch, with every copied sheet, after all criteria and
            // labels have been changed.
            this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, copiedSheets, DocumentChangeType.SheetsAdded));

            TimingEventSource.Log.EventCompleted(EventType.CreateRepeatingReportSheet, originalSheetName);

            return sheetNames;
        }

        /// <summary>
        /// Copies the original sheet within the same workbook after the given sheet. It then runs a
        /// CopyMoveSheetAction with the document as both source and target and createCopy set,
        /// which adds the copy to the document model.
        /// </summary>
        private Sheet CopySheet(
            IWorkbookClient workbookClient,
            Document document,
            string bookName,
            string copyAfterTarget,
            SheetInfo baseSheetInfo,
            HashSet<Guid> existingSheets,
            string newReportName)
        {
            var copyResult = applicationClient.CopySheets(
                bookName,
                new[] { baseSheetInfo },
                bookName,
                copyAfterTarget,
                copyAfter: true);

            var copyAction = new CopyMoveSheetAction(
                applicationClient,
                documentManager,
                workbookClient.LocationManager,
                copyResult.SheetResults.Select(r => new CopyMoveSheetInfo(document.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName)),
                document,
                document, 
                createCopy: true);
            
            copyAction.Execute();
            // First throws if the action added no sheet that is missing from existingSheets.
            var newSheet = document.Sheets.First(s => !existingSheets.Contains(s.Id));
            var newSheetClient = workbookClient.GetWorksheetClient(newSheet.Id);
            // The requested name may already be taken, for example by a sheet left from an earlier
            // run, so the workbook supplies a unique variant.
            var uniqueSheetName = workbookClient.GetUniqueSheetName(newReportName);

            // The worksheet and the document sheet get the same name, which keeps the names
            // returned to Create in step with the real sheets.
            newSheetClient.SheetName = uniqueSheetName;
            newSheet.Name = uniqueSheetName;

            return newSheet;
        }

        /// <summary>
        /// Applies the state of the given repeating report to the criteria of the given sheet in the document.
        /// </summary>
        private void ApplyRepeatingReportToCriteria(Document document, Sheet newSheet, ReportElementIdentity repeatingReportElement)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var newSheetDefinition = newSheet?.GetDefinition<ReportSheetDefinition>();
            // Labels are swapped before the criteria change; if the element type has no label,
            // this logs an error and the criteria are still applied.
            UpdateLabels(newSheetDefinition, repeatingReportElement.ElementType);

            if (newSheetDefinition.Criteria == null)
            {
                newSheetDefinition.Criteria = new ReportCriteria();
            }

            // Reuses the element set already keyed by the session's DataInstance, or adds one if
            // none exists; the identity is then added to whatever the copied criteria already
            // held.
            var elementSet = newSheetDefinition.Criteria.GetElementSet(this.session.DataInstance)
                      ?? newSheetDefinition.Criteria.AddElementSet(this.session.DataInstance);

            elementSet.AddElementIdentity(repeatingReportElement);

            newSheetDefinition.IsCriteriaEnabled = true;
            // Resetting to DateTime.MinValue, together with HasChanges, marks the copy as changed
            // and not yet refreshed under its new criteria.
            newSheetDefinition.LastRefreshTime = DateTime.MinValue;
            newSheetDefinition.HasChanges = true;
        }

        /// <summary>
        /// Swaps out the repeating report label for the given element type.
        /// </summary>
        /// <param name="reportSheetDefinition">The report sheet definition.</param>
        /// <param name="elementType">Type of the element.</param>
        private static void UpdateLabels(ReportSheetDefinition reportSheetDefinition, ReportElementType elementType)
        {
            // The first supported label of the element type replaces every repeating-element
            // placeholder; other supported labels are ignored.
            var repeatingReportLabelDefinition = elementType.SupportedLabels.FirstOrDefault();
            if (repeatingReportLabelDefinition == null)
            {
                Logger.WriteError(
                    "A label wasn't found for element type {0}. The static repeating report label won't be replaced.",
                    elementType.Name);

                return;
            }

            // Each ReportLabel part has its definitions rebuilt in their original order, with
            // matching placeholders swapped for the element type's label.
            foreach (var part in reportSheetDefinition.GetParts())
            {
                var labelContent = part.Content as ReportLabel;
                if (labelContent != null)
                {
                    var containsRepeatingReportLabel = false;
                    var translatedLabelDefinitions = new List<LabelDefinition>();

                    foreach (var labelDefinition in labelContent.LabelDefinitions)
                    {
                        // A match needs a System label type, a SystemLabelDefinition instance and
                        // the RepeatingReportElement label, all three.
                        if (labelDefinition.LabelType == LabelType.System
                            && labelDefinition is SystemLabelDefinition systemLabelDefinition &&
                            systemLabelDefinition.Label == SystemLabel.RepeatingReportElement)
                        {
                            translatedLabelDefinitions.Add(repeatingReportLabelDefinition);
                            containsRepeatingReportLabel = true;
                        }
                        else
                        {
                            translatedLabelDefinitions.Add(labelDefinition);
                        }
                    }

                    // Content is replaced only when a placeholder was found, keeping the original
                    // TokenizedText with the new definitions; other parts are left as they were.
                    if (containsRepeatingReportLabel)
                    {
                        part.Content = new ReportLabel(labelContent.TokenizedText, translatedLabelDefinitions);
                    }
                }
            }
        }
    }
}
