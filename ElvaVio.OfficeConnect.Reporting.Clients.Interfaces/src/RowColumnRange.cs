/*
 * A validated, keyed run of locations that together form one contiguous block of whole rows or
 * whole columns. The constructor copies the locations into a list and turns each into a cell
 * address. It rejects empty input, addresses that are neither row nor column, mixed axes and gaps,
 * then records which axis it found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class RowColumnRange<T> where T : IEquatable<T>
    {
        public T Id { get; }
        public IList<Location> Locations { get; }
        public bool IsRowRange { get; }

        public RowColumnRange(T rangeId, IEnumerable<Location> locations)
        {
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(locations));
            }

            Id = rangeId;
            // ToList copies the input, so later changes to the caller's sequence do not reach
            // Locations.
            Locations = locations.ToList();

            // Null until the first address sets it; the non-empty check above ensures it has a
            // value after the loop.
            bool? range = null;

            // Verify that all addresses in this locations belong to the same axis
            var cellAddresses = Locations.Select(l => LocationHelper.GetCellAddress(l)).ToList();
            foreach (var address in cellAddresses)
            {
                if (address.IsEmpty)
                {
                    throw new InvalidOperationException("Locations with empty cell addresses are not allowed.");
                }

                if (!address.IsRow && !address.IsColumn)
                {
                    throw new InvalidOperationException("Only row or column locations are allowed.");
                }

                // Example: row, row, column throws at the column, because range is true while
                // IsRow is false.
                if (range.HasValue && (range.Value != address.IsRow))
                {
                    throw new InvalidOperationException("All locations in this range must be either rows or columns and can't be a mix of them.");
                }

                range = address.IsRow;
            }

            // Contiguity is checked over all addresses together, after every per-address check has
            // passed.
            if (!cellAddresses.AreContiguous())
            {
                throw new InvalidOperationException("Locations that are not contiguous are not allowed.");
            }

            IsRowRange = range.Value;
        }
    }
}
