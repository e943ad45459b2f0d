using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Location based object tag identifying a cell on a sheet
    /// </summary>
    public class LocationTag : IObjectTag
    {
        /// <summary>
        /// The sheet key for this location tag
        /// </summary>
        public Guid SheetKey { get; }

        /// <summary>
        /// The cell address for this location tag
        /// </summary>
        public CellAddress Address { get; }

        /// <summary>
        /// LocationTag can always be combined
        /// </summary>
        public bool CanBeCombined => true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sheetKey">Sheet key</param>
        /// <param name="address">Cell address</param>
        public LocationTag(Guid sheetKey, CellAddress address)
        {
            SheetKey = sheetKey;
            Address = address;
        }

        /// <summary>
        /// Combine with another tag
        /// </summary>
        /// <param name="tag">Tag to combine with</param>
        public IObjectTag Combine(IObjectTag tag)
        {
            var location = tag as LocationTag;
            // A tag of another type, from another sheet, or at the same address leaves this tag
            // unchanged.
            if (location == null || SheetKey != location.SheetKey || Address.Equals(location.Address))
            {
                return this;
            }

            // Row and column are maximised separately, so (2,5) with (4,3) gives (4,5), which may
            // be neither input address.
            var row = Math.Max(Address.Row, location.Address.Row);
            var column = Math.Max(Address.Column, location.Address.Column);

            return new LocationTag(SheetKey, new CellAddress(row, column));
        }
    }
}
