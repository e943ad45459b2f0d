using System;

namespace Jalvono.MAX.Common.DataModel
{
    /// <summary>
    /// Request for creating a predefined filter.
    /// </summary>
    public class CreatePredefinedFilterRequest
    {
        /// <summary>
        /// Type of predefined filter to create
        /// </summary>
        public PredefinedFilterType FilterType { get; set; }

        /// <summary>
        /// The name of the section where we should save the filters
        /// </summary>
        public string ContentSectionName { get; set; }

        /// <summary>
        /// Section Id that we should save the filter on
        /// </summary>
        public string SectionId { get; set; }

        /// <summary>
        /// The user for the filter, so everyone can see their filters
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The 'after date' to use for the predefined filter
        /// </summary>
        public DateTime DateAfter { get; set; }
        /// <summary>
        /// The 'before date' to use for the predefined filter
        /// </summary>
        public DateTime DateBefore { get; set; }
        /// <summary>
        /// Specific date value to use for the predefined filter
        /// </summary>
        public DateTime DateSpecific { get; set; }
        /// <summary>
        /// Custom 'string' value for the predefined filter
        /// </summary>
        public string CustomValue { get; set; }
    }
}
