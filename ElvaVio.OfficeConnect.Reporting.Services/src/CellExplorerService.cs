/*
 * Decides whether the single selected cell on the active reporting sheet maps to report elements
 * and, if it does, builds an explore result for them. Both public methods start from
 * GetSelectionInfo, which reads the active workbook, worksheet, document and selected locations
 * afresh on every call, so nothing about the selection is cached. GetCellExplorerResult runs
 * CanExploreCell first and then reads the selection and works out the elements a second time.
 * GetElementsToExplore derives the cell's criteria through a CriteriaProvider and keeps the
 * resulting element identities only when they are not dates, have distinct types and cover every
 * type the last retrieved result requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class CellExplorerService : ICellExplorerService
    {
        private readonly ApplicationSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;

        public CellExplorerService(ApplicationSession session, ISpreadsheetApplicationClient applicationClient)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }
        /// <summary>
        /// Returns null when the cell cannot be explored or no elements remain; because the
        /// selection is read again after CanExploreCell, the second pass sees the selection as it
        /// is at that moment.
        /// </summary>
        public CellExplorerResult GetCellExplorerResult()
        {
            if (!CanExploreCell())
            {
                return null;
            }

            var selectionInfo = GetSelectionInfo();
            // CanExploreCell returns true only when this lookup gives a data session, so its
            // result is used here without a null check.
            var dataSession = session.GetDataSession(selectionInfo.WorkbookClient.Identity);
            var elementsToExplore = GetElementsToExplore(dataSession, selectionInfo).ToArray();
            if (elementsToExplore.Length == 0)
            {
                return null;
            }

            // Identities are looked up in the full element result; an identity with no node, or a
            // node whose value is not a ReportElement, becomes a null entry that is passed on
            // unchanged to GetCellExploreResult.
            var reportResult = dataSession.GetElements();
            var elements = elementsToExplore.Select(e => reportResult.GetElementNode(e)?.Value as ReportElement);

            return dataSession.GetCellExploreResult(elements);
        }

        /// <summary>
        /// The checks run in this order: reporting sheet present, exactly one selected location,
        /// the location is a cell, the cell holds no formula, a data session exists, and the cell
        /// identifies elements; the cheaper checks come before the criteria are built.
        /// </summary>
        public bool CanExploreCell()
        {
            var selectionInfo = GetSelectionInfo();
            if (selectionInfo?.Sheet == null)
            {
                return false;
            }

            if (!selectionInfo.Locations.HasOnlyOneItem())
            {
                return false;
            }

            var location = selectionInfo.Locations.Single();
            if (location.TargetIdentity != LocationInfo.CellLocationInfoIdentity)
            {
                return false;
            }

            // A formula cell is rejected even when its coordinates fall on a report intersection.
            if (selectionInfo.WorksheetClient.GetFormulaCells(new[] {location.GetCellAddress()}).Any())
            {
                return false;
            }

            var dataSession = session.GetDataSession(selectionInfo.WorkbookClient.Identity);
            if (dataSession == null)
            {
                return false;
            }

            var elementsToExplore = GetElementsToExplore(dataSession, selectionInfo);
            return elementsToExplore.Any();
        }

        /// <summary>
        /// Every rejected case returns an empty sequence rather than null, so callers can call Any
        /// or ToArray on the result directly.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetElementsToExplore(DataSession session,
            SelectionInfo selectionInfo)
        {
            var resultProvider = new ReportElementResultProvider(session);
            // The SuppressRestrictedTypeElements option keeps element types restricted by the
            // result provider out of the criteria.
            var reportContext = new ReportContext(session.DataInstance, resultProvider, resultProvider.RestrictedTypes)
            {
                CriteriaProviderOptions = CriteriaProviderOptions.SuppressRestrictedTypeElements
            };

            var reportDocumentDefinition = selectionInfo.Document.GetDefinition<ReportDocumentDefinition>();
            var criteriaProvider = new CriteriaProvider(selectionInfo.BookName, reportDocumentDefinition,
                session.CalendarManager, reportContext, session.DataInstance.DataAdapterId);
            var cellAddress = selectionInfo.Locations.Single().GetCellAddress();

            var cellProperties =
                criteriaProvider.GetCellProperties(selectionInfo.Sheet, cellAddress.Row, cellAddress.Column);

            // Only a value cell can be explored: it must sit on a valid intersection, carry
            // criteria and not be a label.
            if (!IsIntersectionValid(cellProperties) ||
                !cellProperties.Properties.HasCriteria ||
                cellProperties.Properties.Label != null)
            {
                return Enumerable.Empty<ReportElementIdentity>();
            }

            // Elements come from the last retrieval; when that result is null, nothing can be
            // explored.
            var reportElementResult = session.GetElements(GetElementsOption.LastRetrieved);
            if (reportElementResult == null)
            {
                return Enumerable.Empty<ReportElementIdentity>();
            }

            var reportElementHelper = new ReportElementHelper(reportElementResult, session.DataInstance,
                session.CalendarManager);
            var elementIds = reportElementHelper
                .GetFilteredElementCriteria(cellProperties.Properties, reportDocumentDefinition.ReportDate)
                .ElementIdentities;

            // The Add call inside Any both records each type and detects a repeat. For example,
            // with ids of types A and B and required types {A}, the check passes. A second id of
            // type A fails Add, a missing required type C fails Contains, and any id of the known
            // Date type also rejects the cell.
            var distinctElementTypes = new HashSet<ReportElementType>();
            if (elementIds.Any(reportElementIdentity =>
                    reportElementIdentity.ElementType.KnownElementType == KnownElementType.Date ||
                    !distinctElementTypes.Add(reportElementIdentity.ElementType)) ||
                reportElementResult.ElementsRequiredToExplore.Any(e => !distinctElementTypes.Contains(e)))
            {
                // The cell does not uniquely identify any elements.
                return Enumerable.Empty<ReportElementIdentity>();
            }

            return elementIds;
        }

        /// <summary>
        /// Returns false for null input. Otherwise the intersection is valid when the cell has its
        /// own properties, or when both row and column properties exist; a cell with only row or
        /// only column properties is rejected.
        /// </summary>
        private static bool IsIntersectionValid(CombinedProperties combinedCellProperties)
        {
            return combinedCellProperties != null &&
                   (combinedCellProperties.CellProperties != null ||
                    (combinedCellProperties.RowProperties != null && combinedCellProperties.ColumnProperties != null));
        }

        /// <summary>
        /// Returns null for a non-reporting workbook or sheet, or for an unknown document; Sheet
        /// inside the result can still be null when the sheet id is not in the document, which
        /// CanExploreCell catches through selectionInfo?.Sheet.
        /// </summary>
        private SelectionInfo GetSelectionInfo()
        {
            var workbookClient = applicationClient.GetActiveWorkbookClient();
            if (workbookClient == null || !workbookClient.IsReportingWorkbook)
            {
                return null;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null || !worksheetClient.IsReportingSheet)
            {
                return null;
            }

            var document = session.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                return null;
            }

            return new SelectionInfo
            {
                BookName = workbookClient.FullName,
                Document = document,
                WorkbookClient = workbookClient,
                WorksheetClient = worksheetClient,
                Sheet = document.GetSheet(worksheetClient.GetSheetId()),
                Locations = applicationClient.LocationProvider.GetSelectedLocations()
            };
        }

        /// <summary>
        /// Holds a snapshot of the active selection, passed between the methods above.
        /// </summary>
        private class SelectionInfo
        {
            public string BookName { get; set; }
            public Document Document { get; set; }
            public IWorkbookClient WorkbookClient { get; set; }
            public IWorksheetClient WorksheetClient { get; set; }
            public OfficeConnect.DocumentModel.Sheet Sheet { get; set; }
            public IEnumerable<ILocationInfo> Locations { get; set; }
        }
    }
}
