/*
 * Base class for spreadsheet locations that ranks them by kind and tests whether two locations are
 * of the same kind. SortOrder puts cells first, then rows, columns, sheets and books. A cell
 * reference takes the rank of the cell location it points to. Locations whose info or identity is
 * not the spreadsheet kind, and unknown types, sort last.
 */
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public abstract class SpreadsheetLocation : Location
    {
        public override int SortOrder
        {
            get
            {
                var locationInfo = LocationInfo as LocationInfo;
                if (locationInfo == null)
                {
                    return int.MaxValue;
                }

                var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
                if (identity == null)
                {
                    return int.MaxValue;
                }

                switch (identity.LocationType)
                {
                    case LocationType.Cell:
                        return 0;

                    case LocationType.Row:
                        return 1;

                    case LocationType.Column:
                        return 2;

                    case LocationType.Sheet:
                        return 3;

                    case LocationType.Book:
                        return 4;

                    case LocationType.CellReference:
                        // The rank is read from the referenced CellLocation; if this object is not
                        // a CellReferenceLocation, it falls back to int.MaxValue.
                        return (this as CellReferenceLocation)?.CellLocation.SortOrder ?? int.MaxValue;

                    default:
                        return int.MaxValue;
                }
            }
        }

        public override bool IsTypeCompatible(Location location)
        {
            // Compatibility compares identities only, so two cells at different addresses are
            // still compatible.
            return location?.LocationInfo.Identity == LocationInfo.Identity;
        }
    }
}
