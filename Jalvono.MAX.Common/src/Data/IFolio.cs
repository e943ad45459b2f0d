using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Generic Folio interface with functionality common to all <see cref="IFolio">IFolio</see> objects.  It is the base for <see cref="ILocalFolio">ILocalFolio</see> and <see cref="IWordLocalFolio">IWordFolio</see>.
    /// </summary>
    public interface IFolio
    {
        #region Properties

        /// <summary>
        /// Gets or sets the properties of this folio.
        /// </summary>
        FolioProperties MyFolioProperties { get; set; }

        /// <summary>
        /// A <see cref="FolioResult">FolioResult</see> object containing information about the data in a folio.
        /// </summary>
        /// <value><see cref="FolioResult">FolioResult</see></value>
        FolioResult FolioResultData { get; set; }

        /// <summary>
        /// Gets or sets the criteria for this folio.
        /// </summary>
        /// <value>A <see cref="ReportCriteria">ReportCriteria</see> object.</value>
        ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Indicates whether filters are enabled or not.
        /// </summary>
        bool AreFiltersEnabled { get; set; }

        /// <summary>
        /// Gets the <see cref="NuggetKey">NuggetKey</see> for this <see cref="IFolio">IFolio</see>.
        /// </summary>
        /// <value>A <see cref="NuggetKey">NuggetKey</see> containing the <see cref="NuggetName">NuggetName</see> for the folio.</value>
        /// <remarks>The <see cref="NuggetKey">NuggetKey</see> only holds information about the folio, it is not enough information by itself to identify a folio.</remarks>
        [XmlIgnore]
        NuggetKey MyNuggetKey { get; }

        /// <summary>
        /// Gets or sets the <see cref="NuggetInfo">NuggetInfo</see> for this <see cref="IFolio">IFolio</see>.
        /// </summary>
        /// <value>Holds the contextual and storage information for the nugget.</value>
        [XmlIgnore]
        NuggetInfo MyNuggetInfo { get; set; }

        /// <summary>
        /// Flag indicating if the folio has any unsaved changes
        /// </summary>
        bool FolioChanged { get; set; }

        /// <summary>
        /// The try pattern returns false when no design sheet matches the key, and then designSheet
        /// is not valid to use.
        /// </summary>
        bool TryGetDesignSheet( Guid sheetKey, out BaseDesignSheetInfo designSheet );

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns true if the src.Xml object is equal to the src.Xml object of this instance.
        /// </summary>
        /// <param name="obj">Any object</param>
        /// <returns>Returns the boolean evaluation of the comparison.</returns>
        /// <remarks>Comparing Nulls returns true.  This allows for more pattern independent comparisons, but has ramifications if subsequent comparisons should not succeed with null objects.  Use ReferenceEquals in this case.</remarks>
        bool Equals( object obj );

        /// <summary>
        /// Returns the hashcode for the src.Xml
        /// </summary>
        /// <returns>Returns an unsigned integer hashcode.  This should only be used as a basic comparison for non-collections.</returns>
        int GetHashCode();

        #endregion Methods
    }
}
