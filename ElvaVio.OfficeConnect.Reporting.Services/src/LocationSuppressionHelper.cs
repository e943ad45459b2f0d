using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Tracks the suppression status of all the location within a block range to mimic Excel features and for ease of removing them later when writing
    /// back to document model.
    /// </summary>
    internal class LocationSuppressionHelper
    {
        /// <summary>
        /// Keys are row addresses with column 0 and column addresses with row 0; true means hidden,
        /// and a key that is absent is treated as visible.
        /// </summary>
        private readonly ConcurrentDictionary<CellAddress, bool> suppressedAddresses
            = new ConcurrentDictionary<CellAddress, bool>();

        #region Suppression locators
        private readonly bool displayZeroForBlank;

        private readonly bool suppressZeroRows;
        private readonly bool suppressBlankRows;
        private readonly bool suppressZeroColumns;
        private readonly bool suppressBlankColumns;
        #endregion

        /// <summary>
        /// Only the row and column keys whose entry is true.
        /// </summary>
        public IEnumerable<CellAddress> HiddenLocations => suppressedAddresses
            .Where(v => v.Value)
            .Select(v => v.Key);

        public LocationSuppressionHelper(bool displayZeroForBlank, ReportSuppressions reportSuppressions)
        {
                this.displayZeroForBlank = displayZeroForBlank;

                suppressZeroRows = ((reportSuppressions & ReportSuppressions.ZeroRows) == ReportSuppressions.ZeroRows);
                suppressBlankRows = ((reportSuppressions & ReportSuppressions.BlankRows) == ReportSuppressions.BlankRows);

                suppressZeroColumns = ((reportSuppressions & ReportSuppressions.ZeroColumns) == ReportSuppressions.ZeroColumns);
                suppressBlankColumns = ((reportSuppressions & ReportSuppressions.BlankColumns) == ReportSuppressions.BlankColumns);
            }

        public void AddResult(CombinedProperties cellProperties, ReportValue value)
        {
            if (cellProperties == null)
            {
                throw new ArgumentNullException(nameof(cellProperties));
            }

            CellAddress rowAddr = new CellAddress(cellProperties.CellAddress.Row, 0);
            CellAddress colAddr = new CellAddress(0, cellProperties.CellAddress.Column);

            // A value that has a value but is not valid counts as neither blank nor zero, so it
            // never suppresses its row or column.
            bool isBlank = (value == null || !value.HasValue);

            // Display zero for blank behavior case.
            // If "DisplayZeroForBlank" is true then blank values are treated as zero values for suppression.
            bool isBlankOrZero = (isBlank && displayZeroForBlank)
                || (value != null && value.HasValue && value.IsValid && value.Value == decimal.Zero);

            // Blank-row suppression only applies when blanks are not shown as zero; otherwise
            // blanks go through the zero rule below.
            bool rowSuppressed = (!displayZeroForBlank && isBlank && ShouldSuppress(cellProperties.RowProperties?.Suppressions?.SuppressNull, suppressBlankRows))
                    || (isBlankOrZero && ShouldSuppress(cellProperties.RowProperties?.Suppressions?.SuppressZero, suppressZeroRows));

            if (rowSuppressed)
            {
                suppressedAddresses.TryAdd(rowAddr, true);
            }
            else
            {
                // One non-suppressed cell keeps the whole row visible; a later suppressed cell
                // cannot flip it back because TryAdd never overwrites an existing entry.
                suppressedAddresses[rowAddr] = false;
            }

            bool colSuppressed = (!displayZeroForBlank && isBlank && ShouldSuppress(cellProperties.ColumnProperties?.Suppressions?.SuppressNull, suppressBlankColumns))
                || (isBlankOrZero && ShouldSuppress(cellProperties.ColumnProperties?.Suppressions?.SuppressZero, suppressZeroColumns));

            if (colSuppressed)
            {
                suppressedAddresses.TryAdd(colAddr, true);
            }
            else
            {
                suppressedAddresses[colAddr] = false;
            }
        }


        /// <summary>
        /// Once all results for the block are processed we can see if any locations are being depended on by other locations, if so, we reset the suppression to false.
        /// This way, any locations that are depended on by another location will be displayed instead of suppressed, and we will suppress all of the locations that
        /// no longer have any dependent locations.
        /// </summary>
        public void EvaluateDependentLocations(IReadOnlyDictionary<CellAddress, IEnumerable<CellAddress>> dependentLocations)
        {
            if (dependentLocations == null)
            {
                throw new ArgumentNullException(nameof(dependentLocations));
            }

            // Starts with every location whose dependencies are all hidden, including one with an
            // empty dependency list, since All is true on an empty sequence.
            List<CellAddress> addressToProcess = new List<CellAddress>(dependentLocations
                .Where(dl => dl.Value.All(IsLocationSuppressed))
                .Select(dl => dl.Key));


            HashSet<CellAddress> ignoreDependentLocations = new HashSet<CellAddress>();
            // Repeats until nothing changes, so hiding one location can cascade to the locations
            // that depend on it. Each key is handled at most once, which makes sure the loop ends.
            while (addressToProcess.Count > 0)
            {
                foreach (var addr in addressToProcess)
                {
                    // This overwrites a false entry, so a location with data is hidden once
                    // everything it depends on is hidden.
                    suppressedAddresses[addr] = true;
                    ignoreDependentLocations.Add(addr);
                }
                addressToProcess.Clear();

                addressToProcess.AddRange(dependentLocations
                    .Where(dl => !ignoreDependentLocations.Contains(dl.Key) && dl.Value.All(IsLocationSuppressed))
                    .Select(dl => dl.Key));
            }

        }

        /// <summary>
        /// Unknown addresses count as visible.
        /// </summary>
        private bool IsLocationSuppressed(CellAddress cellAddress)
        {
            return (suppressedAddresses.TryGetValue(cellAddress, out bool suppressed) && suppressed);
        }

        private static bool ShouldSuppress(bool? suppressionProperty, bool reportSuppression)
        {
            // A cell-level true always suppresses and a cell-level false always blocks; null falls
            // back to the report option. For example, (null, true) gives true and (false, true)
            // gives false.
            return (suppressionProperty == true) || (reportSuppression && suppressionProperty != false);
        }

        internal void AddErrorCell(CellAddress cellAddress)
        {
            CellAddress rowAddress = new CellAddress(cellAddress.Row, 0);
            CellAddress colAddress = new CellAddress(0, cellAddress.Column);

            // An error cell forces its row and column visible, even over an earlier suppression.
            suppressedAddresses[rowAddress] = false;
            suppressedAddresses[colAddress] = false;
        }
    }
}
