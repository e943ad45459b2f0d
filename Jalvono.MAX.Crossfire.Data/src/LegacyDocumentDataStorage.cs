using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Reporting;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Common.Resources;
using ElvaVio.OfficeConnect.Reporting.Controller;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Persistence;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Windows;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ReportDefinitionManager = ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using Strings = Jalvono.MAX.Common.Resources.Strings;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Handles loading of legacy saved content from a worksheet.
    /// </summary>
    public class LegacyDocumentDataStorage : ElvaVio.OfficeConnect.Reporting.ViewModels.IDocumentDataProvider
    {
        #region Constants

        /// <summary>
        /// Name of the workbook XML property that holds the serialized legacy document data; both
        /// detection and loading read this same key.
        /// </summary>
        private const string LegacyDocumentDataElementName = "DocumentDataWrapper";

        #endregion

        #region IDocumentDataProvider

        /// <summary>
        /// Entry point for opening a workbook saved in the legacy format. Both arguments are
        /// required; a null one throws before any work is done.
        /// </summary>
        public DocumentDataOpenResult Open(IWorkbookClient workbookClient, DataSession dataSession)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (dataSession == null) throw new ArgumentNullException("dataSession");

            return LoadDocument(dataSession, workbookClient);
        }

        public bool ContainsDocumentData(IWorkbookClient workbookClient)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");

            // Only checks that the property exists, not that its content can be parsed, so this
            // can be true while Open still fails.
            return workbookClient.ContainsXmlProperty(LegacyDocumentDataElementName);
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Loads the stored data and then upgrades the container. If loading fails or gives no
        /// data, the upgrade step never runs and the result reports failure with whatever messages
        /// were collected.
        /// </summary>
        private static DocumentDataOpenResult LoadDocument(DataSession dataSession, IWorkbookClient workbookClient)
        {
            TimingEventSource.Log.SubEventStarted(EventType.OpenReport,EventType.DocumentDataOpen,string.Empty);

            var legacyDataResult = GetDocumentData(workbookClient.GetXmlPropertyValue(LegacyDocumentDataElementName), dataSession, workbookClient);
            TimingEventSource.Log.SubEventCompleted(EventType.OpenReport, EventType.DocumentDataOpen, string.Empty);
            // An empty property comes back as success with no data and null messages. It still
            // lands here, so the result is a failure with an empty message list.
            if (!legacyDataResult.Success || legacyDataResult.ExcelDocumentData == null)
            {
                return new DocumentDataOpenResult(false, legacyDataResult.Messages ?? Enumerable.Empty<ReportMessage>());
            }

            //
            // Now that we have persisted data, upgrade it to the latest version
            //
            TimingEventSource.Log.SubEventStarted(EventType.OpenReport, EventType.UpgradeDocument, string.Empty);
            var upgradeResults = ReportDefinitionManager.DocumentUpgrader.UpgradeDocumentContainer(workbookClient, legacyDataResult.ExcelDocumentData.UpgradedDocument);
            TimingEventSource.Log.SubEventCompleted(EventType.OpenReport, EventType.UpgradeDocument, string.Empty);

            // Messages cannot be null at this point, because the only path that returns null
            // messages also returns no data and has already exited above.
            return new DocumentDataOpenResult(legacyDataResult.Success, legacyDataResult.Messages.Concat(upgradeResults.Messages))
            {
                Document = legacyDataResult.ExcelDocumentData.UpgradedDocument,
            };
        }

        /// <summary>
        /// Returns success with no data and null messages when the content is null or empty. Only
        /// ProductException is turned into an error message; any other exception propagates to the
        /// caller.
        /// </summary>
        private static (ExcelDocumentData ExcelDocumentData, bool Success, IEnumerable<ReportMessage> Messages) GetDocumentData(string content, DataSession dataSession, IWorkbookClient workbookClient)
        {
            if (!string.IsNullOrEmpty(content))
            {
                using (var ss = new StringStream(content))
                {
                    try
                    {
                        return LoadDocumentFromStream(ss, dataSession, workbookClient);
                    }
                    catch (ProductException ex)
                    {
                        Logger.LogException(ex);
                        return (null, false, new[] { new ReportMessage(new ResultMessage(ex.Message, ResultMessageType.Error)) });
                    }
                }
            }

            return (null, true, null);
        }

        /// <summary>
        /// Order matters here: version check, then instance resolution, then report definition
        /// upgrade, then design sheet validation. A failed step skips every step after it, but the
        /// document data read so far is still returned.
        /// </summary>
        private static (ExcelDocumentData ExcelDocumentData, bool Success, IEnumerable<ReportMessage> Messages) LoadDocumentFromStream(Stream contentStream, DataSession dataSession, IWorkbookClient workbookClient)
        {
            ExcelDocumentData contentDoc = null;
            var messages = new List<ReportMessage>();
            bool success = true;
            Logger.WriteIf(contentStream == null, TraceEventType.Verbose, "Content stream is null - document likely has no custom content.");
            // for legacy legacy data formatting
            if (contentStream != null)
            {
                // A stream that holds no wrapper or no Folio gives null, which is treated as a
                // failure with no message.
                contentDoc = DocumentDataWrapper.FromStream<ExcelDocumentData>(contentStream)?.Folio;

                if (contentDoc != null)
                {
                    // 17 is the newest stored format this loader accepts. Anything newer is
                    // rejected and not upgraded, so raise this only together with the upgrader.
                    if (contentDoc.CurrentVersion > 17)
                    {
                        Logger.WriteError("The Excel Document Data version being opened is: " + contentDoc.CurrentVersion.ToString(CultureInfo.InvariantCulture) +
                        " and the last version of valid Excel Document Data is: " + 17.ToString(CultureInfo.InvariantCulture));
                        success = false;
                        messages.Add(new ReportMessage(new ResultMessage(string.Format(CultureInfo.CurrentCulture, Strings.ReportDefinitionVersionInvalid, workbookClient.FullName), ResultMessageType.Error)));
                    }
                    else
                    {
                        // Resolves the saved identity, inferring and storing it on the document
                        // when it was saved without one. Null means nothing could be inferred, and
                        // the session instance is then left unchanged.
                        var instanceId = GetAndSetInstanceIdentity(contentDoc);
                        if (instanceId != null)
                        {
                            //
                            // We either restore and set the instance from the document data,
                            // or ask the user to decide.
                            //
                            var instance = FindInstance(dataSession.GetInstances(), instanceId);
                            // The saved instance is not in the session's instance tree, including
                            // children. A Yes rebinds the document to the current session
                            // instance; a No abandons the open.
                            if (instance == null)
                            {
                                if (workbookClient.DialogClient.GetYesNoInput(Strings.DifferentInstanceMessage))
                                {
                                    //
                                    // When the user accepts a different instance,
                                    // keep the current instance and set that on restored
                                    // elements.
                                    //
                                    SetDataInstance(dataSession.DataInstance, contentDoc);
                                }
                                else
                                {
                                    //
                                    // When the user declines a different instance,
                                    // abandon opening the document.
                                    //
                                    success = false;
                                }
                            }
                            else
                            {
                                //
                                // We want to preserve the data instance that is being saved by the prior document in Restored Documents.
                                // If the instance id did not match as it is now randomly generated at save time, we would change the instance id at save and multiple restore questions.
                                // We want to keep the same identity when restored to the same place between save.
                                //
                                var newFolioIdentity = new InstanceIdentity(instance.Id, instance.DataAdapterId);
                                // Only replaced when it differs, so reopening in the same place
                                // keeps the same identity and does not ask the user again.
                                if (contentDoc != null && !newFolioIdentity.Equals(contentDoc.MyFolioProperties.InstanceIdentity))
                                {
                                    contentDoc.MyFolioProperties.InstanceIdentity = newFolioIdentity;
                                }

                                //
                                // Restore content using the instance saved with the document data.
                                // That way, when we try to convert report definition elements
                                // to Crossfire elements, the matching instance will be found.
                                //
                                dataSession.DataInstance = instance;
                                SetDataInstance(dataSession.DataInstance, contentDoc);
                            }
                        }
                    }

                    if (success)
                    {
                        TimingEventSource.Log.SubEventStarted(EventType.OpenReport, EventType.UpgradeReportDefinition, string.Empty);
                        // Runs only after the instance has been settled, so the upgrade sees
                        // element sets that point at the session's instance.
                        var upgradeResults = ReportDefinitionManager.DocumentUpgrader.UpgradeDocument(dataSession, contentDoc);
                        TimingEventSource.Log.SubEventCompleted(EventType.OpenReport, EventType.UpgradeReportDefinition, string.Empty);
                        messages.AddRange(upgradeResults.Messages);
                    }
                }
                else
                {
                    success = false;
                }
            }

            if (success)
            {
                // Runs even when there was no content stream, because success is still true then;
                // ValidateDocumentSheets returns nothing for null data.
                messages.AddRange(ValidateDocumentSheets(contentDoc, workbookClient));
            }

            return (contentDoc, success, messages);
        }

        /// <summary>
        /// For each existing worksheet, it extracts the associated worksheetInfo and return it as Valid Design Worksheet.  
        /// The example use cases are: 
        /// 1. In FFR, someone might change the Reporting Name of a worksheet as part of their visual design and it
        ///    can not be determined it is the Design worksheet.
        /// 2. In Excel, imagine the author earlier copies and pastes a worksheet. The worksheets object model by Excel is there
        ///    but we do not have a DesignInfo as that was not registered.  The copied sheet is about to become a Design worksheet and
        ///    cells will be marked as metadata and protected, if the copied worksheet is not a design worksheet, then that Is OK in this case too.
        ///    also, it is OK for the worksheetInfo not to be there.
        /// 3. In Excel, if the user has added or deleted a worksheet then we do not have a corresponding WorksheetInfo for the new worksheet yet
        ///    the worksheet is not in the excel document data.
        /// </summary>
        private static IEnumerable<ReportMessage> ValidateDocumentSheets(ExcelDocumentData documentData, IWorkbookClient workbookClient)
        {
            // No document data means there are no design sheets to check, so there are no
            // messages.
            if (documentData == null) return Enumerable.Empty<ReportMessage>();

            var messages = new List<ReportMessage>();

            // Each duplicate location found while the design sheets are set becomes a warning
            // naming its sheet key, row and column.
            void HandleDuplicateLocations(object sender, DuplicateLocationsFoundEventArgs e)
            {
                foreach (var duplicateLocation in e.DuplicateLocations)
                {
                    var sheetInfo = LocationHelper.GetSheetInfo(duplicateLocation);
                    var cell = LocationHelper.GetCellAddress(duplicateLocation);
                    messages.Add(new ReportMessage(
                        Strings.ReportDefinitionCannotBeRestored,
                        ResultMessageType.Warning,
                        sheetInfo.SheetKey,
                        cell.Row,
                        cell.Column));
                }
            }

            try
            {
                // The handler is attached to the shared LocationManager only for the
                // SetDesignSheets call, and the finally removes it even on exceptions. Without
                // that, later loads would keep adding to this list.
                LocationManager.Instance.DuplicateLocationsFound += HandleDuplicateLocations;
                documentData.SetDesignSheets(GetValidDesignSheets(documentData, workbookClient));
            }
            finally
            {
                LocationManager.Instance.DuplicateLocationsFound -= HandleDuplicateLocations;
            }

            return messages;
        }

        // when loading document data, we are setting the design sheets list
        private static List<WorksheetInfo> GetValidDesignSheets(ExcelDocumentData excelDocumentData, IWorkbookClient workbookClient)
        {
            var validatedDesignSheets = new List<WorksheetInfo>();
            // Scenario where BookInfo contains a sheet, but there is no corresponding sheet
            // in the book if the user has deleted or renamed or added a sheet
            StringBuilder invalidSheetIds = new StringBuilder();
            string bookName = workbookClient.FullName;
            foreach (var worksheetClient in workbookClient.WorksheetClients.Select(c => (sheetId: c.GetSheetId(), reportingName: c.SheetName)))
            {
                var sheetId = worksheetClient.sheetId;
                var reportingName = worksheetClient.reportingName;
                if (excelDocumentData.TryGetDesignSheet(reportingName, out var info))
                {
                    // An empty sheet id means the worksheet carries no key, so a match on the name
                    // alone is accepted.
                    if (sheetId == Guid.Empty || sheetId == info.Key)
                    {
                        validatedDesignSheets.Add(info);
                        // Positions are refreshed only for accepted sheets, because a moved sheet
                        // leaves the stored cell positions stale.
                        UpdateNuggetLocations(bookName, info);
                    }
                    else
                    {
                        //
                        // Sheet Names that are no longer valid
                        //
                        if (invalidSheetIds.Length > 0)
                            invalidSheetIds.Append(", ");

                        invalidSheetIds.Append(reportingName);
                    }
                }
            }

            //
            // It is obvious that, if we got this far, the user has manipulated the document in excel
            // savvy ways. However, regardless, we make the announcement...
            //
            if (invalidSheetIds.Length > 0)
            {
                Logger.WriteInformation("These design sheets have been discarded as their corresponding worksheets don't have the reporting sheet key. " +
                    invalidSheetIds);
            }

            return validatedDesignSheets;
        }

        /// <summary>
        /// Updates the locations of all nuggets in a sheet.
        /// </summary>
        /// <remarks>
        /// The locations in the excel document data will be outdated if the sheet has moved,
        /// which is a common scenario for sheets that have moved to the left, since the items
        /// before it can be deleted.
        /// </remarks>
        private static void UpdateNuggetLocations(string bookName, BaseDesignSheetInfo sheet)
        {
            if (sheet == null) throw new ArgumentNullException(nameof(sheet));

            // One location cache serves every nugget on the sheet and is cleared at the end.
            var cache = LocationManager.Instance.CreateCache();

            foreach (var nfc in sheet.Nuggets)
            {
                var location = LocationManager.Instance.GetLocation(LocationHelper.GetLocationInfo(bookName, sheet.SheetKey, nfc.Location.LocationInfo), cache);
                // Only update if we found a valid location
                var cell = LocationHelper.GetCellAddress(location);
                // A lookup that does not resolve to a cell keeps the stored location rather than
                // overwriting it with an empty one.
                if (cell != CellAddress.Empty)
                {
                    nfc.UpdateLocation(location);
                }

                // When saved from cell locations to address, the address is only the first cell, so we will be unable to get the position of the nugget with multicell representation (ex. rank dimension nugget,
                // so make sure to update the locations of dependent rows too.

                if (nfc.HasLabelSuppression)
                {
                    nfc.MyLabelSuppression.UpdateDependentRowLocations(bookName, sheet.Key);
                }
            }

            cache.Clear();
        }

        /// <summary>
        /// Writes the inferred identity back onto the folio properties so later steps read it from
        /// there. This returns null when neither the folio nor any element set has one.
        /// </summary>
        private static Identity GetAndSetInstanceIdentity(ExcelDocumentData documentData)
        {
            //
            // After 2.7 release of the Excel Add-In, we have the instance id available in the
            // Excel Document Data.  Rather than having to parse the report definition example
            // members, we can just look at the folio properties instance identity. For the scenario
            // where we shipped with the instance id in the FolioProperties since the 2.7 release forwards,
            // we will carry on with this code untouched, for file formats from December
            // builds (like the shipped 2.7 version of the Add-In for Excel), we will back-engineer 
            // the instance identity.
            //
            if (documentData.MyFolioProperties.InstanceIdentity == null)
            {
                documentData.MyFolioProperties.InstanceIdentity = GetInstanceIdentity(documentData);
            }

            return documentData.MyFolioProperties.InstanceIdentity?.Identity;
        }

        /// <summary>
        /// Gets the instance and data adapter identities of the legacy document data object.
        /// </summary>
        /// <remarks>
        /// This is a best guess estimate based on the element sets in the report definition,
        /// since all element sets are always in the same instance.
        /// </remarks>
        public static InstanceIdentity GetInstanceIdentity(ExcelDocumentData documentData)
        {
            if (documentData == null) throw new ArgumentNullException(nameof(documentData));

            // An explicit folio identity always wins over inference.
            if (documentData.MyFolioProperties?.InstanceIdentity != null)
            {
                return documentData.MyFolioProperties.InstanceIdentity;
            }

            //
            // Try and find the instance identity; sometimes the report definition can have
            // epty criteria or empty element set lists, or element sets with no instance
            // identity, so we will iterate as many as possible to find the instance.
            //
            var sets = documentData.DesignSheets
                .SelectMany(s => s.GetAllNfcs())
                .Where(n => n.MyDataType == NuggetFolioCache.DataType.EditedNameNugget)
                .Select(GetElementSetWithIdentity);

            // Edited name nuggets are searched first, and the first element set with an identity
            // is used. Sheet criteria are only consulted when no nugget gives one.
            var theSet = sets.FirstOrDefault(s => s != null);

            if (theSet == null)
            {
                theSet = documentData.DesignSheets
                    .Where(s => s.Criteria != null)
                    .SelectMany(s => s.Criteria.ElementSets.Where(es => es.InstanceIdentity != null))
                    .FirstOrDefault(es => es != null);
            }

            // The data adapter id comes from the same element set, so instance and adapter stay
            // paired.
            return theSet == null ? null : new InstanceIdentity(theSet.InstanceIdentity, theSet.AdapterId);
        }

        private static ReportElementSet GetElementSetWithIdentity(NuggetFolioCache nfc)
        {
            return nfc.MyCategoryNuggetContainer?.NuggetData?.Criteria?.ElementSets.FirstOrDefault(s => s.InstanceIdentity != null);
        }

        /// <summary>
        /// Depth first search: each instance is checked before its children, and the first match in
        /// enumeration order is returned.
        /// </summary>
        private static DataInstance FindInstance(IEnumerable<DataInstance> instances, Identity instanceIdentity)
        {
            foreach (var instance in instances)
            {
                if (instance.Id.Equals(instanceIdentity))
                {
                    return instance;
                }

                var foundObjectInChildren = FindInstance(instance.Children, instanceIdentity);
                if (foundObjectInChildren != null)
                {
                    return foundObjectInChildren;
                }
            }

            return null;
        }

        /// <summary>
        /// Points the folio, the document criteria, every sheet criteria, and edited name nuggets
        /// at the given instance. Missing criteria or element set lists are skipped.
        /// </summary>
        private static void SetDataInstance(DataInstance instance, ExcelDocumentData documentData)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            documentData.MyFolioProperties.InstanceIdentity = new InstanceIdentity(instance.Id, instance.DataAdapterId);

            var folioElementSets = documentData.Criteria?.ElementSets;
            if(folioElementSets != null)
            {
                foreach (var elementSet in folioElementSets)
                {
                    elementSet.InstanceIdentity = instance.Id;
                }
            }

            // The following is necessary since for nuggets, we will back-engineer the instance id from the element sets
            // of the pertinent nugget, after we change the instance id contained in the element sets, we need to
            // let the document know on the sheetInfo and nuggets.
            foreach (var sheetInfo in documentData.DesignSheets)
            {
                var sheetElementSets = sheetInfo.Criteria?.ElementSets;
                if (sheetElementSets != null)
                {
                    foreach (var elementSet in sheetElementSets)
                    {
                        elementSet.InstanceIdentity = instance.Id;
                    }
                }
                var nfcs = sheetInfo.GetAllNfcs().Where(n => n.MyDataType == NuggetFolioCache.DataType.EditedNameNugget);
                foreach (var nfc in nfcs)
                {
                    if (nfc.MyCategoryNuggetContainer != null)
                    {
                        var nuggetElementSets = nfc.MyCategoryNuggetContainer?.NuggetData?.Criteria?.ElementSets;
                        if (nuggetElementSets != null)
                        {
                            foreach (var elementSet in nuggetElementSets)
                            {
                                // Nugget element sets without an identity stay unset, unlike
                                // document and sheet element sets, which are always overwritten.
                                if (elementSet?.InstanceIdentity != null)
                                {
                                    elementSet.InstanceIdentity = instance.Id;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
