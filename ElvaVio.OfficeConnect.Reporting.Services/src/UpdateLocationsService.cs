/*
 * Re-resolves the stored locations of report parts on a sheet through the location manager and
 * writes the refreshed locations back into the sheet's report definition. For each sheet, a fresh
 * location cache is created. GetUpdateLocationInfo then compares each part's old cell address with
 * its refreshed one to collect parts to move or delete, rewriting suppression locations as it
 * goes. The changes are applied, hierarchies invalidated by moved parts are removed, and a
 * SheetChanged event is raised unless suppressed. The Update overloads discard the caches, while
 * the UpdateAndGet variants return them to callers who clear them later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public class UpdateLocationsService : IUpdateLocationsService
	{
	    private readonly ILocationManager locationManager;
	    private readonly DocumentManager documentManager;
        private readonly Document document;
        /// <summary>
        /// False unless the four-argument constructor sets it; when true, sheet changes are applied
        /// without notifying the DocumentManager.
        /// </summary>
        private readonly bool suppressDocumentManagerEvents;

        public UpdateLocationsService(ILocationManager locationManager, DocumentManager documentManager, Document document)
	    {
	        this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
	        this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
	        this.document = document ?? throw new ArgumentNullException(nameof(document));
	    }

	    public UpdateLocationsService(ILocationManager locationManager, DocumentManager documentManager, Document document, bool suppressDocumentManagerEvents): this(locationManager, documentManager, document)
	    {
            this.suppressDocumentManagerEvents = suppressDocumentManagerEvents;
	    }

	    public void Update(string bookName, bool deletePartsWithoutLocation)
		{
		    // Only the side effects matter here, so the caches built for each sheet are cleared
		    // straight away.
		    var cacheCollection = UpdateAndGetLocationCaches(bookName, deletePartsWithoutLocation);
		    cacheCollection?.Clear();
        }

		public void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
		{
		    var cache = UpdateAndGetLocationCache(bookName, sheet, deletePartsWithoutLocation);
		    if (cache != null)
		    {
		        cache.Clear();
		    }
        }

	    public LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation)
	    {
	        if (string.IsNullOrEmpty(bookName))
	            throw new ArgumentException(@"Value can't be null or empty.", nameof(bookName));

	        // Each sheet's cache is keyed by its Id; a sheet without a ReportSheetDefinition
	        // throws InvalidOperationException out of this loop.
	        var cacheCollection = new LocationCacheCollection();
	        foreach (var sheet in document.Sheets)
	        {
	            var cache = UpdateAndGetLocationCache(bookName, sheet, deletePartsWithoutLocation);
	            cacheCollection.AddCache(sheet.Id, cache);
	        }

	        return cacheCollection;
	    }

	    public ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
	    {
            if (string.IsNullOrEmpty(bookName))
	            throw new ArgumentException(@"Value can't be null or empty.", nameof(bookName));

            if (sheet == null) throw new ArgumentNullException(nameof(sheet));

            // This cache is passed to every location lookup for this sheet and is returned to the
            // caller, who is responsible for clearing it.
            var cache = locationManager.CreateCache();
            
            try
            {
                TimingEventSource.Log.EventStarted(EventType.UpdateLocations, sheet.Id.ToString());

                var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // The timing event is still completed by the finally block when this throws.
                if (sheetDefinition == null)
                {
                    throw new InvalidOperationException("No report sheet definition found in the given sheet.");
                }

                var updateLocationsInfo = GetUpdateLocationInfo(bookName, sheet, sheetDefinition, deletePartsWithoutLocation, cache);

                bool modified = false;

                // Locations are assigned only now, after GetParts has been fully enumerated, so
                // the part collection is not changed mid-iteration.
                foreach (var part in updateLocationsInfo.PartsToUpdate)
                {
                    part.Item1.Location = part.Item2;
                    modified = true;
                }

                // Parts are removed by their old location, and modified is set only when
                // RemovePart reports a removal.
                if (deletePartsWithoutLocation)
                {
                    foreach (var part in updateLocationsInfo.PartsToDelete)
                    {
                        if (sheetDefinition.RemovePart(part.Location))
                        {
                            modified = true;
                        }
                    }

                    if (!updateLocationsInfo.LocatonsToDelete.IsNullOrEmpty())
                    {
                        locationManager.RemoveLocations(updateLocationsInfo.LocatonsToDelete);
                    }
                }

                // Updated parts already carry their new locations here, so hierarchies are
                // validated against where the moved parts now sit.
                var invalidHierarchies = ValidateHierarchiesHelper.GetInvalidHierarchies(sheetDefinition, updateLocationsInfo.PartsToUpdate.Select(p => p.Item1.Location));

                if (invalidHierarchies.Any())
                {
                    RemoveHierarchyAction.Execute(sheet, invalidHierarchies);
                }

                // Hierarchy removal alone does not set modified, so only moved or deleted parts
                // raise SheetChanged.
                if (!suppressDocumentManagerEvents && modified)
                {
                    documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateLocations, sheet.Id.ToString());
            }

	        return cache;
        }

        #region Helpers

	    private UpdateLocationsInfo GetUpdateLocationInfo(
	        string bookName, 
	        Sheet sheet, 
	        ReportSheetDefinition sheetDefinition, 
	        bool deletePartsWithoutLocation,
	        ILocationCache locationCache
	    )
	    {
			var partsToDelete = new List<Part>();
		    var locationsToDelete = new List<Location>();
		    var partsToUpdate = new List<(ReportPart, Location)>();
		    
		    // Example: a part stored at B2 that now resolves to D2 goes into partsToUpdate. If it
		    // resolves to an empty address, it is deleted only when deletePartsWithoutLocation is
		    // set. If it still resolves to B2, nothing is queued.
		    foreach (var reportPart in sheetDefinition.GetParts())
		    {
                var partCellAddress = LocationHelper.GetCellAddress(reportPart.Location);
		        // The lookup uses the part's stored location info qualified with bookName and the
		        // sheet Id, going through the sheet's shared cache.
		        var updatedLocation = locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheet.Id, reportPart.Location.LocationInfo), locationCache);
		        var updatedPartCellAddress = LocationHelper.GetCellAddress(updatedLocation);

			    if (deletePartsWithoutLocation && partCellAddress != CellAddress.Empty && updatedPartCellAddress == CellAddress.Empty)
			    {
				    // We have a part that has a location but it is empty after updating, delete the part.
				    partsToDelete.Add(reportPart);
			    }

			    // This also catches a part whose old address was empty but which now resolves to a
			    // cell.
			    if (updatedPartCellAddress != CellAddress.Empty && partCellAddress != updatedPartCellAddress)
			    {
				    // We have an updated location. Update the location in the part after the foreach loop to
				    // avoid Collection Modified exception during while enumerating. 
				    partsToUpdate.Add((reportPart, updatedLocation));
			    }

			    // We have the old location in the suppressions so we need to store that old location and update it 
			    // with updated location
			    if (reportPart.Suppressions.SuppressionLocations.Count > 0)
			    {
				    // Suppressions are rewritten immediately rather than deferred, since they are
				    // a collection separate from the parts being enumerated.
				    UpdateLocationsInSuppressions(bookName, sheet.Id, reportPart.Suppressions, locationCache);
			    }
		    }

		    return new UpdateLocationsInfo
		    {
			    LocatonsToDelete = locationsToDelete,
			    PartsToDelete = partsToDelete,
			    PartsToUpdate = partsToUpdate
		    };
	    }

	    /// <summary>
	    /// The method get all the old suppression locations from the Report part suppressions locations and then updates it 
	    /// to the updated locations. We need the updated locations when we go for saving the report definition
	    /// sheet to sheet part definition.
	    /// </summary>
	    private void UpdateLocationsInSuppressions(string bookName, Guid sheetKey, PartSuppressions suppressions, ILocationCache locationCache)
	    {
	        var locationsToRemove = new List<Location>();
	        var oldSuppressionLocations = new List<Location>();
	        bool isSuppressionLocationChanged = false;

	        // Each entry falls into one of three cases. If it had an address that now resolves to
	        // nothing, it is dropped and its location removed from the manager. If it resolves to
	        // some address, the refreshed location replaces it. If it was empty and stays empty,
	        // it is kept unchanged.
	        foreach (var suppressionLocation in suppressions.SuppressionLocations)
	        {
	            var oldCellAddress = LocationHelper.GetCellAddress(suppressionLocation);
	            var updatedLocation = locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheetKey, suppressionLocation.LocationInfo), locationCache);
	            var updatedLocationCellAddress = LocationHelper.GetCellAddress(updatedLocation);

	            if (oldCellAddress != CellAddress.Empty && updatedLocationCellAddress == CellAddress.Empty)
	            {
	                // We have removed a suppression location from the part so remove that from the suppressions.
	                locationsToRemove.Add(GetLocationToRemove(suppressionLocation, bookName, sheetKey));
	                isSuppressionLocationChanged = true;

                    continue;
	            }

	            if (updatedLocationCellAddress != CellAddress.Empty)
	            {
	                // We have an updated location so we need to save that in the part definition.
	                oldSuppressionLocations.Add(updatedLocation);
	                // A refreshed address identical to the old one still counts as a change, so
	                // the list is rebuilt whenever any entry resolves.
	                isSuppressionLocationChanged = true;
                    continue;
	            }

	            oldSuppressionLocations.Add(suppressionLocation);
	        }

	        // We have updated locations in the suppression.
	        if (isSuppressionLocationChanged)
	        {
	            // Clearing and then re-adding keeps the surviving entries in their original order,
	            // with refreshed ones substituted in place.
	            suppressions.ClearSuppressionLocations();
	            suppressions.AddSuppressionLocations(oldSuppressionLocations);
	        }

	        // We need to make sure to remove the locations that we have cleared from the
	        // suppression locations.
	        if (locationsToRemove.Count > 0)
	        {
	            // Removal happens after the list is rebuilt, using book-qualified locations
	            // created by GetLocationToRemove rather than the stored ones.
	            locationManager.RemoveLocations(locationsToRemove);
	        }
	    }

	    private Location GetLocationToRemove(Location location, string bookName, Guid sheetKey)
	    {
	        // Builds a location for the manager to remove from the stored info, qualified with
	        // bookName and sheetKey.
	        return locationManager.CreateLocation(LocationHelper.GetLocationInfo(bookName, sheetKey, location.LocationInfo));
	    }

	    #endregion

	    /// <summary>
	    /// Carries the per-sheet plan from GetUpdateLocationInfo to UpdateAndGetLocationCache;
	    /// PartsToUpdate pairs each part with its refreshed location.
	    /// </summary>
	    private class UpdateLocationsInfo
		{
		    public IEnumerable<Location> LocatonsToDelete { get; set; }
		    public IEnumerable<Part> PartsToDelete { get; set; }
		    public IEnumerable<(ReportPart, Location)> PartsToUpdate { get; set; }
	    }
	}
}
