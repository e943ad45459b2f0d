using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.Data.DocumentContent;

// ReSharper disable CheckNamespace
namespace Jalvono.MAX.Crossfire.Data
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// This class is used to define to ClientDesignSheetInfo what filter to use when
    /// navigating.
    /// </summary>
    public class TaggingListFilter
    {
        /// <summary>
        /// Set through OrderedBlockIds or FilterByBlockIds.
        /// </summary>
        protected bool filterByBlockIds;
        protected List<string> orderedBlockIds = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TaggingListFilter"/> class.
        /// </summary>
        public TaggingListFilter()
        {
            IncludeSectionInfo = false;
            IsSectionBasedFilter = false;
            SectionId = String.Empty;
            filterByBlockIds = false;
            IncludeLinkingOnly = false;
            ContentSetions = null;
        }

        /// <summary>
        /// Gets or sets the ordered block ids.
        /// </summary>
        /// <value>The ordered block ids.</value>
        public List<string> OrderedBlockIds
        {
            get { return orderedBlockIds; }
            // Assigning a list turns block-id filtering on, even if the list is empty. Assigning
            // null stores an empty list and turns filtering off.
            set
            {
                if (value != null)
                {
                    orderedBlockIds = value;
                    filterByBlockIds = true;
                }
                else
                {
                    orderedBlockIds = new List<string>();
                    filterByBlockIds = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the contentSections used by Marketing.
        /// </summary>
        /// <value>The ContentSections.</value>
        public List<ContentSection> ContentSetions {get; set;}

        /// <summary>
        /// Gets a value indicating whether [filter by block ids].
        /// </summary>
        /// <value>
        /// 		<c>true</c> if [filter by block ids]; otherwise, <c>false</c>.
        /// </value>
        public bool FilterByBlockIds
        {
            // A non-empty id list always means filtering, so setting this to false has no effect
            // while ids are present.
            get { return filterByBlockIds || (orderedBlockIds != null && orderedBlockIds.Count > 0); }
            set { filterByBlockIds = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to return section information.
        /// </summary>
        /// <value>
        /// 		<c>true</c> if include section info; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeSectionInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TaggingListFilter"/> is section based.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if section based; otherwise, <c>false</c>.
        /// </value>
        public bool IsSectionBasedFilter { get; set; }

        /// <summary>
        /// Gets or sets the section id.
        /// </summary>
        /// <value>The section id.</value>
        public string SectionId { get; set; }

        /// <summary>
        /// Gets or sets the include only linking.
        /// </summary>
        /// <value>The include only linking.</value>
        public bool IncludeLinkingOnly { get; set; }
    }
}
