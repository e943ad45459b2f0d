/*
 * Abstract base for spreadsheet location managers. Subclasses supply caching, creation, lookup,
 * removal and update of locations. This class builds identities from XML, creates empty locations
 * through LocationFactory and raises the two notification events. Derived classes call
 * OnDuplicateLocationsFound and the protected OnLocationsChanged when their stores change. The
 * public OnLocationsChanged overload lets outside code announce a change to one sheet, marked as
 * manually triggered.
 */
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	public abstract class SpreadsheetLocationManager : ILocationManager
	{
		public abstract ILocationCache CreateCache();

		public abstract Location CreateLocation(ILocationInfo locationInfo);

		public abstract Location CreateLocation(ILocationInfo locationInfo, bool addToDataContainer);

		public abstract IEnumerable<CreateLocationResult> CreateLocations(IEnumerable<CreateLocationArguments> locationInfo);

		public abstract void CreateLocations(IEnumerable<ILocationInfo> locationInfo);

		public abstract Location GetLocation(ILocationInfo locationInfo);

		public abstract Location GetLocation(ILocationInfo locationInfo, ILocationCache locationCache);

		public abstract Location GetLocation(ILocationInfo locationInfo, bool create);

		public abstract Location GetLocation(ILocationInfo locationInfo, bool create, ILocationCache locationCache);

		public abstract IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo);

		public abstract IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, bool create);

		public abstract void RemoveLocation(Location location);

		public abstract void RemoveLocations(IEnumerable<Location> locations);

		public abstract void UpdateLocation(Location location, ILocationInfo newLocationInfo);

		public abstract bool ContainsLocation(IEnumerable<ILocationInfo> locationsInfo);

		public event EventHandler<DuplicateLocationsFoundEventArgs> DuplicateLocationsFound;

		public event EventHandler<LocationsChangedEventArgs> LocationsChanged;

		/// <summary>
		/// Expects the element that carries the "type" attribute; parsing is handed to
		/// SpreadsheetLocationInfoIdentity.FromXml.
		/// </summary>
		public LocationInfoIdentity CreateIdentity(System.Xml.Linq.XElement locationElement)
		{
			if (locationElement == null)
			{
				throw new ArgumentNullException("locationElement");
			}

			return SpreadsheetLocationInfoIdentity.FromXml(locationElement);
		}

		public Location CreateEmptyLocation(LocationInfoIdentity identity)
		{
			if (identity == null)
			{
				throw new ArgumentNullException("identity");
			}

			return LocationFactory.Create(identity);
		}

		protected void OnDuplicateLocationsFound(DuplicateLocationsFoundEventArgs e)
		{
			// Copying the delegate to a local stops a concurrent unsubscribe from nulling it
			// between the check and the call.
			var handler = DuplicateLocationsFound;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected void OnLocationsChanged(string bookName)
		{
			var handler = LocationsChanged;
			if (handler != null)
			{
				// This book-only change leaves SheetName null and IsManuallyTriggered false.
				handler(this, new SpreadsheetLocationsChangedEventArgs(bookName));
			}
		}

		/// <summary>
		/// All three arguments are validated before the event is raised, even when no handler is
		/// subscribed.
		/// </summary>
		public void OnLocationsChanged(LocationInfoIdentity identity, string bookName, string sheetName)
		{
			if (identity == null)
			{
				throw new ArgumentNullException("identity");
			}

			if (string.IsNullOrEmpty(bookName))
			{
				throw new ArgumentException("Value can't be null or empty.", "bookName");
			}

			if (string.IsNullOrEmpty(sheetName))
			{
				throw new ArgumentException("Value can't be null or empty.", "sheetName");
			}

			var handler = LocationsChanged;
			if (handler != null)
			{
				handler(this, new SpreadsheetLocationsChangedEventArgs(bookName, sheetName, true));
			}
		}
	}
}
