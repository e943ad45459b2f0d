/*
 * Bit flags for element tree content that combine with bitwise OR; the trailing names are aliases
 * for earlier bits.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    [Flags]
    public enum ElementTreeContentOptions
    {
        None = 0,
        ExcludeContexts = 1,
        IncludeDateParts = 2,
        IncludeRelativeTimeNode = 4,
        ExcludeMetadataElements = 8,
        Instances = 16,
        Directory = 32,

        /// <summary>
        /// Each alias shares its target's bit, so testing one also tests the other.
        /// </summary>
        IncludeCalendarDateParts = IncludeDateParts,
        ComponentDates = IncludeDateParts,
        IncludeRelativeDateRanges = IncludeRelativeTimeNode,
    }
}
