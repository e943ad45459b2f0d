using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// The purpose of this class better encapsulate the <see cref="ReportCriteria"/>, <see cref="PartSuppressions"/>, and <see cref="ReportLabel"/> when considering their effect on a particular coordinate - just a cell or the combination of a row and column
    /// </summary>
    public sealed class CoordinateProperties
    {
        /// <summary>
        /// When true, calendar criteria are resolved against the calendar provider at enumeration
        /// time; when false, the stored unresolved identities are returned instead.
        /// </summary>
        private bool isCalendarResolutionRequired;
        /// <summary>
        /// Only read when isCalendarResolutionRequired is false; it may be null or empty.
        /// </summary>
        private IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities;

        /// <summary>
        /// Private so instances come only from the Create factories.
        /// </summary>
        private CoordinateProperties()
        {
        }

        /// <summary>
        /// Gets the <see cref="ReportCriteria"/>.
        /// </summary>
        public ReportCriteria Criteria { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ReportCriteria"/> contains any date parts.
        /// </summary>
        public bool HasDateParts
        {
            get
            {
                // True only when some element set holds a DatePartCalendarElement; a null Criteria
                // gives false.
                return Criteria?.ElementSets.Any(e => e.ElementIdentities(ReportElementFilterOptions.AllEnabled | ReportElementFilterOptions.CalendarElements).OfType<DatePartCalendarElement>().Any()) == true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is any criteria being applied to this coordinate.
        /// </summary>
        public bool HasCriteria => Criteria?.HasElementSets == true;

        /// <summary>
        /// Gets a value indicating whether there are any unique properties being applied to this coordinate.
        /// </summary>
        public bool HasProperties => Label != null || Suppressions != null;

        /// <summary>
        /// Gets the coordinate where these properties are being an applied.
        /// </summary>
        public CellAddress CoordinateAddress { get; private set; }

        /// <summary>
        /// Gets the row or column's <see cref="ReportLabel"/> if present.
        /// </summary>
        public ReportLabel Label { get; private set; }

        /// <summary>
        /// Gets the row or column's <see cref="PartSuppressions"/> if present.
        /// </summary>
        public PartSuppressions Suppressions { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReportElementIdentity"/> of the Group where these properties were retrieved.
        /// </summary>
        public ReportElementIdentity GroupElement { get; private set; }

        /// <summary>
        /// Gets a value indicating whether these properties represent a coordinate that is within a report hierarchy.
        /// </summary>
        public bool IsInHierarchy { get; private set; }

        /// <summary>
        /// This method creates a basic object to encapsulate a <see cref="ReportPart"/>.
        /// </summary>
        /// <param name="reportPart">The <see cref="ReportPart"/> which may contain elements contributing to Criteria, Label, Suppressions, or GroupElement properties.</param>
        /// <param name="cellAddress">The address the ReportPart was retrieved from.</param>
        /// <param name="isCalendarResolutionRequired">Indicates whether the unresolvedCalendarIdentites need to be resolved.</param>
        /// <param name="unresolvedCalendarIdentities">A list of calendar elements present in the ReportPart that have been left unresolved.</param>
        /// <returns>The newly created CoordinateProperties object.</returns>
        public static CoordinateProperties Create(ReportPart reportPart, CellAddress cellAddress, bool isCalendarResolutionRequired, IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities)
        {
            // Uses the part's own criteria unchanged, with no group element and not in a
            // hierarchy; returns null when reportPart is null.
            return InternalCreate(reportPart, cellAddress, reportPart?.Criteria, isCalendarResolutionRequired, unresolvedCalendarIdentities, null, false);
        }

        internal static CoordinateProperties Create(CellAddress cellAddress, ReportCriteria criteria, ReportLabel label, PartSuppressions suppressions, bool isCalendarResolutionRequired, IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities, ReportElementIdentity groupElement, bool isInHierarchy)
        {
            // Builds the object directly from the given values with no null checks, so Criteria,
            // Label and Suppressions may all be null.
            return new CoordinateProperties()
            {
                Criteria = criteria,
                CoordinateAddress = cellAddress,
                Label = label,
                Suppressions = suppressions,
                unresolvedCalendarIdentities = unresolvedCalendarIdentities,
                isCalendarResolutionRequired = isCalendarResolutionRequired,
                GroupElement = groupElement,
                IsInHierarchy = isInHierarchy
            };
        }

        internal static CoordinateProperties Create(CellAddress cellAddress, ReportCriteria criteria, ReportLabel label, PartSuppressions suppressions, bool isCalendarResolutionRequired, IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities)
        {
            return Create(cellAddress, criteria, label, suppressions, isCalendarResolutionRequired, unresolvedCalendarIdentities, null, false);
        }

        /// <summary>
        /// This method creates a basic object to encapsulate a <see cref="ReportPart"/>, by taking into consideration options from the <see cref="CriteriaHelper"/> to take into account how to handle aspects of the CriteriaProviderOpts.
        /// </summary>
        /// <param name="reportPart">The <see cref="ReportPart"/> which may contain elements contributing to Criteria, Label, Suppressions, or GroupElement properties.</param>
        /// <param name="cellAddress">The address the ReportPart was retrieved from.</param>
        /// <param name="criteriaHelper">A helper object that tells the method how to apply criteria options, such as currency insertion for leaf contexts.</param>
        /// <returns>The newly created CoordinateProperties object.</returns>
        public static CoordinateProperties Create(ReportPart reportPart, CellAddress cellAddress, CriteriaHelper criteriaHelper)
        {
            return Create(reportPart, cellAddress, criteriaHelper, null, false);
        }

        /// <summary>
        /// This method creates a basic object to encapsulate a <see cref="ReportPart"/>, by taking into consideration options from the <see cref="CriteriaHelper"/> that determines how  aspects of the CriteriaProviderOpts should be handled.
        /// </summary>
        /// <param name="reportPart">The <see cref="ReportPart"/> that is represented by this CoordinateProperties.</param>
        /// <param name="cellAddress">The <see cref="CellAddress"/> that the <see cref="ReportPart"/> was retrieved from.</param>
        /// <param name="criteriaHelper">A helper object that tells the method how to apply criteria options, such as currency insertion for leaf contexts.</param>
        /// <param name="groupElement">The <see cref="ReportElementIdentity"/> that represents the group this <see cref="CoordinateProperties"/> was taken from.</param>
        /// <param name="isInHierarchy">Whether or not this <see cref="CoordinateProperties"/> represents a cell in the center of a narrative report hierarchy.</param>
        public static CoordinateProperties Create(ReportPart reportPart, CellAddress cellAddress, CriteriaHelper criteriaHelper, ReportElementIdentity groupElement, bool isInHierarchy)
        {
            // A null criteriaHelper gives null criteria. Calendar resolution is always requested
            // here, so no unresolved identities are passed.
            var criteria = criteriaHelper?.UpdateCriteria(reportPart?.Criteria);
            return InternalCreate(reportPart, cellAddress, criteria, true, null, groupElement, isInHierarchy);
        }

        /// <summary>
        /// This method creates a collection of <see cref="ReportElementIdentity"/> using the criteria associated with the <see cref="CoordinateProperties"/> object. 
        /// </summary>
        /// <param name="instance">requires an instance of the <see cref="DataInstance"/> to distiguish the elements to be returned.</param>
        /// <param name="calendarProvider">requires the calendarProvider which will be used to convert relative calendar elements to phyiscal calendar elements, if there are any present.</param>
        /// <param name="reportDate">The reportDate that should be used for looking up relative calendar elements.</param>
        /// <returns>A single report element criteria containing all elements in the criteria.</returns>
        public ReportElementCriteria ToElementCriteria(DataInstance instance, ICalendarProvider calendarProvider, DateTime reportDate, bool excludeCalendarDateParts)
        {
            // The instance is checked before Criteria, so a null instance throws even when there
            // is no criteria.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (Criteria == null)
            {
                // Returns null rather than an empty criteria, so callers can tell that no criteria
                // was present.
                return null;
            }

            return new ReportElementCriteria(GetElementIdentities(instance, calendarProvider, reportDate, excludeCalendarDateParts));
        }

        /// <summary>
        /// This method creates a collection of <see cref="ReportElementIdentity"/> using the criteria associated with the <see cref="CoordinateProperties"/> object. 
        /// </summary>
        /// <param name="instance">requires an instance of the <see cref="DataInstance"/> to distiguish the elements to be returned.</param>
        /// <param name="calendarProvider">requires the calendarProvider which will be used to convert relative calendar elements to phyiscal calendar elements, if there are any present.</param>
        /// <param name="reportDate">The reportDate that should be used for looking up relative calendar elements.</param>
        /// <returns>A single report element criteria containing all elements in the criteria.</returns>
        public ReportElementCriteria ToElementCriteria(DataInstance instance, ICalendarProvider calendarProvider, DateTime reportDate)
        {
            return ToElementCriteria(instance, calendarProvider, reportDate, false);
        }

        /// <summary>
        /// This method creates a collection of <see cref="ReportElementIdentity"/> using the criteria associated with the <see cref="CoordinateProperties"/> object. 
        /// </summary>
        /// <param name="instance">requires an instance of the <see cref="DataInstance"/> to distiguish the elements to be returned.</param>
        /// <param name="calendarProvider">requires the calendarProvider which will be used to convert relative calendar elements to phyiscal calendar elements, if there are any present.</param>
        /// <param name="reportDate">The reportDate that should be used for looking up relative calendar elements.</param>
        /// <returns>An enumeration of ReportElementIdentity objects.</returns>
        public IEnumerable<ReportElementIdentity> GetElementIdentities(DataInstance instance, ICalendarProvider calendarProvider, DateTime reportDate, bool excludeCalendarDateParts)
        {
            // Iterator method: these checks only run when enumeration starts, not when the method
            // is called.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (calendarProvider == null)
            {
                throw new ArgumentNullException(nameof(calendarProvider));
            }

            if (Criteria == null)
            {
                yield break;
            }

            // When calendar resolution is required, calendar elements are held back here and
            // emitted, resolved, below; otherwise all dimensional elements pass through as stored.
            foreach (var element in Criteria.GetElementIdentities(instance, isCalendarResolutionRequired ? ReportElementFilterOptions.AllEnabled | ReportElementFilterOptions.StandardElements : ReportElementFilterOptions.AllEnabled))
            {
                yield return element;
            }

            if (isCalendarResolutionRequired)
            {
                var allCalendarElements = Criteria.GetElementIdentities(instance, ReportElementFilterOptions.AllEnabled | ReportElementFilterOptions.CalendarElements).Cast<CalendarElementIdentity>();
                // Stays null unless date parts are excluded, and is only read in that case.
                IEnumerable<CalendarElementIdentity> filteredCalendarElements = null;

                if (excludeCalendarDateParts)
                {
                    filteredCalendarElements = allCalendarElements.Where(c => !(c is DatePartCalendarElementIdentity));
                }

                // The check is on all calendar elements, so resolution is attempted even when
                // every one is a date part that the filter removed.
                if (allCalendarElements.Any())
                {
                    FilteredElementIdentitySet filteredIdentitySet = CalendarElementResolver.GetResolvedCalendarIdentitySet(calendarProvider, excludeCalendarDateParts ? filteredCalendarElements : allCalendarElements, reportDate);
                    // If nothing resolved, all calendar elements go out unresolved, including date
                    // parts that excludeCalendarDateParts would have dropped.
                    if (!filteredIdentitySet.HasResolvedCalendarIdentities)
                    {
                        foreach (var cachedCalendarIdentity in allCalendarElements)
                        {
                            yield return cachedCalendarIdentity;
                        }
                    }
                    else
                    {
                        // Add all the dynamic identities with the parts expanded
                        foreach (ReportElementIdentity id in filteredIdentitySet.AllIdentities)
                        {
                            yield return id;
                        }
                    }
                }
            }
            else if (!unresolvedCalendarIdentities.IsNullOrEmpty())
            {
                foreach (var unresolvedCalendarIdentity in unresolvedCalendarIdentities)
                {
                    yield return unresolvedCalendarIdentity;
                }
            }
        }

        private static CoordinateProperties InternalCreate(ReportPart reportPart, CellAddress cellAddress, ReportCriteria criteria, bool isCalendarResolutionRequired, IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities, ReportElementIdentity groupElement, bool isInHierarchy)
        {
            if (reportPart != null)
            {
                // Only label parts contribute a label; the content cast yields null if it is not a
                // ReportLabel.
                return Create(cellAddress, criteria, reportPart.IsLabel ? reportPart.Content as ReportLabel : null, reportPart.Suppressions, isCalendarResolutionRequired, unresolvedCalendarIdentities, groupElement, isInHierarchy);
            }

            return null;
        }
    }
}
