using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.DataModel 
{
    /// <summary>
    /// Package of filter parameters (that we can serialize and send over service interface)
    /// </summary>
    [Serializable]
    public class FilterParameterPackage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FilterParameterPackage()
        {
            // Starts with an empty collection so callers can add parameters at once; the setter
            // can still replace it with null or a fixed-size list.
            this.Filters = new System.Collections.ObjectModel.Collection<FilterParameter<ReviewFilterField>>();
        }

        /// <summary>
        /// Handles defining if this is a predefined filter
        /// </summary>
        public PredefinedFilterType? PredefinedFilterType { get; set; }

        /// <summary>
        /// List of filter parameters that make up our filters.
        /// This uses an IList interface reference, rather than a concrete instance.
        /// </summary>
        public IList<FilterParameter<ReviewFilterField>> Filters { get; set; }

        /// <summary>
        /// Identifier to identify this filter, used for NR1.1
        /// </summary>
        public string SectionId { get; set; }

        /// <summary>
        /// Simple boolean flag to identify section based filters.
        /// </summary>
        public bool IsSectionBasedFilter 
        { 
            get 
            {
                // A filter counts as section based only when it is predefined and also carries a
                // usable section id.
                if (!this.PredefinedFilterType.HasValue)
                    return false;

                //if the section id is null, return false
                if (String.IsNullOrEmpty(this.SectionId)) 
                    return false;

                //if the id is empty, return false
                if (this.SectionId == Guid.Empty.ToString())
                    return false;

                // Reached only with a predefined type and a non-empty section id that is not the
                // all-zero Guid text.
                return true;
            }
        }
    }

}
