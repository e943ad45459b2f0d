/*
 * Wraps one Excel interop Workbook for the reporting layer. It covers the document id and version
 * properties, worksheet lookup by sheet key or name, custom XML data stores, the hidden
 * location-map sheets, and cell or sheet selection. Costly COM reads (version, revision, window
 * handle, identity, dialog client) sit behind Lazy fields and run only on first use. The document
 * id lives in a custom property and is also cached in a static dictionary keyed by Identity and
 * shared by every instance; InitializeForContentLoading and RemoveDocumentIdFromCache evict
 * entries so the next GetDocumentId rereads the property. The SelectLocation overloads first
 * resolve a sheet, then pass a location to SelectLocation(ILocationInfo), which dispatches on the
 * location's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Common.Office;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Document = ElvaVio.OfficeConnect.DocumentModel.Document;
using Identity = ElvaVio.Common.Identity;
using Utility = ElvaVio.Common.Office.Excel.Utility;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using LinqExtensions = ElvaVio.Common.LinqExtensions;
using XlSheetVisibility = Microsoft.Office.Interop.Excel.XlSheetVisibility;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class WorkbookClient : IWorkbookClient, IDocumentContainerClient, IVersionedDocument, ILocationSelectionClient
    {
        /// <summary>
        /// Custom document property that stores the document id Guid; GetDocumentId reads it and
        /// SetDocumentId writes it.
        /// </summary>
        private const string DocumentIdPropertyName = "AdaptiveDocumentId";
        /// <summary>
        /// This and the next property hold the version and revision as invariant-culture integer
        /// strings, which GetIntegerProperty parses back.
        /// </summary>
        private const string ReportingVersion = "AdaptiveReportingVersion";
        private const string ReportingRevision = "AdaptiveReportingRevision";

        /// <summary>
        /// Excel's Windows collection is 1-based, so this is the workbook's first window;
        /// TopLevelWindow and the selected-sheet queries read it.
        /// </summary>
        private const int TopLevelWindowIndex = 1;

        /// <summary>
        /// Built-in property names looked up in RetrieveWorkbookInfo through dynamic indexing.
        /// </summary>
        private const string CreatedDatePropertyName = "Creation Date";
        private const string ModifiedDatePropertyName = "Last Save Time";
        private const string CategoryPropertyName = "Category";

        /// <summary>
        /// Sheet name given to HiddenSheetHelper, which derives the per-category location-map sheet
        /// names from it.
        /// </summary>
        public const string OfficeConnectLocationMapSheetName = "CrossfireHiddenWorksheet";

        // Cache for workbook identity to document id. Using the document Id as a property in our custom
        // property dictionary provides persistence, but it's expensive for certain operations performed
        // when a workbook is opened. This static dictionary caches them as long as the add-in is alive;
        // it protects against corruption of the property by clearing the cache when a workbook is closed.
        private static Lazy<Dictionary<Identity, Guid>> workbookIdentityToDocumentId = new Lazy<Dictionary<Identity, Guid>>(false);

        private readonly Workbook workbook;
        private readonly Lazy<int?> windowHandle;
        private readonly Lazy<IDialogClient> dialogClient;
        private readonly Lazy<Identity> identity;
        private readonly ICustomPropertiesClient workbookPropertiesClient;
        /// <summary>
        /// Not readonly because UpdateVersion swaps in new Lazies that return the latest constants
        /// without reading the stored property again.
        /// </summary>
        private Lazy<int> currentVersion;
        private Lazy<int> currentRevision;
        private readonly HiddenSheetHelper hiddenSheetHelper;

        /// <summary>
        /// IsLatestVersion compares against this pair, and StoreVersion persists it.
        /// </summary>
        public const int LatestWorkbookVersion = 5;

        public const int LatestWorkbookRevision = 0;

        /// <summary>
        /// Categories checked by IsAnyLocationMapProtected and HasAllLocationMaps and created in
        /// this order by CreateLocationMaps.
        /// </summary>
        private static readonly LocationCategory[] locationCategories = new[]
        {
            LocationInfo.DefaultLocationCategory,
            LocationInfo.HighlightCategory
        };

        public WorkbookClient(Workbook workbook)
        {
            // A null workbook is rejected at once, so every member can dereference the field
            // without a check.
            this.workbook = workbook ?? throw new ArgumentNullException("workbook");
            // Every document-property read and write in this class goes through this client over
            // the workbook's CustomDocumentProperties.
            workbookPropertiesClient = new WorkbookPropertiesClient(this.workbook.CustomDocumentProperties);

            // Missing or unparsable values fall back to 0, so an unmarked workbook reports version
            // 0 revision 0.
            currentVersion = new Lazy<int>(() => GetIntegerProperty(ReportingVersion, 0), false);
            currentRevision = new Lazy<int>(() => GetIntegerProperty(ReportingRevision, 0), false);
            windowHandle = new Lazy<int?>(() => this.workbook.GetWindowHandle(), false);
            // Identity depends on the window handle, so the first Identity access also forces the
            // handle lookup.
            identity = new Lazy<Identity>(() => new WorkbookIdentity(windowHandle.Value.Value), false);
            // Dialogs are parented to this workbook's window through the same lazily read handle.
            dialogClient = new Lazy<IDialogClient>(() => new DialogClient(new Win32Window(WindowHandle)), false);
            hiddenSheetHelper = new HiddenSheetHelper(this.workbook.Application, OfficeConnectLocationMapSheetName);
        }

        public Identity Identity
        {
            get { return identity.Value; }
        }

        public IDialogClient DialogClient
        {
            get
            {
                return dialogClient.Value;
            }
        }

        /// <summary>
        /// The element selection of one part (row or column) of this workbook, parented to its
        /// window.
        /// </summary>
        public IElementSelectionClient GetPartElementSelectionClient(Reporting.Controller.DataSession dataSession, string viewTitle, DateTime reportDate,
            IEnumerable<ILocationInfo> locationsInfo, IEnumerable<ElvaVio.Reporting.DataAdapter.EntityIdentity> orderedSelectedEntities)
        {
            return new PartElementSelectionClient(dataSession, viewTitle, new WorkbookClientWindowInfoProvider(this), this.DialogClient,
                reportDate, locationsInfo, orderedSelectedEntities);
        }

        public string FullName
        {
            get
            {
                return workbook.FullName;
            }
        }

        public bool IsEditable
        {
            get
            {
                // Maps count as editable when none is protected and either all exist or the
                // structure can still change so missing maps can be added. Example: one map
                // missing with structure protected gives false; workbook.Final also forces false.
                bool locationMapEditable = !IsAnyLocationMapProtected && (HasAllLocationMaps || !IsStructureProtected);

                return !workbook.Final && locationMapEditable;
            }
        }

        public bool IsAnyLocationMapProtected
        {
            get
            {
                // Each category yields its hidden sheet or null when that sheet is absent; nulls
                // are skipped below, so a missing map never counts as protected.
                var worksheets = GetLocationMapWorksheets(locationCategories);

                if (worksheets == null)
                {
                    return false;
                }

                return worksheets.Any(s => s != null && s.ProtectContents);
            }
        }

        public IEnumerable<LocationCategory> LocationCategories
        {
            get
            {
                return locationCategories;
            }
        }

        public bool IsStructureProtected
        {
            get
            {
                return workbook.ProtectStructure;
            }
        }

        public bool IsLatestVersion
        {
            get
            {
                // Both parts must match. A workbook with no stored properties reads 0 and 0, so it
                // is not latest; one stored as 5 and 0 is.
                return (CurrentVersion == LatestWorkbookVersion && CurrentRevision == LatestWorkbookRevision);
            }
        }

        public bool IsDirty
        {
            get
            {
                // Excel clears Saved when there are unsaved changes, so dirty is its negation.
                return !workbook.Saved;
            }
        }

        public int CurrentVersion
        {
            get
            {
                return currentVersion.Value;
            }
        }

        public int CurrentRevision
        {
            get
            {
                return currentRevision.Value;
            }
        }

        public ILocationManager LocationManager
        {
            get
            {
                return Locations.LocationManager.Instance;
            }
        }

        public object TopLevelWindow
        {
            get
            {
                return workbook.Windows[TopLevelWindowIndex];
            }
        }

        public IntPtr WindowHandle
        {
            get
            {
                // The first access runs GetWindowHandle; the int handle is then wrapped as an
                // IntPtr.
                return (IntPtr)windowHandle.Value.Value;
            }
        }

        public IXmlDataStoreClient<T> GetXmlDataStoreClient<T>() where T : class, System.Xml.Serialization.IXmlSerializable, new()
        {
            // Workbook-level store over CustomXMLParts, located by Document.UniqueXPath.
            return new WorkbookXmlDataStoreClient<T>(workbook, workbook.CustomXMLParts, Document.UniqueXPath);
        }

        public IXmlDataStoreClient<T> GetXmlDataStoreClient<T>(Guid sheetKey) where T : class, System.Xml.Serialization.IXmlSerializable, new()
        {
            if (sheetKey.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "sheetKey");
            }
            // Scans the worksheets, reading each sheet's id, until the single match is found.
            Worksheet worksheet = GetWorksheet(sheetKey);

            if (worksheet == null)
            {
                // If worksheet is not existed, return the WorksheetXmlDataStoreClient with ContentId of ReadOnlySheetContentId to support
                // replica changeset in adapt to clean up sheet that is removed in source workbook.
                Logger.WriteVerbose("Worksheet not found for getting XmlDataStoreClient. Sheet key is " + sheetKey);

                // A read-only content id still lets callers reach XML data for a sheet key whose
                // worksheet is absent.
                return new WorksheetXmlDataStoreClient<T>(
                    workbook.CustomXMLParts,
                    new ReadOnlySheetContentId(sheetKey)
                );
            }

            // The content id is bound to the found sheet's custom properties.
            return new WorksheetXmlDataStoreClient<T>(
                workbook.CustomXMLParts,
                new SheetPropertyContentId(worksheet.CustomProperties)
            );
        }

        public int CountOfSheetsSelected
        {
            get
            {
                // Counts every selected sheet in the first window, whatever its type.
                return workbook.Windows[TopLevelWindowIndex].SelectedSheets.Count;
            }
        }

        public IEnumerable<string> SelectedSheetNames
        {
            get
            {
                return workbook.Windows[TopLevelWindowIndex].SelectedSheets.Cast<Worksheet>().Select(s => s.Name);
            }
        }

        public IEnumerable<IWorksheetClient> SelectedWorksheetClients
        {
            get
            {
                return workbook.Windows[TopLevelWindowIndex].SelectedSheets.Cast<Worksheet>().Select(s => new WorksheetClient(s));
            }
        }

        public IEnumerable<string> AllVisibleWorksheetNames
        {
            get
            {
                // Only sheets with xlSheetVisible are kept; hidden and very hidden worksheets are
                // left out.
                return workbook.Worksheets.Cast<Worksheet>().Where(s => s.Visible == XlSheetVisibility.xlSheetVisible).Select(s => s.Name);
            }
        }

        public IEnumerable<string> AllVisibleSheetNames
        {
            get
            {
                // Sheets also includes chart sheets, hence the dynamic access. The -1 compared
                // below is the value of XlSheetVisibility.xlSheetVisible. As an iterator, nothing
                // is read until the caller enumerates.
                foreach (object o in workbook.Sheets)
                {
                    dynamic sheet = o;
                    if (sheet.Visible != -1)
                    {
                        continue;
                    }

                    dynamic name = sheet.Name;
                    yield return name;
                }
            }
        }

        public Guid GetDocumentId()
        {
            // A cache hit skips the costlier custom-property read entirely.
            if (workbookIdentityToDocumentId.Value.TryGetValue(Identity, out Guid result))
            {
                return result;
            }

            // Whatever comes back is cached below, including Guid.Empty, so later calls return it
            // until the entry is evicted.
            result = workbookPropertiesClient.GetValue<Guid>(DocumentIdPropertyName);

            // Cache for use by the next caller
            workbookIdentityToDocumentId.Value[Identity] = result;

            return result;
        }

        public void SetDocumentId(Guid value)
        {
            // Persists first, then updates the cache, so the cache never holds a value that the
            // property write did not accept.
            workbookPropertiesClient.SetValue(DocumentIdPropertyName, value);

            // Update cache for subsequent access
            workbookIdentityToDocumentId.Value[Identity] = value;
        }

        /// <summary>
        /// Static, so a close handler can evict an entry without a WorkbookClient. The
        /// IsValueCreated check avoids building the dictionary just to remove from it.
        /// </summary>
        public static void RemoveDocumentIdFromCache(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (workbookIdentityToDocumentId.IsValueCreated)
            {
                workbookIdentityToDocumentId.Value.Remove(workbookIdentity);
            }
        }

        public void InitializeForContentLoading()
        {
            // Flush the document id out of cache for the current identity. Note that this
            // doesn't flush it out of persistence in the property dictionary
            if (workbookIdentityToDocumentId.IsValueCreated)
            {
                // The next GetDocumentId misses the cache and rereads the persisted property.
                workbookIdentityToDocumentId.Value.Remove(Identity);
            }
        }

        public bool IsReportingWorkbook
        {
            get
            {
                // Guid.Empty means no id; this read may populate the cache as a side effect.
                return GetDocumentId() != Guid.Empty;
            }
        }

        public IWorksheetClient GetWorksheetClient(Guid sheetKey)
        {
            if (sheetKey.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "sheetKey");
            }

            // Returns null for an unknown key, unlike the name overload, which throws.
            Worksheet worksheet = GetWorksheet(sheetKey);
            return worksheet != null ? new WorksheetClient(worksheet) : null;
        }

        public async Task<IWorksheetClient> TryGetWorksheetClient(Guid sheetKey, TimeSpan timeout)
        {
            // Memoize sheetKey for closure and parameter validation
            if (sheetKey.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "sheetKey");
            }
            // ReSharper disable once ImplicitlyCapturedClosure
            var worksheet = await workbook.Application.TryGet(() => GetWorksheet(sheetKey), timeout).ConfigureAwait(false);
            return worksheet != null ? new WorksheetClient(worksheet) : null;
        }

        public IWorksheetClient GetWorksheetClient(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.");
            }

            // The name match is case-insensitive, as in GetWorksheet(string).
            Worksheet worksheet = GetWorksheet(sheetName);

            if (worksheet == null)
            {
                // Unlike the key overload, an unknown name throws here instead of returning null.
                throw new ArgumentException(FormattableString.Invariant($"Worksheet with name {sheetName} can't be found."), "sheetName");
            }

            return new WorksheetClient(worksheet);
        }

        public IEnumerable<IWorksheetClient> WorksheetClients
        {
            get
            {
                // OfType skips non-worksheet entries, and clients are created lazily on each
                // enumeration.
                return workbook.Worksheets.OfType<Worksheet>().Select(w => new WorksheetClient(w));
            }
        }

        public void DeleteLocationMap(LocationCategory category)
        {
            hiddenSheetHelper.DeleteHiddenSheet(workbook, category);
        }

        public bool ContainsWorksheet(Guid sheetKey)
        {
            // Any stops at the first sheet whose id matches; each check reads a sheet id.
            return workbook.Worksheets.OfType<Worksheet>().Any(s => HasSheetKey(s, sheetKey));
        }

        public IWorksheetClient GetActiveWorksheetClient()
        {
            return new WorksheetClient(workbook.ActiveSheet);
        }

        public string GetXmlPropertyValue(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("The property name cannot be null or empty.");
            }

            // Returns the full XML of the first part in which the XPath finds a node, not the
            // node's own value.
            var part = workbook.CustomXMLParts.OfType<CustomXMLPart>().FirstOrDefault(p => p.SelectSingleNode(propertyName) != null);

            return part?.XML;
        }

        public bool ContainsXmlProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("The property name cannot be null or empty.");
            }

            return workbook.CustomXMLParts.OfType<CustomXMLPart>().Any(p => p.SelectSingleNode(propertyName) != null);
        }

        public string GetDocumentPropertyValue(string propertyName)
        {
            string value = workbookPropertiesClient.GetValue<string>(propertyName);
            return value;
        }

        public void SetDocumentProperty(string propertyName, string value)
        {
            workbookPropertiesClient.SetValue(propertyName, value);
        }

        public void InitializeLocationMap()
        {
            // Single throws unless exactly one element comes back. One category yields one
            // element, which is null when that hidden sheet does not exist, hence the check.
            var spreadsheet = GetLocationMapWorksheets(LocationInfo.DefaultLocationCategory).Single();

            if (spreadsheet != null)
            {
                spreadsheet.Cells.NumberFormat = "General";
            }
        }

        public void ClearDirtyFlag()
        {
            // Marks the workbook as saved without writing it, so IsDirty turns false.
            workbook.Saved = true;
        }

        public void UpdateVersion()
        {
            // CurrentVersion and CurrentRevision report the latest values right away, and
            // StoreVersion then persists them.
            currentVersion = new Lazy<int>(() => LatestWorkbookVersion, false);
            currentRevision = new Lazy<int>(() => LatestWorkbookRevision, false);

            StoreVersion();
        }

        public void StoreVersion()
        {
            // Invariant culture keeps the strings parseable by int.TryParse in GetIntegerProperty
            // on any locale.
            SetDocumentProperty(ReportingVersion, LatestWorkbookVersion.ToString(CultureInfo.InvariantCulture));
            SetDocumentProperty(ReportingRevision, LatestWorkbookRevision.ToString(CultureInfo.InvariantCulture));
        }

        public void CreateLocationMaps()
        {
            // A non-editable workbook is left untouched.
            if (!IsEditable)
            {
                return;
            }

            foreach (LocationCategory category in locationCategories)
            {
                // Called once per category; the returned sheet is not used here.
                hiddenSheetHelper.GetHiddenSheet(FullName, category);
            }
        }

        private bool HasAllLocationMaps
        {
            get
            {
                // True only when every category's hidden sheet is present.
                return GetLocationMapWorksheets(locationCategories).All(s => s != null);
            }
        }

        public WorkbookRuntimeInfo RetrieveWorkbookInfo()
        {
            WorkbookRuntimeInfo info = new WorkbookRuntimeInfo();

            // Get the builtin properties off the workbook
            dynamic properties = workbook.BuiltinDocumentProperties;

            // Creation Date property is a non-nullable DateTime field with a TypeCode of DateTime
            info.CreatedDate = ((DateTime)properties[CreatedDatePropertyName].Value).ToUniversalTime();
            info.Name = workbook.Name;
            info.Path = workbook.FullName;
            // Name and Path come straight from the workbook; Category is cast to string from the
            // dynamic property value.
            info.Category = (string)properties[CategoryPropertyName].Value;

            try
            {
                // Both dates are converted from local time to UTC.
                info.ModifiedDate = ((DateTime)properties[ModifiedDatePropertyName].Value).ToUniversalTime();
            }
            catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x80004005))
            {
                // This particular property won't exist if the file has never been saved;
                // trying to access it triggers error 80004005 (0x80004005)
                info.ModifiedDate = null;
            }

            return info;
        }

        /// <summary>
        /// The params argument shadows the static field of the same name, so callers choose which
        /// categories to look up.
        /// </summary>
        private IEnumerable<Worksheet> GetLocationMapWorksheets(params LocationCategory[] locationCategories)
        {
            if (locationCategories.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "locationCategories");
            }

            // The sequence is lazy, so each enumeration repeats the name-based lookups.
            return locationCategories.Select(l => GetWorksheet(hiddenSheetHelper.GetHiddenSheetName(l)));
        }

        private Worksheet GetWorksheet(Guid sheetKey)
        {
            // SingleOrDefault throws if two worksheets report the same sheet key.
            return workbook.Worksheets.OfType<Worksheet>().SingleOrDefault(s => HasSheetKey(s, sheetKey));
        }

        private Worksheet GetWorksheet(string sheetName)
        {
            // OrdinalIgnoreCase matches Excel, which treats sheet names that differ only in case
            // as the same.
            return workbook.Worksheets.OfType<Worksheet>().SingleOrDefault(s => s.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool HasSheetKey(Worksheet worksheet, Guid sheetKey)
        {
            // A WorksheetClient is created for each check just to read the sheet id.
            return new WorksheetClient(worksheet).GetSheetId().Equals(sheetKey);
        }

        private int GetIntegerProperty(string propertyName, int defaultValue)
        {
            var stringValue = GetDocumentPropertyValue(propertyName);

            // Empty, whitespace or non-numeric text gives the default. Example: "5" gives 5; "abc"
            // gives 0.
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return defaultValue;
            }

            int value;
            return int.TryParse(stringValue, out value) ? value : defaultValue;
        }
        public void SelectLocation(string sheet)
        {
            if (string.IsNullOrEmpty(sheet))
            {
                throw new ArgumentException("Sheet name cannot be null or empty.", "sheet");
            }

            GetWorksheetClient(sheet)?.Focus();
        }

        public void SelectLocation(string sheet, CellAddress address)
        {
            if (string.IsNullOrEmpty(sheet))
            {
                throw new ArgumentException("Sheet name cannot be null or empty.", "sheet");
            }

            var client = GetWorksheetClient(sheet);

            if (client == null)
            {
                // sheet client is null, don't do anything since sheet is not present
                return;
            }

            // Need to use the current sheet to figure out the sheet key
            SelectLocation(LocationHelper.GetLocationInfo(this.FullName, new SheetInfo(client.GetSheetId()), address));
        }

        public void SelectLocation(Guid sheetKey, CellAddress address)
        {
            IWorksheetClient client = GetWorksheetClient(sheetKey);

            if (client == null)
            {
                // sheet client is null, don't do anything since sheet is not present
                return;
            }
            // The location carries both the key and the sheet's current name.
            SheetInfo sheetInfo = new SheetInfo(sheetKey, client.SheetName);
            SelectLocation(LocationHelper.GetLocationInfo(this.FullName, sheetInfo, address));
        }

        public void SelectLocation(ILocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException("locationInfo");
            }

            // Delegation for cell locations
            if (locationInfo is CellLocationInfo cellLocationInfo)
            {
                IWorksheetClient client = null;

                // The key wins when set; the name is tried only for Guid.Empty. With neither,
                // client stays null and nothing is selected.
                if (cellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey != Guid.Empty)
                {
                    client = GetWorksheetClient(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey);
                }
                else if (!string.IsNullOrEmpty(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetName))
                {
                    client = GetWorksheetClient(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetName);
                }

                // An empty cell address selects nothing; the sheet is not even focused.
                if (client == null || cellLocationInfo.CellAddress.IsEmpty)
                {
                    return;
                }

                // The sheet is focused first so the cell selection happens on the now active
                // sheet.
                client.Focus();
                client.SelectCell(cellLocationInfo.CellAddress.Row, cellLocationInfo.CellAddress.Column);
            }
            // Delegation for references of cell locations
            else if (locationInfo is CellReferenceLocationInfo cellRefLocationInfo)
            {
                // Unwraps the reference and recurses into the cell branch above.
                SelectLocation(cellRefLocationInfo.CellLocationInfo);
            }
            // Delegation for sheet locations
            else if (locationInfo is SheetLocationInfo sheetLocationInfo)
            {
                // Uses the key only; an empty key makes GetWorksheetClient throw
                // ArgumentException. Other location types fall through and do nothing.
                GetWorksheetClient(sheetLocationInfo.SheetInfo.SheetKey)?.Focus();
            }
        }

        public void SelectRegion(ILocationInfo firstLocationInfo, ILocationInfo lastLocationInfo)
        {
            if (firstLocationInfo == null)
            {
                throw new ArgumentNullException("firstLocationInfo");
            }
            if (lastLocationInfo == null)
            {
                throw new ArgumentNullException("lastLocationInfo");
            }

            // Both ends must be cell references, otherwise the call throws.
            if (!(firstLocationInfo is CellReferenceLocationInfo firstCellRef)
                || !(lastLocationInfo is CellReferenceLocationInfo lastCellRef))
            {
                throw new InvalidOperationException("Unsupported location type for select region operation");
            }

            IWorksheetClient worksheetClient = null;
            // The target sheet comes from the first location only; the last location's sheet is
            // not consulted.
            Guid sheetKey = firstCellRef.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey;
            string sheetName = firstCellRef.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetName;

            if (sheetKey != Guid.Empty)
            {
                worksheetClient = GetWorksheetClient(sheetKey);
            }
            else if (!string.IsNullOrEmpty(sheetName))
            {
                worksheetClient = GetWorksheetClient(sheetName);
            }

            if (worksheetClient == null)
            {
                return;
            }

            worksheetClient.Focus();
            worksheetClient.SelectRegion(firstLocationInfo, lastLocationInfo);
        }

        public void Activate()
        {
            workbook.Activate();
        }

        public string GetColumnName(int column)
        {
            return Utility.GetExcelColumnName(column);
        }

        public string GetUniqueSheetName(string proposedName)
        {
            var sheetNames = workbook.Worksheets.OfType<Worksheet>().Select(s => s.Name);
            // The proposed name is made unique against worksheet names only; chart sheets are not
            // included in the comparison.
            return Utility.GetUniqueString(proposedName, sheetNames);
        }
    }
}
