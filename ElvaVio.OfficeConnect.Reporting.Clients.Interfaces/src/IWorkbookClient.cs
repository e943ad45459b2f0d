using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Client for one workbook: its sheets, hidden XML storage, properties and location maps.
    /// </summary>
    public interface IWorkbookClient : IDocumentContainerClient, IVersionedDocument, ILocationSelectionClient
    {
        IDialogClient DialogClient { get; }

        /// <summary>
        /// XML storage for the whole workbook; the overload taking a Guid stores data against one
        /// sheet's key.
        /// </summary>
        IXmlDataStoreClient<T> GetXmlDataStoreClient<T>() where T : class, IXmlSerializable, new();

        IXmlDataStoreClient<T> GetXmlDataStoreClient<T>(Guid sheetKey) where T : class, IXmlSerializable, new();

        IWorksheetClient GetWorksheetClient(Guid sheetKey);

        IElementSelectionClient GetPartElementSelectionClient(DataSession dataSession, string viewTitle, DateTime reportDate,
             IEnumerable<ILocationInfo> locationsInfo, IEnumerable<EntityIdentity> orderedSelectedEntities);

        /// <summary>
        /// Asynchronous lookup that gives up after the timeout.
        /// </summary>
        Task<IWorksheetClient> TryGetWorksheetClient(Guid sheetKey, TimeSpan timeout);

        IWorksheetClient GetWorksheetClient(string sheetName);

        IEnumerable<IWorksheetClient> WorksheetClients { get; }

        bool ContainsWorksheet(Guid sheetKey);

        IWorksheetClient GetActiveWorksheetClient();

        bool IsEditable { get; }

        bool IsStructureProtected { get; }

        bool IsAnyLocationMapProtected { get; }

        IEnumerable<LocationCategory> LocationCategories { get; }

        bool IsDirty { get; }

        /// <summary>
        /// The count in CountOfSheetsSelected matches this selection.
        /// </summary>
        IEnumerable<string> SelectedSheetNames { get; }

        IEnumerable<IWorksheetClient> SelectedWorksheetClients { get; }

        /// <summary>
        /// Two lists are kept: visible worksheets only, and all visible sheets including other
        /// sheet types.
        /// </summary>
        IEnumerable<string> AllVisibleWorksheetNames { get; }

        IEnumerable<string> AllVisibleSheetNames { get; }

        int CountOfSheetsSelected { get; }

        /// <summary>
        /// Document properties and XML properties are kept apart; use ContainsXmlProperty to tell a
        /// missing XML property from an empty one.
        /// </summary>
        string GetDocumentPropertyValue(string propertyName);

        string GetXmlPropertyValue(string propertyName);

        /// <summary>
        /// Returns if the workbook contains the specified XmlProperty
        /// </summary>
        /// <param name="propertyName">The xml property name</param>
        bool ContainsXmlProperty(string propertyName);

        void SetDocumentProperty(string propertyName, string value);

        /// <summary>
        /// InitializeLocationMap sets up the map, while CreateLocationMaps rebuilds the maps from
        /// the cell content.
        /// </summary>
        void InitializeLocationMap();

        void DeleteLocationMap(LocationCategory category);

        /// <summary>
        /// Resets the IsDirty flag, for example after the workbook is saved.
        /// </summary>
        void ClearDirtyFlag();

        void SelectLocation(ILocationInfo locationInfo);

        void SelectRegion(ILocationInfo firstLocation, ILocationInfo lastLocation);

        void Activate();

        WorkbookRuntimeInfo RetrieveWorkbookInfo();

        /// <summary>
        /// Converts the web rows/column address to an Excel row/column address
        /// </summary>
        string GetColumnName(int column);

        /// <summary>
        /// Gets a sheet name that is unique for the current workbook.
        /// </summary>
        /// <param name="proposedName">
        /// The proposed name.
        /// This value will be simplified as needed to become valid.
        /// It will be returned if it is already unique.
        /// </param>
        /// <returns>A valid, unique name.</returns>
        string GetUniqueSheetName(string proposedName);

        /// <summary>
        /// Regenerate location maps from content
        /// </summary>
        void CreateLocationMaps();

        /// <summary>
        /// Prepares the workbook before content is loaded into it.
        /// </summary>
        void InitializeForContentLoading();
    }
}
