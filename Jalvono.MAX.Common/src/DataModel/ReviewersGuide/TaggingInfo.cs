using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.DataModel.Tagging;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    /// <summary>
    /// Tagging Information class 
    /// </summary>
    [Serializable]
    public class TaggingInfo
    {
        /// <summary>
        /// Kept nullable so the getter can turn an unset id into an empty string for callers.
        /// </summary>
        private string _elementId = null;

        /// <summary>
        /// Identifier for the mark up in the document
        /// </summary>
        public string MarkupId { get; set; }

        /// <summary>
        /// Getter for the element id value.
        /// </summary>
        public string ElementId 
        {
            get
            {
                // Readers never see null here; an unset or null-assigned id reads back as an empty
                // string.
                if (this._elementId != null)
                    return this._elementId;
                return string.Empty;
            }
            // Null is stored as is and only hidden by the getter, so serializers that read the
            // field directly can still see null.
            set { this._elementId = value; }
        }

        /// <summary>
        /// Gets or sets the ElementLabel
        /// </summary>
        public string ElementLabel { get; set; }

        /// <summary>
        /// Label Role
        /// </summary>
        public string ElementLabelRole { get; set; }

        /// <summary>
        /// Label Standard Label
        /// Only used if it is a standard label.
        /// </summary>
        public string ElementStandardLabel { get; set; }

        /// <summary>
        /// Gets or sets the dimensional member ids collection.
        /// </summary>
        /// <value>The member ids.</value>
        public IEnumerable<string> DimensionMemberIds { get; set; }

        /// <summary>
        /// Data Scale
        /// </summary>
        public string Scale { get; set; }

        /// <summary>
        /// Calendar Data
        /// </summary>
        public string CalendarData { get; set; }

        /// <summary>
        /// Data Type
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Data Precision
        /// </summary>
        public string Precision { get; set; }

        /// <summary>
        /// Identifier for the Region Key that would help to uniquely identify this location in an office document
        /// </summary>
        public IRegionKey RegionKey { get; set; }

        /// <summary>
        /// Parent Section Ids of the current output, if applicable
        /// </summary>
        public IEnumerable<string> ParentSectionIds { get; set; }

        /// <summary>
        /// Flag that will signify that the markup is for a text block.
        /// This is needed so we can remove nugget information whenever the item is altered.
        /// </summary>
        public bool IsTextBlock { get; set; }

        /// <summary>
        /// Report Name that this tagging is associated with, if applicable.
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Leaf element label of the markup, if applicable.
        /// </summary>
        public string LeafLabel { get; set; }

        /// <summary>
        /// Sort order of taggings within the document itself.
        /// </summary>
        public int? DocumentSortIndex { get; set; }
    }
}
